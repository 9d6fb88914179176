using System;
using System.Text;
using System.Collections.Generic;

namespace SeldaNex
{
	/// <summary>
	/// ObjectProperties is the base class for each member of the tree.
	/// ObjectProperties is a wrapper to different type of members such as namespace, 
	/// class, etc.
	/// </summary>
	internal abstract class ObjectProperties :IComparable<ObjectProperties>
	{

		/// <value>
		/// The assemblyProperty property gives the assemblyProperty of this object
		/// <seealso cref="AssemblyProperty"></seealso>
		/// </value>
		internal AssemblyProperty AssemblyProperty 
		{
			get { return assemblyProperty; }
			private set { assemblyProperty = value; }
		}
		private AssemblyProperty assemblyProperty;


		/// <value>
		/// The FullName property represents the full name of the type, e.g.
		/// System.Collections.Hashtable
		/// </value>
		internal string FullName 
		{
			get { return fullName; }
			private set { fullName = value; }
		}
		private string fullName;

		/// <value>
		/// The Name property represents the partial name of the type, e.g. for the
		/// <description>System.Collections.Hashtable type the Name is Hashtable</description>
		/// </value>
		internal string Name 
		{
			get { return name; }
			set { name = value; }
		}
		private string name;

		/// <value>
		/// The ElementType property returns the element type of the type, e.g enum, interface
		/// class etc.
		/// </value>
		internal ElementTypes ElementType
		{
			get { return elementType; }
			set { elementType = value; }
		}
		private ElementTypes elementType;


		/// <summary>
		/// A constructor
		/// </summary>
		/// <param name="FullName"> The full name of the type. </param>
		/// <param name="assemblyProperty"> The assemblyProperty properties of the type. </param>
		protected ObjectProperties(string FullName, AssemblyProperty assemblyProperty)
		{
			this.assemblyProperty = assemblyProperty;
			this.FullName = FullName;
		}


		internal object ParentKey
		{
			get { return ParentFullName; }
		}

		internal virtual string ParentFullName
		{
			get
			{
				// Types without a dot belong under the root namespace, whose full name is empty.
				int idx = FullName.LastIndexOf('.');
				if (idx < 0)
					return "";
				return FullName.Substring(0,idx);
			}
		}

		internal virtual ElementInfo ToElementInfo()
		{
			return new ElementInfo(Name,elementType);
		}
		internal virtual ElementDetailedInfo ToElementDetailedInfo()
		{
			return new ElementDetailedInfo(Name,elementType,FullName);
		}

		public int getKey()
		{
			// The hash of the full name is the node key in the tree, so two different names with
			// equal hashes would collide, and the second one would be merged into the first.
			return FullName.GetHashCode();
		}
		public override string ToString()
		{
			return getTypeDescr() + " " + FullName;
		}

		public int CompareTo(ObjectProperties other)	//sort types before namespaces
		{
			// Types return 0 and namespaces 1, so sorting puts types first.
			return getCompareIdx() - other.getCompareIdx();
		}

		#region abstracts
		protected abstract int getCompareIdx();

		internal abstract string getTypeDescr();
		#endregion
	}

	/// <summary>
	/// NamespaceProperties is more specific object properties.
	/// higher on the node types tree.
	/// </summary>
	internal class NamespaceProperties : ObjectProperties
	{
		internal NamespaceProperties(string FullName, AssemblyProperty assemblyProperty) : base(FullName, assemblyProperty)
		{
			int idx = FullName.LastIndexOf('.');
			if (idx < 0)
				this.Name = FullName;
			else
				this.Name = FullName.Substring(idx+1);
			ElementType = ElementTypes.Namespace;
		}

		protected override int getCompareIdx() {return 1; }

		internal override string getTypeDescr()
		{
			return "Namespace";
		}
	}

	/// <summary>
	/// A type in a Namespace.
	/// </summary>
	internal class TypeProperties : ObjectProperties
	{
		/// <value> The .NET Type of the type </value>
		internal Type Type
		{
			get { return type; }
			private set { type = value; }
		}
		private Type type;
      
