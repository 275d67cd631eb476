namespace Xilium.CefGlue
{
	using WebKit;

    /// <summary>
    /// Implement this interface to handle events related to browser life span.
    /// All methods are called on the UI thread in macOS (main thread). 
    /// </summary>
    public abstract class CefLifeSpanHandler
    {
        /// <summary>
        /// Called on the UI thread before a new popup browser is created. The
        /// |browser| and |frame| values represent the source of the popup
        /// request. The |targetUrl| and |targetFrameName| values indicate where the
        /// popup browser should navigate and may be NULL if not specified with the
        /// request. The |targetDisposition| value indicates where the user intended the
        /// popup browser to load. For example, if the user holds Ctrl and clicks a link
        /// to open in a background tab then |targetDisposition| will be set to
        /// CEF_WOD_NEW_BACKGROUND_TAB and |popupFeatures| will be ignored. The
        /// |popupFeatures| structure will be populated only in the case where the
        /// popup was requested via a method such as window.open with size and position
        /// parameters. The |noJavascriptAccess| indicates whether the new browser
        /// should be scriptable. Return true to cancel creation of the popup browser or
        /// false to allow creation. To modify the new browser before it is created set
        /// |client|, |settings|, |windowInfo| and/or |noJavascriptAccess| and then return
        /// false.
        /// </summary>
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
            CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            // False allows the popup. Returning true cancels it.
            return false;
        }

        /// <summary>
        /// Called after a new browser is created.
        /// </summary>
        protected virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        /// <summary>
		/// Called when a modal window is about to display and the modal loop should begin
		/// running. If NULL is returned this method must execute |callback| either
		/// inline or at a later time to end the modal loop. Otherwise return the
		/// modal result. If no modal loop is currently running then this method is
		/// called from within JavaScript showModalDialog immediately after creating a new
		/// popup browser. The modal loop should begin running at that same time.
		/// JavaScript handling is blocked and the call to showModalDialog will be blocked
		/// until the modal window is closed (similar to normal window.open behavior).
		/// When the modal window is closed and the result is returned the original call
		/// to showModalDialog will end returning the result and JavaScript handling will
		/// be unblocked.
		/// </summary>
		protected virtual bool RunModal(CefBrowser browser)
        {
            // The default returns false.
            return false;
        }

        /// <summary>
        /// Called before popup and other windows belonging to the target browser are
        /// destroyed. Return False to send the standard close notification to the
        /// browser. 
        /// Return true to indicate that this method will destroy the browser window.
        /// </summary>
        protected virtual bool DoClose(CefBrowser browser)
        {
            return false;
        }

        /// <summary>
        /// Called just before a window is closed. This is the last callback method
        /// that cefclient will receive before destroying the browser instance and
        /// releasing associated resources. Use this method to dispose of any data
        /// associated with the browser instance.
        /// </summary>
        protected virtual void OnBeforeClose(CefBrowser browser)
        {
        }

        /// <summary>
        /// Translates the native event into a WebNewWindowPolicyEventArgs instance
        /// and calls the inheritor
        /// </summary>
        internal bool HandleBeforePopup(CefBrowser browser, WebNewWindowPolicyEventArgs e)
        {
            // Only the URL and frame name come from the WebKit event. Disposition, features, user
            // gesture and script access are fixed values, and the client, settings and window info
            // are the browser's own.
            var targetUrl = e.Request.Url.AbsoluteString;
            var client = browser.client;
            var settings = browser.settings;
            var windowInfo = browser.windowInfo;
            var frame = browser.GetMainFrame();
            var targetDisposition = CefWindowOpenDisposition.NewPopup;
            var popupFeatures = new CefPopupFeatures();
            var userGesture = false;
            var noJavascriptAccess = false;

            // The values written back through client and noJavascriptAccess are not used after the
            // call; only the cancel result is passed on.
            return OnBeforePopup(browser, frame, targetUrl, e.NewFrameName, targetDisposition, userGesture,
                popupFeatures, windowInfo, ref client, settings, ref noJavascriptAccess);
        }

        /// <summary>
        /// The RunModal result is discarded.
        /// </summary>
        internal void HandleRunModal(CefBrowser browser)
        {
            RunModal(browser);
        }

        internal void HandleAfterCreated(CefBrowser browser)
        {
            CefUtility.WriteLine("CefLifeSpanHandler.OnAfterCreated(" + browser.Identifier + ")");
            OnAfterCreated(browser);
        }
        
        internal void HandleBeforeClose(CefBrowser browser)
        {
            CefUtility.WriteLine("CefLifeSpanHandler.OnBeforeClose(" + browser.Identifier + ")");
            OnBeforeClose(browser);
        }
        
        /// <summary>
        /// The DoClose result is discarded, so returning true does not change how the window
        /// closes.
        /// </summary>
        internal void HandleDoClose(CefBrowser browser)
        {
            DoClose(browser);
        }
    }
}
