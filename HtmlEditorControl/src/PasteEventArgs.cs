using System;

namespace HtmlEditorControl;

/// <summary>
/// How a paste is done: from the clipboard with or without formatting, with the HTML a handler
/// supplies, or not at all.
/// </summary>
public enum PasteMode
{
	System,
	SystemNoFormat,
	ReplaceHtml,
	Cancel
}

/// <summary>
/// The HTML about to be pasted; handlers may rewrite it.
/// </summary>
public class PasteEventArgs : EventArgs
{
	public string PasteHtml { get; set; }
}

/// <summary>
/// Asks handlers how to paste, before the clipboard is read.
/// </summary>
public class PasteNeededEventArgs : PasteEventArgs
{
	public PasteMode Mode { get; set; }
}

/// <summary>
/// A link URL about to be shown; handlers may replace it.
/// </summary>
public class LinkUrlNeededEventArgs : EventArgs
{
	public string Url { get; set; }

	public LinkUrlNeededEventArgs(string url)
	{
		Url = url;
	}
}