		internal TypeProperties(string FullName, AssemblyProperty assemblyProperty, Type Type, string Name) : base(FullName,assemblyProperty)
		{
			this.type = Type;
			this.Name = Name;
			// This relies on ElementTypes lining up with MemberTypes values.
			ElementType = (ElementTypes)Type.MemberType;
		}

		internal override string ParentFullName
		{
			get
			{
				// Nested types use '+' in their full names, so their parent is the outer type
				// rather than a namespace.
				int idx = FullName.LastIndexOf('+'); //for subclasses of another  class
				if (idx < 0)
					return base.ParentFullName;
                return FullName.Substring(0, idx);
            }
		}

		protected override int getCompareIdx() {return 0; } 
      
		internal override ElementInfo ToElementInfo()
		{
			return new ElementInfo(type);
		}

		internal override ElementDetailedInfo ToElementDetailedInfo()
		{
			return new ElementDetailedInfo(type);
		}
		
		internal override string getTypeDescr()
		{
			if (Type.IsInterface)
				return "Interface";
			if (Type.IsEnum)
				return "Enum";
			if (Type.IsClass)
				return "Class";
			if (Type.IsValueType)
				return "Valuetype";
			return "";
		}

	}

	/// <summary>
    /// Contains more than one ObjectProperties.
    /// Holds all the ObjectProperties that share one full name, e.g. a namespace defined in several assemblies.
	/// </summary>
	internal class ObjectPropertiesCollection
	{
		internal string FullName {get; set;}
		internal string PartialName {get; set;}
	
		private List<ObjectProperties> list = new List<ObjectProperties>();

		internal ObjectPropertiesCollection(ObjectProperties o)
		{
			FullName = o.FullName;
			PartialName = o.Name;
			list.Add(o);
		}

		internal ObjectProperties this[int idx] { get { return list[idx]; } }

		internal void Add(ObjectProperties o)
		{
			// Duplicates are judged by full name plus assembly. The same namespace from another
			// assembly is added, but the same one twice is not.
			if (!Contains(o))
			{
				list.Add(o);
				list.Sort();	//sort types before namespaces
			}
		}

		internal bool Contains(ObjectProperties o)
		{
			foreach (ObjectProperties op in list)
				if (op.FullName == o.FullName && op.AssemblyProperty == o.AssemblyProperty)
					return true;
			return false;
		}

		//if a type shares its name with another entry, consider illegal.
		internal bool isValid 
		{
			get
			{
				// A type whose name is shared with a namespace or another type is flagged invalid,
				// and so is everything beneath it.
				if (list.Count > 1)
					foreach (ObjectProperties op in list)
						if (op is TypeProperties)
							return false;
				return true;
			}
		}

		internal virtual bool removeAssembly(AssemblyProperty assemblyProperty)
		{
			// The index only moves forward when nothing was removed, because RemoveAt shifts later
			// items down.
			for (int i=0;i<list.Count;)
				if (list[i].AssemblyProperty == assemblyProperty)
					list.RemoveAt(i);
				else
					i++;
			return list.Count == 0;
		}

		public override int GetHashCode()
		{
			return FullName.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return obj is ObjectPropertiesCollection && FullName.Equals(((ObjectPropertiesCollection)obj).FullName);
		}
		public override string ToString()
		{
			string s = getTypeDescription() + " name=\"" + FullName + "\"";
			string valid = "";
			if (!isValid) valid = " valid=\"false\"";
			return s + valid;
		}

		public string getTypeDescription()
		{
			// "BAD" marks a collection that removeAssembly has emptied.
			return list.Count>0?list[0].getTypeDescr():"BAD";
		}
	}

	/// <summary>
	/// Tree logic
	/// </summary>
	/// <typeparam name="Tdata"> Generic type </typeparam>
	internal class Node<Tdata>
	{
		/// <value>
		/// The Data property represents the data transferred between the nodes
		/// </value>
		internal Tdata Data 
		{
			get { return data; }
			set { data = value; }
		}
		private Tdata data;

		/// <value>
		/// The Tree property represents the Tree of the node
		/// <seealso cref="Tree"></seealso>
		/// </value>
		internal Tree<Tdata> Tree 
		{
			get { return tree; }
			private set { tree = value; }
		}
		private Tree<Tdata> tree;

		/// <value> A list of all the children of the node </value>
		private Dictionary<int,Node<Tdata>> children;

