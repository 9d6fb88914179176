namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// The type of an argument's value. tWhatever lets the value's .NET type decide.
	/// </summary>
	public enum EArgType
	{
		tWhatever,
		tAlpha,
		tUnicode,
		tInt32,
		tInt64,
		tDouble,
		tBoolean,
		tDate,
		tTime,
		tBLOB
	}
}
