using System.Reflection;

namespace SeldaNex
{
	/// <summary>
	/// The element type of a tree entry. The values line up with System.Reflection.MemberTypes,
	/// which TypeProperties casts to this type; Namespace marks a namespace entry.
	/// </summary>
	public enum ElementTypes
	{
		TypeInfo = MemberTypes.TypeInfo,
		NestedType = MemberTypes.NestedType,
		Namespace = 0x100
	}
}
