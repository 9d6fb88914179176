using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SeldaNex
{
	/// <summary>
	/// The library's public face: one tree of the namespaces and types of the loaded assemblies,
	/// and which .NET parameter accepts which argument.
	/// </summary>
	public static class SeldaNex
	{
		private static TypesTree typesTree = new TypesTree();
		private static List<AssemblyProperty> assemblies = new List<AssemblyProperty>();

		/// <summary>
		/// The binding flags of the public static members, or else of the public instance members.
		/// </summary>
		internal static BindingFlags getBindingFlags(bool isStatic)
		{
			return BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
		}

		#region types tree
		/// <summary>
		/// Loads an assembly file and adds its public types to the tree.
		/// </summary>
		public static void loadAssembly(string path)
		{
			AssemblyProperty assemblyProperty = new AssemblyProperty(Assembly.LoadFrom(path));
			assemblies.Add(assemblyProperty);
			Type[] types = assemblyProperty.Assembly.GetExportedTypes();
			// An outer type's full name begins its nested types' names, so it sorts before them
			// and is in the tree when they look for their parent.
			Array.Sort(types, delegate(Type a, Type b) { return string.CompareOrdinal(a.FullName, b.FullName); });
			foreach (Type type in types)
			{
				// Each level of the namespace gets an entry of this assembly, so that unloading
				// another assembly that shares it leaves the namespace in place.
				if (type.Namespace != null)
				{
					string ns = "";
					foreach (string part in type.Namespace.Split('.'))
					{
						ns += (ns == "" ? "" : ".") + part;
						typesTree.Add(new NamespaceProperties(ns, assemblyProperty));
					}
				}
				typesTree.Add(new TypeProperties(type.FullName, assemblyProperty, type, type.Name));
			}
		}

		/// <summary>
		/// Removes the entries of a loaded assembly file from the tree.
		/// </summary>
		public static void unloadAssembly(string path)
		{
			string fullPath = Path.GetFullPath(path);
			foreach (AssemblyProperty assemblyProperty in assemblies.FindAll(delegate(AssemblyProperty ap) { return ap.Assembly.Location == fullPath; }))
			{
				// the root is the namespace with the empty name
				removeAssembly(typesTree.GetNode("".GetHashCode()), assemblyProperty);
				assemblies.Remove(assemblyProperty);
			}
		}

		private static void removeAssembly(Node<ObjectPropertiesCollection> node, AssemblyProperty assemblyProperty)
		{
			foreach (Node<ObjectPropertiesCollection> child in new List<Node<ObjectPropertiesCollection>>(node.GetChildren().Values))
				removeAssembly(child, assemblyProperty);
			if (node.Data.removeAssembly(assemblyProperty))
				typesTree.Remove(node.Data.GetHashCode());
		}

		public static string getTypesTreeXML()
		{
			return typesTree.getTypesTreeXML();
		}

		/// <summary>
		/// The info of the entry with the full name (a namespace, a type, or Outer+Nested), or
		/// null when there is none.
		/// </summary>
		public static ElementDetailedInfo getElementDetailedInfo(string fullName)
		{
			ObjectPropertiesCollection opc = typesTree.GetData(fullName.GetHashCode());
			return opc == null ? null : opc[0].ToElementDetailedInfo();
		}

		/// <summary>
		/// The info of the children of the entry with the full name, or null when there is none.
		/// </summary>
		public static List<ElementInfo> getChildrenInfo(string fullName)
		{
			Node<ObjectPropertiesCollection> node = typesTree.GetNode(fullName.GetHashCode());
			if (node == null)
				return null;
			List<ElementInfo> children = new List<ElementInfo>();
			foreach (ObjectPropertiesCollection opc in node.GetChildrenData())
				children.Add(opc[0].ToElementInfo());
			return children;
		}
		#endregion

		#region type questions
		/// <summary>
		/// Whether a parameter of the .NET type accepts an argument of the storage kind. A by-ref
		/// parameter is given as a by-ref type, as ParameterInfo.ParameterType gives it.
		/// </summary>
		public static bool isAssignableFrom(Type parameterType, StorageAttr argument, bool byRef, bool isExplicit, out int matchRank)
		{
			return isAssignableFrom(parameterType, new SimpleMagicType(argument, byRef), isExplicit, out matchRank);
		}

		/// <summary>
		/// Whether a parameter of the .NET type accepts a vector of the rank whose cells are of the
		/// storage kind.
		/// </summary>
		public static bool isAssignableFrom(Type parameterType, int rank, StorageAttr cell, bool isExplicit, out int matchRank)
		{
			return isAssignableFrom(parameterType, new VectorType(rank, new SimpleMagicType(cell, false), false), isExplicit, out matchRank);
		}

		/// <summary>
		/// Whether a parameter of the .NET type accepts a vector of the rank whose cells are of the
		/// .NET cell type.
		/// </summary>
		public static bool isAssignableFrom(Type parameterType, int rank, Type cell, bool isExplicit, out int matchRank)
		{
			return isAssignableFrom(parameterType, new VectorType(rank, new DotNetType(cell, false), false), isExplicit, out matchRank);
		}

		/// <summary>
		/// Whether a parameter of the .NET type accepts an argument of the other .NET type; by-ref
		/// matches by-ref only.
		/// </summary>
		public static bool isAssignableFrom(Type parameterType, Type argument, bool isExplicit, out int matchRank)
		{
			return isAssignableFrom(parameterType, toDotNetType(argument), isExplicit, out matchRank);
		}

		private static bool isAssignableFrom(Type parameterType, MagicType argument, bool isExplicit, out int matchRank)
		{
			return toDotNetType(parameterType).isAssignableFrom(argument, isExplicit, out matchRank);
		}

		// DotNetType keeps a by-ref type as its element type with byRef set.
		private static DotNetType toDotNetType(Type type)
		{
			return type.IsByRef ? new DotNetType(type.GetElementType(), true) : new DotNetType(type, false);
		}

		public static char getMagicStorage(Type type)
		{
			return MagicType.getMagicStorage(type);
		}

		public static string getPicture(Type type)
		{
			return MagicType.getPicture(type);
		}
		#endregion
	}
}
