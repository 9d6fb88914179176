/*
 * Tests of the licence monitor: LicenseFile's parsing, and Form1 end to end against a listener on
 * loopback UDP port 3410 that plays the engines. Reflection reaches Form1's private registry key
 * name and dialog field. It also reaches protected TreeView and FileDialog handlers, which raise
 * the events a click or an OK would. Values the user saved under the monitor's key are read when
 * each test object is built and written back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace nordavia.Tests
{
	public class MonitorTests : IDisposable
	{
		static readonly string registryKey = (string)typeof(Form1).GetField("renvobexRegistryKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		/// <summary>
		/// Each FEATURE line continues after a backslash. A query name joins version, DSN, SN and
		/// type with underscores, so RIA's is "1.9_K1_11_MGRIA". ENT has no DSN, so its encryption
		/// key is null and its query name is "2.0_13_MGENT".
		/// </summary>
		const string license = "SERVER host ANY 744\n" +
			"FEATURE RIA MGLS 1.9 31-dec-2027 5 ABC \\\n\tVENDOR_STRING=\"PT=MGRIA,DSN=K1\" SN=11\n" +
			"FEATURE CSTK MGLS 1.9 31-dec-2027 1 DEF \\\n\tVENDOR_STRING=\"PT=MGCSTK,DSN=K2\" SN=12\n" +
			"FEATURE ENT MGLS 2.0 31-dec-2027 10 GHI \\\n\tVENDOR_STRING=\"PT=MGENT\" SN=13\n";

		static string writeFile(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void load_reads_each_feature_after_the_header()
		{
			LicenseFile file = new LicenseFile(writeFile(license));
			file.load();

			Assert.Equal(3, file.Features.Count);
			LicenseFile.Feature ria = file.Features[0];
			Assert.Equal(new object[] { "RIA", "MGRIA", "1.9", 5u, "K1", "11" },
				new object[] { ria.Name, ria.Type, ria.Version, ria.Count, ria.EncryptionKey, ria.SerialNumber });
			Assert.Equal("MGENT", file.Features[2].Type);
			Assert.Null(file.Features[2].EncryptionKey);

			// a file may begin with its first feature
			file = new LicenseFile(writeFile(license.Substring(license.IndexOf("FEATURE"))));
			file.load();
			Assert.Equal(new[] { "RIA", "CSTK", "ENT" }, file.Features.ConvertAll(f => f.Name));
		}

		static void click(TreeView tree, TreeNode node)
		{
			// Invoking OnAfterSelect raises AfterSelect as a mouse selection would, with no real
			// click or focus needed.
			typeof(TreeView).GetMethod("OnAfterSelect", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tree, new object[] { new TreeViewEventArgs(node, TreeViewAction.ByMouse) });
		}

		static GroupBox box(Form1 form, string feature)
		{
			foreach (GroupBox b in form.Controls[0].Controls)
				if (b.Text.Split(' ')[0] == feature)
					return b;
			return null;
		}

		static List<string> rows(GroupBox b)
		{
			List<string> rows = new List<string>();
			// Rows are sorted because replies may arrive in any order.
			foreach (DataRow row in ((DataTable)((DataGridView)b.Controls[0]).DataSource).Rows)
				rows.Add(row[0] + " " + row[1]);
			rows.Sort();
			return rows;
		}

		static object saved(string name)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey);
			return key == null ? null : key.GetValue(name);
		}

		// what a user saved under the monitor's key is put back after each test
		static readonly string[] names = { "LicenseFile", "SelectedFeatures" };
		/// <summary>
		/// This initialiser runs as xUnit builds each test's object, before the test touches the
		/// registry.
		/// </summary>
		readonly object[] userValues = Array.ConvertAll(names, saved);

		public void Dispose()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey);
			for (int i = 0; i < names.Length; i++)
				if (userValues[i] == null)
					key.DeleteValue(names[i], false);
				else
					key.SetValue(names[i], userValues[i]);
			key.Close();
		}

		[Fact]
		public void clicked_features_are_counted_from_the_replies_and_monitored_again_at_next_start()
		{
			// Queries sent to loopback reach the listener below.
			Properties.Settings.Default["BroadcastAddress"] = "127.0.0.1";
			// Touching a control from another thread now throws, so the test fails unless the
			// updates reach the UI thread.
			Control.CheckForIllegalCrossThreadCalls = true;	// the collectors touch the boxes on the UI thread only
			RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey);
			key.SetValue("LicenseFile", writeFile(license));
			// With no saved features, the form starts with no boxes.
			key.DeleteValue("SelectedFeatures", false);
			key.Close();

			// the engines: each query gets its own replies, "busy" is not a count
			Dictionary<string, string[]> replies = new Dictionary<string, string[]> {
				{ "1.9_K1_11_MGRIA", new[] { "2\0eng1\0", "3\0eng2\0", "busy" } },
				{ "1.9_K2_12_MGCSTK", new[] { "1\0n1\0", "1\0n1\0", "1\0n2\0" } },
				{ "2.0_13_MGENT", new[] { "4" } } };
			List<string[]> queries = new List<string[]>();
			UdpClient engines = new UdpClient(new IPEndPoint(IPAddress.Loopback, 3410));
			new Thread(() => {
				// Closing the client makes Receive throw, which ends this background thread
				// quietly.
				try {
					while (true) {
						IPEndPoint from = null;
						string[] query = Encoding.ASCII.GetString(engines.Receive(ref from)).Split('\0');
						lock (queries) queries.Add(query);
						// Each reply goes to the sender's address, at the port named in the
						// query's second part.
						foreach (string reply in replies[query[0]])
							engines.Send(Encoding.ASCII.GetBytes(reply), reply.Length, new IPEndPoint(from.Address, int.Parse(query[1])));
					}
				} catch (Exception) { }
			}) { IsBackground = true }.Start();

			Form1 form = new Form1();
			form.Show();
			TreeView tree = (TreeView)form.Controls[1];
			// The first feature's child nodes hold, in order, its type, version, count, serial
			// number and key.
			Assert.Equal(new[] { "MGRIA", "1.9", "5", "11", "K1" }, new[] { tree.Nodes[0].Nodes[0].Text, tree.Nodes[0].Nodes[1].Text,
				tree.Nodes[0].Nodes[2].Text, tree.Nodes[0].Nodes[3].Text, tree.Nodes[0].Nodes[4].Text });
			click(tree, tree.Nodes[0]);
			click(tree, tree.Nodes[1].Nodes[3]);	// a line of the feature counts as the feature
			click(tree, tree.Nodes[2]);
			Assert.Equal(3, form.Controls[0].Controls.Count);

			// each box shows its count after its first cycle, when 20 seconds pass with no reply
			Func<bool> shown = () => Array.TrueForAll(new[] { "RIA", "CSTK", "ENT" }, f => box(form, f).Text.Contains("["));
			// DoEvents lets queued updates run on this thread while the test waits up to 90
			// seconds.
			for (DateTime end = DateTime.Now.AddSeconds(90); DateTime.Now < end && !shown(); Thread.Sleep(50))
				Application.DoEvents();
			engines.Close();

			string host = Dns.GetHostEntry(IPAddress.Loopback).HostName;
			// RIA totals 2 + 3 = 5 and skips "busy"; 5 of 5 licensed users stays green.
			Assert.Equal("RIA [5 / 5 users]", box(form, "RIA").Text);
			Assert.Equal(Color.Green, box(form, "RIA").ForeColor);
			Assert.Equal(new[] { host + ":eng1 2", host + ":eng2 3" }, rows(box(form, "RIA")));
			// The two identical n1 replies count once in the total, 1 + 1 = 2, yet both show as
			// rows. 2 against 1 licensed turns red.
			Assert.Equal("CSTK [2 / 1 users]", box(form, "CSTK").Text);
			Assert.Equal(Color.Red, box(form, "CSTK").ForeColor);
			Assert.Equal(new[] { host + ":n1 1", host + ":n1 1", host + ":n2 1" }, rows(box(form, "CSTK")));
			Assert.Equal("ENT [4 / 10 users]", box(form, "ENT").Text);
			// A reply with no name gives a row of the host alone.
			Assert.Equal(new[] { host + " 4" }, rows(box(form, "ENT")));
			// one query a feature in the first cycle; a next cycle starts 10 seconds after a box is shown
			Assert.Equal(new[] { "1.9_K1_11_MGRIA", "1.9_K2_12_MGCSTK", "2.0_13_MGENT" }, queries.GetRange(0, 3).ConvertAll(q => q[0]).OrderBy(q => q));
			foreach (string[] query in queries)
				Assert.Equal(new[] { "PID=" + Process.GetCurrentProcess().Id, "" }, new[] { query[2], query[3] });

			// the next start monitors the same features; Reset forgets them
			Assert.Equal("RIA;CSTK;ENT;", saved("SelectedFeatures"));
			Form1 next = new Form1();
			next.Show();
			Assert.Equal(3, next.Controls[0].Controls.Count);
			// File > Open of the same file keeps one box a feature
			OpenFileDialog dialog = (OpenFileDialog)typeof(Form1).GetField("licenseFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(next);
			MethodInfo fileOk = typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.NonPublic | BindingFlags.Instance);
			// Raising FileOk with the dialog's current file name stands for choosing the same file
			// again.
			fileOk.Invoke(dialog, new object[] { null });
			Assert.Equal(3, next.Controls[0].Controls.Count);
			// The second top-level menu item clears the boxes and the saved selection, but the
			// tree keeps its features.
			next.MainMenuStrip.Items[1].PerformClick();
			Assert.Empty(next.Controls[0].Controls);
			Assert.Null(saved("SelectedFeatures"));
			Assert.Equal(3, ((TreeView)next.Controls[1]).Nodes.Count);

			// File > Open: the chosen file fills the tree and is kept
			string other = writeFile("SERVER host ANY 744\nFEATURE BATCH MGLS 3.1 31-dec-2027 7 JKL \\\n\tVENDOR_STRING=\"PT=MGBATCH,DSN=K3\" SN=14\n");
			dialog.FileName = other;
			fileOk.Invoke(dialog, new object[] { null });
			Assert.Equal("BATCH", ((TreeView)next.Controls[1]).Nodes[0].Text);
			Assert.Equal(other, saved("LicenseFile"));
		}
	}
}
