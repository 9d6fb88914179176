/*
 * Tests of the types tree. Each test saves a small assembly of empty public classes to disk, loads
 * it with loadAssembly, and reads the tree back through getTypesTreeXML or the info calls. The
 * tree is static and shared by every test in the process, so each test uses its own assembly names
 * and root namespace.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using Xunit;
using SN = SeldaNex.SeldaNex;

namespace SeldaNex.Tests
{
	public class TypesTreeTests
	{
		/// <summary>
		/// Every emitted assembly is saved in this one temporary folder.
		/// </summary>
		static readonly string folder = Directory.CreateTempSubdirectory().FullName;

		// Saves an assembly of empty public classes; "Outer+Inner" also gives Outer a nested class.
		static string emit(string name, params string[] typeNames)
		{
			PersistedAssemblyBuilder ab = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
			ModuleBuilder mb = ab.DefineDynamicModule(name);
			foreach (string typeName in typeNames)
			{
				string[] parts = typeName.Split('+');
				TypeBuilder tb = mb.DefineType(parts[0], TypeAttributes.Public);
				if (parts.Length > 1)
					tb.DefineNestedType(parts[1], TypeAttributes.NestedPublic).CreateType();
				tb.CreateType();
			}
			string path = Path.Combine(folder, name + ".dll");
			ab.Save(path);
			return path;
		}

		static XElement entry(string fullName)
		{
			// SingleOrDefault throws if two elements carry the name. So a name that two assemblies
			// share must still be one element, which the clash test relies on.
			return XDocument.Parse(SN.getTypesTreeXML()).Descendants().SingleOrDefault(e => (string)e.Attribute("name") == fullName);
		}

		[Fact]
		public void loaded_types_nest_under_their_namespaces_and_outer_types_until_unloaded()
		{
			string path = emit("Load1", "Load1.Orders.Order+Line", "Load1.Billing.Invoice");
			SN.loadAssembly(path);

			XElement line = entry("Load1.Orders.Order+Line");
			Assert.Equal("Class", line.Name);
			// Ancestors run nearest first: the outer type, each namespace level, then the root,
			// whose name is empty.
			Assert.Equal(new[] { "Load1.Orders.Order", "Load1.Orders", "Load1", "" }, line.Ancestors().Select(e => (string)e.Attribute("name")));
			Assert.Equal("Namespace", entry("Load1.Billing").Name);
			// The valid attribute stays absent while only one assembly defines a name.
			Assert.Null(line.Attribute("valid"));

			SN.unloadAssembly(path);
			Assert.Null(entry("Load1"));
		}

		[Fact]
		public void entry_info_and_its_childrens_info_by_full_name()
		{
			SN.loadAssembly(emit("Info1", "Info1.Orders.Order+Line"));

			ElementDetailedInfo order = SN.getElementDetailedInfo("Info1.Orders.Order");
			Assert.Equal(new object[] { "Order", ElementTypes.TypeInfo, "Info1.Orders.Order" }, new object[] { order.Name, order.ElementType, order.FullName });
			ElementInfo line = Assert.Single(SN.getChildrenInfo("Info1.Orders.Order"));
			Assert.Equal(new object[] { "Line", ElementTypes.NestedType }, new object[] { line.Name, line.ElementType });

			ElementDetailedInfo ns = SN.getElementDetailedInfo("Info1.Orders");
			Assert.Equal(new object[] { "Orders", ElementTypes.Namespace, "Info1.Orders" }, new object[] { ns.Name, ns.ElementType, ns.FullName });
			// Info1's only child is the Orders namespace; the type sits a level lower.
			Assert.Equal("Orders", Assert.Single(SN.getChildrenInfo("Info1")).Name);
			Assert.Null(SN.getElementDetailedInfo("Info1.Missing"));
		}

		[Fact]
		public void a_shared_name_is_invalid_until_one_assembly_is_unloaded_and_shared_namespaces_stay()
		{
			string a = emit("ClashA", "Clash.Common", "Clash.Orders.Order", "Clash.Billing.Invoice");
			string b = emit("ClashB", "Clash.Common", "Clash.Orders.Refund", "Clash.Billing");
			SN.loadAssembly(a);
			SN.loadAssembly(b);

			Assert.Equal("false", (string)entry("Clash.Common").Attribute("valid"));
			// a type named as a namespace is invalid too
			Assert.Equal("Class", entry("Clash.Billing").Name);
			Assert.Equal("false", (string)entry("Clash.Billing").Attribute("valid"));
			// Refund still hangs under Clash.Orders, though both assemblies add that namespace.
			Assert.Equal("Clash.Orders", (string)entry("Clash.Orders.Refund").Parent.Attribute("name"));

			// the first assembly made the namespaces; the second one's types keep them
			SN.unloadAssembly(a);
			Assert.Null(entry("Clash.Common").Attribute("valid"));
			Assert.Null(entry("Clash.Billing").Attribute("valid"));
			// With A gone, its own types disappear and B's names that clashed with it become valid
			// again.
			Assert.Null(entry("Clash.Billing.Invoice"));
			Assert.Equal("Clash.Orders", (string)entry("Clash.Orders.Refund").Parent.Attribute("name"));
			Assert.Null(entry("Clash.Orders.Order"));

			SN.unloadAssembly(b);
			Assert.Null(entry("Clash"));
		}
	}
}
