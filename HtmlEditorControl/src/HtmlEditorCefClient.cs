using Xilium.CefGlue.WindowsForms;

namespace HtmlEditorControl;

/// <summary>
/// The browser client of HtmlEditorBrowser.
/// </summary>
internal class HtmlEditorCefClient : CefWebClient
{
	public HtmlEditorCefClient(HtmlEditorBrowser editor) : base(editor)
	{
	}
}
