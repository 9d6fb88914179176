namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// A named value for Request.AddVariable.
	/// </summary>
	public struct Variable
	{
		public string name;
		public object value;

		public Variable(string name, object value)
		{
			this.name = name;
			this.value = value;
		}
	}
}