		/// <value>
		/// The Parent property represents the node that is the parent of the current node
		/// </value>
		internal Node<Tdata> Parent 
		{
			get { return parent; }
			private set { parent = value; }
		}
		private Node<Tdata> parent;

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="data"> The Data of the node </param>
		/// <param name="tree"> The Tree of the node
		/// <seealso cref="Tree"/>
		/// <seealso cref="data"/>
		/// </param>
		internal Node(Tdata data, Tree<Tdata> tree)
		{
			this.data = data;
			this.tree = tree;
			this.children = new Dictionary<int,Node<Tdata>> ();
		}

		/// <summary>
		/// This function adds a child node to the current node
		/// </summary>
		/// <param name="childNode"> The child node </param>
		internal void AddChild(Node<Tdata> childNode)
		{
			childNode.parent = this;
			// Children are keyed by the data's hash code, which for ObjectPropertiesCollection is
			// the full name's hash. Adding a duplicate throws.
			children.Add(childNode.data.GetHashCode(), childNode);
		}


		internal void RemoveChild(int key)
		{
			children.Remove(key);
		}


		/// <summary>
		/// This function returns the children data of the current node
		/// </summary>
		/// <returns> A list of all the children of the node </returns>
		internal List<Tdata> GetChildrenData()
		{
			List<Tdata> childrenData = new List<Tdata>();
			foreach (Node<Tdata> child in children.Values)
				childrenData.Add(child.data);
			return childrenData;
		}

		internal Dictionary<int,Node<Tdata>> GetChildren()
		{
			return children;
		}

		internal void doForAllNodes(NodeExecutor<Tdata> nodeExecutor)
		{
			doForAllNodes(nodeExecutor, 0);
		}

		internal void doForAllNodes(NodeExecutor<Tdata> nodeExecutor, int level)
		{
			// The stop flag is checked both before and after the children, so setting it halts the
			// walk part-way, and already opened XML elements are left without closing tags.
			if (nodeExecutor.stop)
				return;

			nodeExecutor.doBeforeChildren(this,level);

			foreach (KeyValuePair<int,Node<Tdata>> child in children)
				child.Value.doForAllNodes(nodeExecutor,level+1);

			if (nodeExecutor.stop)
				return;

			nodeExecutor.doAfterChildren(this,level);
		}

		internal abstract class NodeExecutor<T>
		{
			internal bool stop;
			public abstract void doBeforeChildren(Node<T> node,int level);
			public abstract void doAfterChildren(Node<T> node,int level);
		}

	}

	internal class Tree<Tdata>
	{
		protected Node<Tdata> Root; //The tree root is saved in this class

		/// <value> A dictionary of all the nodes of the tree </value>
		protected Dictionary<int,Node<Tdata>> nodesDictionary = new Dictionary<int,Node<Tdata>>();

		/// <summary>
		/// The constructor
		/// </summary>
		internal Tree() {}

		/// <summary>
		/// This function returns whether a key elemet is in the tree
		/// </summary>
		/// <param name="key"> The key of the node </param>
		/// <returns> A bool wheter a node element is in the tree </returns>
		internal bool ContainsKey(int key)
		{
			return nodesDictionary.ContainsKey(key);
		}

		// Gets the Data of a specific node, according to the key
		internal virtual Tdata GetData(int key)
		{
			Node<Tdata> foundnode = null;
			if(nodesDictionary.TryGetValue(key, out foundnode))
				return foundnode.Data;
			else
				return default(Tdata);
		}

		// Gets a Node according to a given key
		internal virtual Node<Tdata> GetNode(int key)
		{
			Node<Tdata> foundnode = null;
			nodesDictionary.TryGetValue(key, out foundnode);
			return foundnode;
		}

		// Adds a child node to either the Root of the tree or the parent node.
		internal virtual Node<Tdata> Add(Node<Tdata> parent, Tdata data)
		{
			int key = data.GetHashCode();
			// Adding a key that already exists returns null and does not replace the data.
			if(ContainsKey(key))
				return null;
	 
			// Creates a new node
			Node<Tdata> node = new Node<Tdata>(data, this);
	 
	 
			if(parent == null)
				// The tree is empty, so both the root and the new node are the same node
				Root = node;
			else
				// Adds the new node to the parent node.
				parent.AddChild(node);
			nodesDictionary.Add(key, node);
			return node;
		}

