using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MailClient.HtmlOperations;

/// <summary>
/// Operations on HTML text.
/// </summary>
public static class HtmlUtils
{
	private static readonly Regex tokenRegex = new(@"<!--.*?-->|<[^>]*>|[^<]+", RegexOptions.Singleline);
	private static readonly Regex tagNameRegex = new(@"^</?([a-zA-Z][a-zA-Z0-9]*)");
	private static readonly HashSet<string> blockTags = new(StringComparer.OrdinalIgnoreCase)
	{
		"html", "head", "body", "div", "p", "table", "thead", "tbody", "tfoot", "tr", "td", "th", "caption", "colgroup", "col",
		"ul", "ol", "li", "dl", "dt", "dd", "blockquote", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "hr", "title", "meta",
		"link", "style", "script", "form", "section", "article", "header", "footer", "nav"
	};
	private static readonly HashSet<string> voidTags = new(StringComparer.OrdinalIgnoreCase)
	{
		"area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "source", "track", "wbr"
	};

	/// <summary>
	/// Indents HTML for reading and editing. Block elements, comments and doctypes start on their own lines and the
	/// content of a block is indented by one tab; text and inline elements stay on one line, and a line ends after
	/// each &lt;br&gt;. The content of pre, script and style is kept as it is. "&lt;p&gt;a &lt;b&gt;b&lt;/b&gt;&lt;/p&gt;"
	/// becomes "&lt;p&gt;", "\ta &lt;b&gt;b&lt;/b&gt;" and "&lt;/p&gt;" on three lines.
	/// </summary>
	public static string FormatHtml(string html)
	{
		if (string.IsNullOrEmpty(html))
			return html;

		var sb = new StringBuilder(html.Length * 2);
		int depth = 0;
		bool newLine = false;
		string rawTag = null;
		foreach (Match m in tokenRegex.Matches(html))
		{
			string token = m.Value;
			var nameMatch = tagNameRegex.Match(token);
			string name = nameMatch.Success ? nameMatch.Groups[1].Value : null;
			bool closing = token.StartsWith("</");

			if (rawTag != null)
			{
				sb.Append(token);
				if (closing && string.Equals(name, rawTag, StringComparison.OrdinalIgnoreCase))
				{
					rawTag = null;
					depth = Math.Max(0, depth - 1);
					newLine = true;
				}
				continue;
			}

			if (token[0] != '<')
			{
				if (string.IsNullOrWhiteSpace(token))
				{
					// Whitespace between inline content is kept as one space; next to blocks it is dropped.
					if (!newLine && sb.Length > 0)
						sb.Append(' ');
					continue;
				}
				if (newLine)
				{
					StartLine(sb, depth);
					token = token.TrimStart();
					newLine = false;
				}
				sb.Append(token);
			}
			else if (string.Equals(name, "br", StringComparison.OrdinalIgnoreCase))
			{
				sb.Append(token);
				newLine = true;
			}
			else if (name == null || blockTags.Contains(name))
			{
				if (closing)
					depth = Math.Max(0, depth - 1);
				StartLine(sb, depth);
				sb.Append(token);
				if (name != null && !closing && !voidTags.Contains(name) && !token.EndsWith("/>"))
				{
					depth++;
					if (name.Equals("pre", StringComparison.OrdinalIgnoreCase) || name.Equals("script", StringComparison.OrdinalIgnoreCase) || name.Equals("style", StringComparison.OrdinalIgnoreCase))
						rawTag = name;
				}
				newLine = true;
			}
			else
			{
				if (newLine)
				{
					StartLine(sb, depth);
					newLine = false;
				}
				sb.Append(token);
			}
		}
		return sb.ToString();
	}

	private static void StartLine(StringBuilder sb, int depth)
	{
		int end = sb.Length;
		while (end > 0 && (sb[end - 1] == ' ' || sb[end - 1] == '\t'))
			end--;
		sb.Length = end;
		if (sb.Length > 0)
			sb.Append("\r\n");
		sb.Append('\t', depth);
	}
}
