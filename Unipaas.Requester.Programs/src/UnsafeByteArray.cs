using System.Runtime.InteropServices;

namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// Wraps a byte array for a BLOB argument. The array stays pinned as long as the wrapper
	/// lives, so the pointer to its bytes stays valid while the request uses it.
	/// </summary>
	public class UnsafeByteArray
	{
		private GCHandle	m_hArray;
		private int			m_nSize;

		public UnsafeByteArray(byte[] btArray)
		{
			m_hArray = GCHandle.Alloc(btArray, GCHandleType.Pinned);
			m_nSize = btArray.Length;
		}

		~UnsafeByteArray()
		{
			m_hArray.Free();
		}

		public nint GetIntPtrToArray()
		{
			return m_hArray.AddrOfPinnedObject();
		}

		public int GetSize()
		{
			return m_nSize;
		}
	}
}
