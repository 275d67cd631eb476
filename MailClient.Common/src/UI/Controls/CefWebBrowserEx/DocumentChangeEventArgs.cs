using System;
using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx;

public enum DocumentChangeType
{
	/// <summary>
	/// A frame finished loading.
	/// </summary>
	LoadEnd,

	/// <summary>
	/// The page's DOMContentLoaded event.
	/// </summary>
	DOMContentLoaded,

	/// <summary>
	/// A call of a registered page function has been handed to the function-callback event.
	/// </summary>
	MessageProcessingFinished
}

public class DocumentChangeEventArgs : EventArgs
{
	public DocumentChangeEventArgs(DocumentChangeType changeType, CefFrame frame)
	{
		ChangeType = changeType;
		Frame = frame;
	}

	public DocumentChangeType ChangeType { get; }

	public CefFrame Frame { get; }
}
