namespace Xilium.CefGlue
{
	/// <summary>
	/// Implement this interface to handle events related to browser display state. The
	/// methods of this class will be called on the UI thread.
	/// </summary>
	public class CefDisplayHandler
	{
		/// <summary>
		/// Called when the page title changes; the lower-case internal methods below forward to
		/// these overridable hooks.
		/// </summary>
		protected virtual void OnTitleChange (CefBrowser browser, string title)
		{
		}

		protected virtual void OnAddressChange (CefBrowser browser, CefFrame frame, string url)
		{
		}

		protected virtual void OnStatusMessage (CefBrowser browser, string value)
		{
		}

		/// <summary>
		/// Called to display a console message.  Return true to stop the message from
		/// being output to the console. This method is called on the UI thread (in macOS, main thread).
		/// </summary>
		protected virtual bool OnConsoleMessage (CefBrowser browser, CefLogSeverity level, string message, string source, int line)
		{
			// False lets the message reach the console as well.
			return false;
		}

		/// <summary>
		/// Called when the browser needs to show a tooltip.
		/// </summary>
		protected virtual bool OnTooltip (CefBrowser browser, string text)
		{
			return false;
		}
			
		/// <summary>
		/// Lower-case wrappers let internal code call the protected hooks; each one forwards its
		/// arguments unchanged.
		/// </summary>
		internal void onTitleChange (CefBrowser browser, string title)
		{
			OnTitleChange (browser, title);
		}

		internal void onAddressChange (CefBrowser browser, CefFrame frame, string url)
		{
			OnAddressChange (browser, frame, url);
		}

		internal void onStatusMessage (CefBrowser browser, string value)
		{
			OnStatusMessage (browser, value);
		}

		internal bool onConsoleMessage (CefBrowser browser, CefLogSeverity level, string message, string source, int line)
		{
			return OnConsoleMessage (browser, level, message, source, line);
		}

		internal bool onTooltip (CefBrowser browser, string text)
		{
			return OnTooltip (browser, text);
		}
	}
}
