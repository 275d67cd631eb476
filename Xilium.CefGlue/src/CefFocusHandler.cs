namespace Xilium.CefGlue
{
    using System;

    /// <summary>
    /// Implement this interface to handle events related to focus. The methods of
	/// this class will be called on the UI thread.
    /// </summary>
    public class CefFocusHandler
    {
		/// <summary>
		/// Called when the browser component has received focus.
		/// </summary>
		protected virtual void OnGotFocus (CefBrowser browser)
		{
		}

		/// <summary>
		/// Called when the browser component is requesting focus.
		/// </summary>
		protected virtual bool OnSetFocus (CefBrowser browser, CefFocusSource source)
		{
			// The default returns true for every focus request.
			return true;
		}

		/// <summary>
		/// Called when the browser component is about to loose focus. For instance, if
		/// focus was on the last HTML element and the user pressed the TAB key.
		/// </summary>
		protected virtual void OnTakeFocus (CefBrowser browser, Boolean next)
		{
		}
    }
}
