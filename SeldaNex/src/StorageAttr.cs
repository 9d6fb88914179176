namespace SeldaNex
{
	/// <summary>
	/// The engine's storage kinds. MagicType indexes its conversion table by these values, and
	/// getMagicStorage takes the first kind in this order that lists a type: Alpha before Numeric
	/// and Blob (char and string are 'U'), Numeric before Blob (byte is 'N'), Date before Time.
	/// </summary>
	public enum StorageAttr
	{
		Alpha,
		Numeric,
		Date,
		Time,
		Boolean,
		Blob,
		BlobVector,
		Unicode,
		BlobDotNet
	}
}
