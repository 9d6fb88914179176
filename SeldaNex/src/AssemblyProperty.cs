using System.Reflection;

namespace SeldaNex
{
	/// <summary>
	/// One loaded assembly. Every tree entry keeps the AssemblyProperty it came from, and entries
	/// of different assemblies are told apart by comparing these by reference.
	/// </summary>
	internal class AssemblyProperty
	{
		internal Assembly Assembly
		{
			get { return assembly; }
		}
		private Assembly assembly;

		internal AssemblyProperty(Assembly assembly)
		{
			this.assembly = assembly;
		}
	}
}
