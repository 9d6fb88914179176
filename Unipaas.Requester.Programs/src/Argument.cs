using System.Runtime.InteropServices;

namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// One argument or variable value as the native requester reads it: the field that valueType
	/// names holds the value, and nLength its length (bytes, or characters for alpha).
	/// Alpha is marshalled as 8-bit text, Unicode as UTF-16.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Argument
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string	alphaValue;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string	unicodeValue;
		public long		int64Value;
		public int		int32Value;
		public double	doubleValue;
		public int		booleanValue;
		public long		dateValue;
		public int		timeValue;
		public nint		byteArrayPtr;
		public int		nLength;
		public EArgType	valueType;
	}
}
