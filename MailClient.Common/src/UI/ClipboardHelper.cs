using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MailClient.Common.UI;

public static class ClipboardHelper
{
	/// <summary>
	/// Puts HTML and its plain text on the clipboard. The HTML goes as a UTF-8 stream under DataFormats.Html, the form
	/// in which the editor's paste reads it back.
	/// </summary>
	public static void CopyToClipboard(string html, string text)
	{
		var data = new DataObject();
		data.SetData(DataFormats.Html, new MemoryStream(Encoding.UTF8.GetBytes(html)));
		data.SetData(DataFormats.UnicodeText, text ?? string.Empty);
		Clipboard.SetDataObject(data, true);
	}

	/// <summary>
	/// Reads the HTML of a data object, as a stream or a string. HTML in the Windows clipboard format, which starts
	/// with a "Version:" header, gives only the fragment between the header's StartFragment and EndFragment byte
	/// offsets; other HTML is taken as it is. No HTML gives an empty string.
	/// </summary>
	public static string GetHtmlFromDataObject(IDataObject data)
	{
		var value = data.GetData(DataFormats.Html);
		byte[] bytes = value switch
		{
			MemoryStream stream => stream.ToArray(),
			string s => Encoding.UTF8.GetBytes(s),
			_ => null
		};
		if (bytes == null)
			return string.Empty;

		string html = Encoding.UTF8.GetString(bytes);
		if (html.StartsWith("Version:", StringComparison.Ordinal))
		{
			int start = ReadOffset(html, "StartFragment:");
			int end = ReadOffset(html, "EndFragment:");
			if (start >= 0 && end >= start && end <= bytes.Length)
				return Encoding.UTF8.GetString(bytes, start, end - start);
		}
		return html.TrimEnd('\0');
	}

	private static int ReadOffset(string header, string name)
	{
		int i = header.IndexOf(name, StringComparison.Ordinal);
		if (i < 0)
			return -1;
		i += name.Length;
		int end = i;
		while (end < header.Length && char.IsDigit(header[end]))
			end++;
		return int.TryParse(header.Substring(i, end - i), out int offset) ? offset : -1;
	}
}
