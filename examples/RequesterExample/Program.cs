// Example of Unipaas.Requester.Programs: a program class derived from Request, a request with
// an argument of each kind and a variable, executed and disposed, then a request with no program
// name. The requester's stand-in (stubs/mgrqgnrc.c) writes each executed request to standard error.
using System;
using Unipaas.Requester.Programs;

class OrderProgram : Request
{
	public OrderProgram(string sAppName, string sProgName) : base(sAppName, sProgName, true)
	{
	}
}

class Example
{
	static void Main()
	{
		DateTime when = new DateTime(2000, 1, 1, 10, 30, 15);
		UnsafeByteArray bytes = new UnsafeByteArray(new byte[] { 0xCA, 0xFE });
		using (OrderProgram request = new OrderProgram("Shop", "PlaceOrder"))
		{
			request.AddArgument("Grüße");
			request.AddArgument("ORDER-17", EArgType.tAlpha);
			request.AddArgument(42);
			request.AddArgument(9000000000L);
			request.AddArgument(19.99);
			request.AddArgument(true);
			request.AddArgument(when, EArgType.tDate);
			request.AddArgument(when);
			request.AddArgument(bytes);
			request.AddVariable(new Variable("CUSTOMER", "Ada"));
			request.Execute();
			Console.WriteLine("message ID: " + request.sMessageID);
		}

		using (OrderProgram request = new OrderProgram("Shop", ""))
		{
			try
			{
				request.Execute();
			}
			catch (RequestException e)
			{
				Console.WriteLine("reason code " + e.ReasonCode + ": " + e.Message);
			}
		}
	}
}
