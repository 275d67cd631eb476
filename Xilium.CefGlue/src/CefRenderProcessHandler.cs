/*
 * Base class with overridable render-side hooks, all of them no-ops or returning false or null by
 * default. The internal lowercase on* methods are the entry points that library code calls. Each
 * writes a log line through CefUtility, then passes its arguments unchanged to the matching
 * protected override and returns that result where there is one.
 */
namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser process
	/// callbacks. The methods of this class will be called on the main process
	/// render thread unless otherwise indicated.
    /// </summary>
    public abstract class CefRenderProcessHandler
    {
        /// <summary>
        /// Called on the render messaging thread in the browser process after the
        /// renderer thread has been created.
        /// </summary>
        protected virtual void OnRenderThreadCreated(CefListValue extraInfo)
        {
        }

		protected virtual void OnWebKitInitialized() {
		}

        protected virtual void OnBrowserCreated(CefBrowser browser)
        {
        }

        protected virtual void OnBrowserDestroyed(CefBrowser browser)
        {
        }

        protected virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        /// <summary>
        /// Returns false by default; whatever an override returns reaches the caller unchanged
        /// through onBeforeNavigation.
        /// </summary>
        protected virtual bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            return false;
        }

        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        protected virtual void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        protected virtual void OnUncaughtException(CefBrowser browser, CefFrame frame, CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace)
        {
        }

        protected virtual void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node)
        {
        }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        /// <summary>
        /// The log text is built with CefUtility.ToString before the override runs, so a failure
        /// while formatting the message stops the call before OnProcessMessageReceived is reached.
        /// </summary>
        internal bool onProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            CefUtility.WriteLine("CefRenderProcessHandler.OnProcessMessageReceived(" + CefUtility.ToString(message) + ")");
            return OnProcessMessageReceived(browser, sourceProcess, message);
        }

        internal bool onBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            // Browser, frame and request are all dereferenced for this log line, so a null one
            // throws before the override is called.
            CefUtility.WriteLine($"CefRenderProcessHandler.OnBeforeNavigation(Browser:{browser.Identifier},Frame:{frame.Identifier},{request.Url})");
            return OnBeforeNavigation(browser, frame, request, navigation_type, isRedirect);
        }

        internal void onContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            // Logs the browser and frame identifiers, then hands the V8 context to the override
            // unchanged.
            CefUtility.WriteLine($"CefRenderProcessHandler.OnContextCreated(Browser:{browser.Identifier},Frame:,{frame.Identifier}");
            OnContextCreated(browser, frame, context);
        }

        internal void onContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            // Mirrors onContextCreated for the release of a frame's V8 context, with the same
            // log-then-forward order.
            CefUtility.WriteLine($"CefRenderProcessHandler.onContextReleased(Browser:{browser.Identifier},Frame:{frame.Identifier})");
            OnContextReleased(browser, frame, context);
        }
    }
}
