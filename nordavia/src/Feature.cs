/*
 * Polls licence servers on the local network for one feature's current use and tallies the result
 * for a group box on the main form. collectUsage runs one polling round after another while the
 * group box is still on the form. Each round broadcasts a request that names a reply port and the
 * process id, then gathers replies until a 20-second receive timeout. It sums the reported counts
 * into AccumulatedCount, or for the CSTK type counts distinct sources instead. It then hands the
 * box to the form for display, and the box's Tag leads back to this Feature.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;

namespace nordavia
{
	class Feature
	{
		const int BROADCAST_PORT = 3410;
		const int REPLY_PORT_MIN = 3411;
		const string CSTK_TYPE = "MGCSTK";

		internal string Name {
			get;
			set;
		}

		internal string Type {
			get;
			set;
		}

		internal string BroadcastValue {
			get;
			set;
		}

		internal ushort MaxUsers {
			get;
			set;
		}

		internal Form1 TargetForm {
			get;
			set;
		}

		internal GroupBox TargetFeatureGroupBox {
			get;
			set;
		}

		internal List<Feature.ActiveEngine> EnginesUsage {
			get;
			set;
		}

		internal ushort AccumulatedCount {
			get;
			set;
		}

		
		//
		// CONSTRUCTOR:
		//
		internal Feature (string name, string type, string broadcastValue, ushort maxUsers, Form1 targetForm, GroupBox targetFeatureGroupBox)
		{
			this.Name = name;
			Type = type;
			BroadcastValue = broadcastValue;
			MaxUsers = maxUsers;
			TargetForm = targetForm;
			TargetFeatureGroupBox = targetFeatureGroupBox;
			// Lets code that holds only the group box, such as displayInConsole, reach the Feature
			// behind it.
			this.TargetFeatureGroupBox.Tag = this;
			EnginesUsage = new List<Feature.ActiveEngine> ();
			AccumulatedCount = 0;
		}

		
		
		//
		// MAIN EXECUTION METHODS:
		//
		internal void collectUsage ()
		{
			// A box taken off the form, as when another licence file is opened, ends its collector.
			while (TargetFeatureGroupBox.Parent != null) {
				// Yellow marks a round in progress and light grey marks it done; both colour
				// changes are posted through BeginInvoke so they run on the form's thread.
				TargetForm.BeginInvoke ((MethodInvoker)delegate { TargetFeatureGroupBox.BackColor = Color.LightYellow; });

				//
				// create a random number for the reply port:
				//
				Random randomPortProvider = new Random ();
				// Next(2000) yields 0 to 1999, so the reply port lies between 3411 and 5410.
				int port = REPLY_PORT_MIN + randomPortProvider.Next (2000);
				Socket u = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// The 20-second timeout is the only way the receive loop below ends: ReceiveFrom
				// throws a SocketException, which is caught after the loop.
				u.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000 * 20);
				//
				// bind it in order not to assign one automatically
				//
				while (true) {
					try {
						// A failed bind, for example on a port already in use, draws another
						// random port and tries again until one binds.
						u.Bind (new IPEndPoint (IPAddress.Any, port));
					} catch (Exception) {
						port = REPLY_PORT_MIN + randomPortProvider.Next (2000);
						continue;
					}
					break;
				}

				// put together the request, the reply port and the PID,
				// each followed by a null byte:
				string portAsString = port.ToString ();
				string processAsString = "PID=" + Process.GetCurrentProcess ().Id.ToString ();

				byte[] requestData = Encoding.ASCII.GetBytes (BroadcastValue);
				byte[] portBytes = Encoding.ASCII.GetBytes (portAsString);
				byte[] pidBytes = Encoding.ASCII.GetBytes (processAsString);
				// The fresh array is zero-filled, so the three separator bytes need no writes. For
				// request "abc", port 3500 and PID 42 the layout is "abc\0" "3500\0" "PID=42\0",
				// which is 16 bytes.
				byte[] packetData = new byte[requestData.Length + 1 + portBytes.Length + 1 + pidBytes.Length + 1];
				Buffer.BlockCopy (requestData, 0, packetData, 0, requestData.Length);
				Buffer.BlockCopy (portBytes, 0, packetData, requestData.Length + 1, portBytes.Length);
				Buffer.BlockCopy (pidBytes, 0, packetData, requestData.Length + 1 + portBytes.Length + 1, pidBytes.Length);

				// send it over the BROADCAST_PORT
				IPEndPoint ipep = new IPEndPoint (IPAddress.Parse (Properties.Settings.Default.BroadcastAddress), BROADCAST_PORT);
				Socket s = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				s.EnableBroadcast = true;
				// A failed send is only logged; the round still waits out the timeout and finds no
				// replies.
				try {
					s.SendTo (packetData, packetData.Length, SocketFlags.None, ipep);
				} catch (SocketException exception) {
					Console.WriteLine (exception.Message);
				}
				// listen now for the replies, to collect as many as it 
				// will take to complete the feature name info:		
				EndPoint receivedFrom = new IPEndPoint (IPAddress.Any, 0);
				packetData = new byte[1024];
				int length;
				try {
					// Cleared each round so the list and the tally reflect only the latest
					// replies.
					EnginesUsage.Clear ();
					while (true) {
						length = u.ReceiveFrom (packetData, ref receivedFrom);
						// now add to feature name info:
						IPAddress ipa = ((IPEndPoint)receivedFrom).Address;
						IPHostEntry he;
						// An address without a reverse DNS entry is shown as it is.
						try {
							// An address with a reverse DNS entry is shown by its host name.
							he = Dns.GetHostEntry (ipa);
						} catch (SocketException) {
							he = new IPHostEntry { HostName = ipa.ToString () };
						}
						StringBuilder source = new StringBuilder (he.HostName);
						string resultsAsString = Encoding.ASCII.GetString (packetData, 0, length);
						ushort usageCount;
						// A reply is either a bare count or count, NUL, text, NUL. For "3\0eng1\0"
						// from host h this gives count 3 and source "h:eng1". A count that is not
						// a 0 to 65535 number, or a missing second NUL, drops the reply.
						int separator = resultsAsString.IndexOf ("\0");
						if (separator == -1) {
							if (!ushort.TryParse (resultsAsString, out usageCount))
								continue;
						} else {
							if (!ushort.TryParse (resultsAsString.Substring (0, separator), out usageCount))
								continue;
							string remainingText = resultsAsString.Substring (separator + 1);
							int terminator = remainingText.IndexOf ("\0");
							if (terminator == -1)
								continue;
							source.Append (":" + remainingText.Substring (0, terminator));
						}
						EnginesUsage.Add (new ActiveEngine (source.ToString (), usageCount));

					}
				} catch (SocketException exception) {
					Console.WriteLine (exception.Message);
				}
				s.Close ();
				u.Close ();
				// Reset before tallying. Other types sum every reply, so counts 3 and 4 give 7;
				// the ushort sum wraps past 65535.
				AccumulatedCount = 0;
				if (Type != CSTK_TYPE) {
					foreach (ActiveEngine engine in EnginesUsage) {
						this.AccumulatedCount += engine.usageCount;
					}
				} else {
					// For the CSTK type the result is the number of distinct sources. Replies from
					// h:a (2), h:a (1) and h:b (5) give 2.
					Dictionary<string, ushort> uniqueNodeTable = new Dictionary<string, ushort> ();
					foreach (ActiveEngine engine in EnginesUsage) {
						if (!uniqueNodeTable.ContainsKey (engine.Address))
							uniqueNodeTable [engine.Address] = engine.usageCount;
						else
							uniqueNodeTable [engine.Address] += engine.usageCount;

					}
					foreach (var pair in uniqueNodeTable) {
						this.AccumulatedCount += 1;
					}
				}
				this.TargetForm.displayInConsole (this.TargetFeatureGroupBox);
				TargetForm.BeginInvoke ((MethodInvoker)delegate { TargetFeatureGroupBox.BackColor = Color.LightGray; });
				// A round therefore takes about 20 seconds of listening plus this 10-second pause.
				Thread.Sleep (1000 * 10);
			}
		}

		
		
		//
		// ACTIVE ENTRY CLASS
		//
		internal class ActiveEngine
		{
			/// <summary>
			/// Holds one parsed reply: its source, a host name optionally followed by ":text", and
			/// the count it reported.
			/// </summary>
			internal ActiveEngine (string address, ushort count)
			{
				Address = address;
				usageCount = count;
			}

			internal string Address {
				get;

				set;
			}

			internal ushort usageCount {
				get;

				set;
			}
		}
	}

}
