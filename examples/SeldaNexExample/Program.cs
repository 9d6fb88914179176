// Example of SeldaNex: loads the assemblies named on the command line into the types tree,
// prints the tree as XML and the info of the first type's namespace, answers a few type
// questions, then unloads the last assembly and prints the tree again.
using System;
using System.Reflection;
using SeldaNex;
using Lib = SeldaNex.SeldaNex;

class Example
{
	static void Main(string[] args)
	{
		foreach (string path in args)
			Lib.loadAssembly(path);
		Console.WriteLine(Lib.getTypesTreeXML());

		string ns = Assembly.LoadFrom(args[0]).GetExportedTypes()[0].Namespace;
		ElementDetailedInfo info = Lib.getElementDetailedInfo(ns);
		Console.WriteLine(info.ElementType + " " + info.FullName + ":");
		foreach (ElementInfo child in Lib.getChildrenInfo(ns))
			Console.WriteLine("   " + child.ElementType + " " + child.Name);

		int rank;
		Console.WriteLine("Numeric argument to int parameter: " + Lib.isAssignableFrom(typeof(int), StorageAttr.Numeric, false, false, out rank));
		Console.WriteLine("Alpha argument to string parameter: " + Lib.isAssignableFrom(typeof(string), StorageAttr.Alpha, false, false, out rank));
		Console.WriteLine("long argument to double parameter: " + Lib.isAssignableFrom(typeof(double), typeof(long), false, out rank) + ", rank " + rank);
		Console.WriteLine("double argument to int parameter: " + Lib.isAssignableFrom(typeof(int), typeof(double), false, out rank)
			+ ", explicitly: " + Lib.isAssignableFrom(typeof(int), typeof(double), true, out rank));
		Console.WriteLine("vector of rank 2 of Numeric to int[][] parameter: " + Lib.isAssignableFrom(typeof(int[][]), 2, StorageAttr.Numeric, false, out rank));
		Console.WriteLine("DateTime is stored as '" + Lib.getMagicStorage(typeof(DateTime)) + "', int as '" + Lib.getMagicStorage(typeof(int))
			+ "' with picture " + Lib.getPicture(typeof(int)));

		if (args.Length > 1)
		{
			Console.WriteLine("After unloading " + args[args.Length - 1] + ":");
			Lib.unloadAssembly(args[args.Length - 1]);
			Console.WriteLine(Lib.getTypesTreeXML());
		}
	}
}
