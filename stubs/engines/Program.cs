// Stand-in for the engines that answer the licence monitor's usage queries; the engines
// themselves are not rebuilt. It listens on UDP port 3410 on loopback and answers only the
// queries named on its command line, one reply per simulated engine ("count", or "count" NUL
// "name" NUL), sent to the sender's address at the reply port that the query carries.
// Usage: engines QUERY=COUNT[:NAME][,COUNT[:NAME]...] ...
// e.g.   engines 1.9_K7Q2_100234_MGRIA=2:eng1,3:eng2
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

class Engines
{
	static void Main(string[] args)
	{
		Dictionary<string, string[]> served = new Dictionary<string, string[]>();
		foreach (string arg in args)
		{
			int idx = arg.LastIndexOf('=');
			served[arg.Substring(0, idx)] = arg.Substring(idx + 1).Split(',');
		}

		UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 3410));
		while (true)
		{
			// the query: text, NUL, reply port, NUL, "PID=n", NUL
			IPEndPoint from = null;
			string[] parts = Encoding.ASCII.GetString(udp.Receive(ref from)).Split('\0');
			string[] engines;
			if (parts.Length < 3 || !served.TryGetValue(parts[0], out engines))
			{
				Console.WriteLine("not served: " + parts[0]);
				continue;
			}
			IPEndPoint replyTo = new IPEndPoint(from.Address, int.Parse(parts[1]));
			Console.WriteLine("query " + parts[0] + " (" + parts[2] + "), replying to " + replyTo);
			foreach (string engine in engines)
			{
				string reply = engine.Contains(":") ? engine.Replace(':', '\0') + "\0" : engine;
				udp.Send(Encoding.ASCII.GetBytes(reply), reply.Length, replyTo);
			}
		}
	}
}
