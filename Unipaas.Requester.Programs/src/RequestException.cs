using System;

namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// Thrown by Request.Execute when the request fails, with the requester's reason code and
	/// its text.
	/// </summary>
	public class RequestException : Exception
	{
		private int m_nReasonCode;

		public RequestException(int reasonCode, string text) : base(text)
		{
			m_nReasonCode = reasonCode;
		}

		public int ReasonCode
		{
			get
			{
				return m_nReasonCode;
			}
		}
	}
}
