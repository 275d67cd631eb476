namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser requests. The
    /// methods of this class will be called on the thread indicated.
    /// </summary>
    public abstract class CefRequestHandler
    {
        /// <summary>
        /// Called on the UI thread before browser navigation. Return true to cancel
        /// the navigation or false to allow the navigation to proceed.
        /// </summary>
        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// Called before a resource request is loaded. Return Cancel to drop the request.
        /// </summary>
        protected virtual CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }

        /// <summary>
        /// Called when a resource load is redirected; |newUrl| may be changed, or set to null to
        /// drop the request.
        /// </summary>
        protected virtual void OnResourceRedirect(CefBrowser browser, CefFrame frame, CefRequest request, ref string newUrl)
        {
        }

        /// <summary>
        /// Called when a resource response is received. The return value is not used.
        /// </summary>
        protected virtual bool OnResourceResponse(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response)
        {
            return false;
        }

        /// <summary>
        /// Called when a resource load has finished or failed. |response| is null when no
        /// response was received.
        /// </summary>
        protected virtual void OnResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefUrlRequestStatus status, long receivedContentLength)
        {
        }

        internal bool HandleBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
        {
            return OnBeforeBrowse(browser, frame, request, userGesture, isRedirect);
        }

        internal CefReturnValue HandleBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback)
        {
            return OnBeforeResourceLoad(browser, frame, request, callback);
        }

        internal void HandleResourceRedirect(CefBrowser browser, CefFrame frame, CefRequest request, ref string newUrl)
        {
            OnResourceRedirect(browser, frame, request, ref newUrl);
        }

        internal void HandleResourceResponse(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response)
        {
            OnResourceResponse(browser, frame, request, response);
        }

        internal void HandleResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefUrlRequestStatus status, long receivedContentLength)
        {
            OnResourceLoadComplete(browser, frame, request, response, status, receivedContentLength);
        }
    }
}