		internal virtual bool Remove(int key)
		{
			Node<Tdata> childNode=null;
			if (!nodesDictionary.TryGetValue(key,out childNode))
				return false;

			// Throws if called on the root, which has no parent; child nodes of the removed node
			// stay in nodesDictionary.
			childNode.Parent.RemoveChild(key);
			nodesDictionary.Remove(key);
			return true;
		}
	}

	internal class TypesTree : Tree<ObjectPropertiesCollection>
	{

		internal TypesTree()
		{
			NamespaceProperties np = new NamespaceProperties("",null);
			ObjectPropertiesCollection opc = new ObjectPropertiesCollection(np);
			// The root is an empty-named namespace, and every top-level namespace's ParentFullName
			// resolves to it.
			Root = Add(null,opc);
		}

		internal Node<ObjectPropertiesCollection> Add(Node<ObjectPropertiesCollection> parent, ObjectProperties objectProperties)
		{
			if (ContainsKey(objectProperties.getKey()))
			{
				Node<ObjectPropertiesCollection> aNode = GetNode(objectProperties.getKey());
				ObjectPropertiesCollection opc = aNode.Data;
				opc.Add(objectProperties);
				return aNode;
			}
			else
			{
				ObjectPropertiesCollection opc = new ObjectPropertiesCollection(objectProperties);
				return Add(parent, opc);
			}
		}

		internal Node<ObjectPropertiesCollection> Add(ObjectProperties objectProperties)
		{
			// Missing ancestors are created on demand by recursing up the dotted name until an
			// existing node, at worst the root, is found.
			Node<ObjectPropertiesCollection> parent = GetNode(objectProperties.ParentKey.GetHashCode());
			if (parent == null)
			{
				NamespaceProperties np = new NamespaceProperties(objectProperties.ParentFullName,objectProperties.AssemblyProperty);
				parent = Add(np);
			}
			return Add(parent, objectProperties);
		}

		internal bool isValid(Node<ObjectPropertiesCollection> node)
		{
			// A node counts as valid only if it and every ancestor up to the root are valid.
			for (; node != null ; node = node.Parent)
				if (!node.Data.isValid)
					return false;
			return true;
		}

		private ObjectPropertiesCollection FindChild(Node<ObjectPropertiesCollection> node,string name)
		{
			string ntypeName = node.Data.FullName + "+" + name;
			ObjectPropertiesCollection objPC = GetData(ntypeName.GetHashCode());
			if (objPC == null)
			{
				ntypeName = node.Data.FullName + "." + name;
				objPC = GetData(ntypeName.GetHashCode());
			}
			return objPC;
		}



		#region xml
			internal class XMLBuilder : Node<ObjectPropertiesCollection>.NodeExecutor<ObjectPropertiesCollection>
			{
				internal StringBuilder message;
				internal int level;

				internal XMLBuilder(StringBuilder message)
				{
					this.message = message;
				}

				public override void doBeforeChildren(Node<ObjectPropertiesCollection> node, int level)
				{
					// The node's ToString provides the tag name, its name attribute and any
					// valid="false" flag. Names are not XML-escaped.
					message.Append("\r\n" + getSpaces(level) + "<" + node.Data + ">");
				}

				public override void doAfterChildren(Node<ObjectPropertiesCollection> node, int level)
				{
					ObjectPropertiesCollection opc = node.Data;
					message.Append("\r\n" + getSpaces(level) + "</" + opc.getTypeDescription() + ">");
				}

				private string getSpaces(int level)
				{
					string spaces = "";
					// Indentation is three spaces per level plus three, so the root line starts
					// with 3 spaces and its children with 6.
					for( int i=0 ; i < (level+1)*3 ; i ++ )
						spaces = spaces + ' ';
					return spaces;
				}
			}
							

			internal string getTypesTreeXML()
			{
				StringBuilder sb = new StringBuilder();

				Root.doForAllNodes(
					new XMLBuilder(sb)
					);
	
				return sb.ToString();
			}
		#endregion

	}
}
