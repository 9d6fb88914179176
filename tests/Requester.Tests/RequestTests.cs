/*
 * Tests of Request through a subclass that exposes its recorded argument types and executed flag.
 * Each test builds a request, runs it through execute, and checks what the requester writes after
 * "sent:": each value as [type,length] and then the value. The expected lengths follow one
 * pattern. Unicode counts UTF-16 bytes plus a two-byte terminator, so "Ada" is 3 × 2 + 2 = 8.
 * Alpha counts characters with no terminator, so "ab" is 2.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Unipaas.Requester.Programs.Tests
{
	class TestProgram : Request
	{
		public TestProgram(string sAppName, string sProgName, bool bSynchronous) : base(sAppName, sProgName, bSynchronous) { }
		public TestProgram(string sRequest) : base(sRequest) { }

		/// <summary>
		/// These read inherited members of Request, so the tests can see which types AddArgument
		/// recorded and whether Execute completed.
		/// </summary>
		public ArrayList ArgTypes { get { return m_alArgTypes; } }
		public bool Executed { get { return m_bRequestExecuted; } }
	}

	public class RequestTests
	{
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int close(int fd);

		// Executes the request and returns what the requester wrote to standard error: the
		// request as it would have been sent.
		static string execute(Request request)
		{
			string path = Path.GetTempFileName();
			using (FileStream file = File.OpenWrite(path))
			{
				// Redirecting descriptor 2 itself, not Console.Error, also catches what native
				// code writes. The copy made by dup lets the finally block put standard error back
				// even when Execute throws.
				int stderr = dup(2);
				dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
				try
				{
					request.Execute();
				}
				finally
				{
					dup2(stderr, 2);
					close(stderr);
				}
			}
			// The using block has closed the file by now, so the text is complete before it is
			// read.
			return File.ReadAllText(path);
		}

		[Fact]
		public void build_names_the_application_program_and_flags()
		{
			// Only the synchronous flag differs between the first two requests, giving 0x4400
			// against 0x4000. The raw request string sets no flags, so it gives 0x0.
			Assert.Contains("application \"Shop\", program \"Order\", flags 0x4400,", execute(new TestProgram("Shop", "Order", true)));
			Assert.Contains("flags 0x4000,", execute(new TestProgram("Shop", "Order", false)));
			Assert.Contains("application \"Shop\", program \"Order\", flags 0x0,", execute(new TestProgram("-APPNAME=Shop,/PRGNAME=Order,-ARGS=1")));
		}

		[Fact]
		public void arguments_are_sent_in_order_and_recorded_by_type()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			DateTime when = new DateTime(2000, 1, 1, 10, 30, 15);
			request.AddArgument("Grüße");
			request.AddArgument("ab", EArgType.tAlpha);
			request.AddArgument(42);
			request.AddArgument(9000000000L);
			request.AddArgument(0.5);
			request.AddArgument(true);
			request.AddArgument(when, EArgType.tDate);
			request.AddArgument(when);
			request.AddArgument(new UnsafeByteArray(new byte[] { 0xCA, 0xFE }));

			// 01/01/2000 is 730119 days after 01/01/0001, and adding 1 gives 730120. 10:30:15 is
			// 10 × 3600 + 30 × 60 + 15 = 37815 seconds. A DateTime without tDate goes out as a
			// time.
			Assert.EndsWith("sent: [tUnicode,12] \"Grüße\" [tAlpha,2] \"ab\" [tInt32,4] 42 [tInt64,8] 9000000000 [tDouble,8] 0.5"
				+ " [tBoolean,1] 1 [tDate,8] 730120 [tTime,4] 37815 [tBLOB,2] cafe\n", execute(request));
			Assert.Equal(new object[] { EArgType.tUnicode, EArgType.tAlpha, EArgType.tInt32, EArgType.tInt64, EArgType.tDouble,
				EArgType.tBoolean, EArgType.tDate, EArgType.tTime, EArgType.tBLOB }, request.ArgTypes.ToArray());
		}

		[Fact]
		public void variables_are_sent_by_name_and_not_recorded_as_arguments()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			request.AddVariable(new Variable("CUSTOMER", "Ada"));
			request.AddVariable(new Variable("CODE", "X"), EArgType.tAlpha);
			request.AddVariable("QTY", 3);

			Assert.EndsWith("sent: CUSTOMER=[tUnicode,8] \"Ada\" CODE=[tAlpha,1] \"X\" QTY=[tInt32,4] 3\n", execute(request));
			Assert.Empty(request.ArgTypes);
		}

		[Fact]
		public void execute_keeps_the_message_id()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			string sent = execute(request);
			string sMessageID = request.sMessageID;

			Assert.True(request.Executed);
			Assert.Contains("message " + sMessageID + ":", sent);
			// A second Execute on the same object must replace the message ID.
			execute(request);
			Assert.NotEqual(sMessageID, request.sMessageID);
		}

		[Fact]
		public void dispose_ends_the_request()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			request.Dispose();

			RequestException e = Assert.Throws<RequestException>(() => request.Execute());
			Assert.Equal(Request.REQUESTER_NOT_INITIALIZED, e.ReasonCode);
		}

		[Fact]
		public void strings_are_unicode_unless_alpha_is_asked_and_dates_are_times_unless_date_is_asked()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			// A type that cannot hold the value is overridden: both strings still go as Unicode,
			// and a DateTime asked for as tInt32 still goes as a time, 00:01:00 giving 60.
			request.AddArgument("a", EArgType.tInt32);
			request.AddArgument("b", EArgType.tUnicode);
			request.AddArgument(new DateTime(2000, 1, 1, 0, 1, 0), EArgType.tInt32);
			request.AddArgument(new DateTime(2000, 1, 1, 0, 1, 0), EArgType.tTime);

			Assert.EndsWith("sent: [tUnicode,4] \"a\" [tUnicode,4] \"b\" [tTime,4] 60 [tTime,4] 60\n", execute(request));
		}

		[Fact]
		public void a_null_argument_is_not_recorded()
		{
			TestProgram request = new TestProgram("Shop", "Order", true);
			request.AddArgument(null);
			request.AddArgument(null, EArgType.tBLOB);
			request.AddVariable("NOTHING", null);

			Assert.Empty(request.ArgTypes);
			// Null values, typed or not, and argument or variable alike, leave nothing to send, so
			// the line ends right after "sent:".
			Assert.EndsWith("sent:\n", execute(request));
		}

		[Fact]
		public void execute_fails_with_the_reason_code_and_its_text()
		{
			TestProgram request = new TestProgram("", "Order", true);

			RequestException e = Assert.Throws<RequestException>(() => request.Execute());
			Assert.Equal(Request.RQGNRC_ERR_APPNAME_REQUIRED, e.ReasonCode);
			Assert.Equal("An application name is required", e.Message);
			Assert.False(request.Executed);
			Assert.Null(request.sMessageID);
			// This raw request names an application but no program, so the program-name check
			// fails.
			Assert.Equal(Request.RQGNRC_ERR_PRGNAME_REQUIRED, Assert.Throws<RequestException>(() => new TestProgram("-APPNAME=Shop,").Execute()).ReasonCode);
		}
	}
}
