using System;
using System.Reflection;

namespace SeldaNex
{
	/// <summary>
	/// The name and element type of a tree entry.
	/// </summary>
	public class ElementInfo
	{
		public string Name
		{
			get { return name; }
		}
		private string name;

		public ElementTypes ElementType
		{
			get { return elementType; }
		}
		private ElementTypes elementType;

		internal ElementInfo(string name, ElementTypes elementType)
		{
			this.name = name;
			this.elementType = elementType;
		}

		internal ElementInfo(MemberInfo memberInfo) : this(memberInfo.Name, (ElementTypes)memberInfo.MemberType)
		{
		}
	}

	/// <summary>
	/// The ElementInfo of a tree entry together with its full name.
	/// </summary>
	public class ElementDetailedInfo : ElementInfo
	{
		public string FullName
		{
			get { return fullName; }
		}
		private string fullName;

		internal ElementDetailedInfo(string name, ElementTypes elementType, string fullName) : base(name, elementType)
		{
			this.fullName = fullName;
		}

		internal ElementDetailedInfo(MemberInfo memberInfo) : base(memberInfo)
		{
			this.fullName = ((Type)memberInfo).FullName;
		}
	}
}
