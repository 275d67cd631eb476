using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace HtmlEditorControl;

public partial class HtmlEditorBrowser
{
	private static readonly Regex multipleSpaces = new(" {2,}");

	public HtmlEditorBrowser()
	{
		// Largest first: GetImageAttributes takes the first preset that fits.
		imageSizes = new Dictionary<ImageSize, Size>
		{
			[ImageSize.Large] = new Size(1024, 768),
			[ImageSize.Medium] = new Size(800, 600),
			[ImageSize.Small] = new Size(640, 480),
		};
		toolTipLink = new ToolTip();
		TransparentSelectionStyleName = "transparent_selection";
		TableDesignStyleName = "table_design";
		// Cells of borderless tables get a dotted line while editing, so they can be seen.
		tableStyle = "table:not([border]) td, table[border='0'] td, table:not([border]) th, table[border='0'] th { border: 1px dotted #b0b0b0; }";
		autoDetectURL = true;
		AllowDrop = true;

		LoadStarted += WebBrowser_LoadStarted;
		JsFunctionCallback += webBrowser_JsFunctionCallback;
	}

	/// <summary>
	/// Keeps runs of spaces in HTML: every space after the first of a run becomes &amp;nbsp;, e.g.
	/// "a   b" gives "a &amp;nbsp;&amp;nbsp;b".
	/// </summary>
	public static string ReplaceMultipleSpaces(string html)
	{
		return multipleSpaces.Replace(html, m => " " + string.Concat(Enumerable.Repeat("&nbsp;", m.Length - 1)));
	}
}
