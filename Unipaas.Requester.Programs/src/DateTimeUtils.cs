using System;

namespace Unipaas.Requester.Programs
{
	/// <summary>
	/// The engine's date is a day count in which 1 is 01/01/0001; its time is the seconds since
	/// midnight.
	/// </summary>
	internal static class DateTimeUtils
	{
		internal static long ToMagicDate(DateTime dt)
		{
			return dt.Date.Ticks / TimeSpan.TicksPerDay + 1;
		}

		internal static int ToMagicTime(DateTime dt)
		{
			return (int)(dt.TimeOfDay.Ticks / TimeSpan.TicksPerSecond);
		}
	}
}
