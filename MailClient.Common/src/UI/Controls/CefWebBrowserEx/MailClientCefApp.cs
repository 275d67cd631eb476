using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx;

/// <summary>
/// The program's browser-engine application, handed to CefRuntime.Initialize at the start.
/// </summary>
public class MailClientCefApp : CefApp
{
	private readonly MailClientRenderProcessHandler renderProcessHandler = new();

	protected override CefRenderProcessHandler GetRenderProcessHandler()
	{
		return renderProcessHandler;
	}
}
