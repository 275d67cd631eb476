using System.Text;

namespace MailClient.HtmlOperations;

/// <summary>
/// Encodes text for use inside script string literals.
/// </summary>
public static class JsUtils
{
	/// <summary>
	/// Encodes text for a single- or double-quoted script string: quotes, backslashes, line breaks and other control
	/// characters are escaped. "It's" becomes "It\'s".
	/// </summary>
	public static string JavaScriptStringEncode(string value)
	{
		return Encode(value, false, false);
	}

	/// <summary>
	/// Like JavaScriptStringEncode, and also escapes "&lt;", "&gt;" and "&amp;", so the encoded text holds no markup and
	/// is safe inside HTML or XML, e.g. "&lt;/script&gt;" becomes "\u003c/script\u003e". With addDoubleQuotes the result is
	/// wrapped in double quotes.
	/// </summary>
	public static string JavaScriptStringEncodeNoXmlEmbed(string value, bool addDoubleQuotes)
	{
		return Encode(value, addDoubleQuotes, true);
	}

	private static string Encode(string value, bool addDoubleQuotes, bool noMarkup)
	{
		var sb = new StringBuilder((value?.Length ?? 0) + 8);
		if (addDoubleQuotes)
			sb.Append('"');
		foreach (char c in value ?? string.Empty)
		{
			switch (c)
			{
				case '\'': sb.Append("\\'"); break;
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					// U+2028 and U+2029 end a line inside script strings, like \n.
					if (c < ' ' || c == '\u2028' || c == '\u2029' || (noMarkup && (c == '<' || c == '>' || c == '&')))
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
			}
		}
		if (addDoubleQuotes)
			sb.Append('"');
		return sb.ToString();
	}
}
