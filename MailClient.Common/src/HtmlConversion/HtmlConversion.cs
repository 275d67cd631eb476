using System.Text;

namespace MailClient.HtmlConversion;

/// <summary>
/// Conversions between plain text and HTML.
/// </summary>
public static class HtmlConversion
{
	/// <summary>
	/// Matches text that is a link and nothing else, e.g. "https://example.com/a?b=1" or "www.example.com". Written in
	/// the syntax that .NET and JavaScript share, because the editor hands it to the page as a script regex.
	/// </summary>
	public const string LinkOnlyRegularExpression = @"^(?:(?:https?|ftp)://|www\.|mailto:)[^\s<>""]+$";

	/// <summary>
	/// Escapes text for HTML element content: "a < b & c" becomes "a &lt; b &amp; c".
	/// </summary>
	public static string HtmlEscape(string text)
	{
		return Escape(text, false);
	}

	/// <summary>
	/// Escapes text for a quoted attribute value. Quotes are escaped too, and tabs and line breaks become character
	/// references so that attribute normalization does not turn them into spaces.
	/// </summary>
	public static string HtmlAttributeValueEscape(string text)
	{
		return Escape(text, true);
	}

	private static string Escape(string text, bool attribute)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		var sb = new StringBuilder(text.Length + 16);
		foreach (char c in text)
		{
			switch (c)
			{
				case '&': sb.Append("&amp;"); break;
				case '<': sb.Append("&lt;"); break;
				case '>': sb.Append("&gt;"); break;
				case '"': sb.Append("&quot;"); break;
				case '\'' when attribute: sb.Append("&#39;"); break;
				case '\t' when attribute: sb.Append("&#9;"); break;
				case '\n' when attribute: sb.Append("&#10;"); break;
				case '\r' when attribute: sb.Append("&#13;"); break;
				default: sb.Append(c); break;
			}
		}
		return sb.ToString();
	}
}
