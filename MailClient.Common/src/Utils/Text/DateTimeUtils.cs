using System;
using System.Globalization;

namespace MailClient.Utils.Text;

/// <summary>
/// Date and time text in the user's culture.
/// </summary>
public static class DateTimeUtils
{
	public static string ToLongDateString(DateTime date)
	{
		return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern, CultureInfo.CurrentCulture);
	}

	public static string ToLongTimeString(DateTime date)
	{
		return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, CultureInfo.CurrentCulture);
	}
}
