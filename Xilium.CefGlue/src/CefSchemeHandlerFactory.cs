namespace Xilium.CefGlue
{
    /// <summary>
    /// Class that creates CefResourceHandler instances for handling scheme requests.
    /// </summary>
    public abstract class CefSchemeHandlerFactory
    {
        /// <summary>
        /// Return a new resource handler instance to handle the request or null to
        /// send an empty response. |browser| and |frame| are null when the request
        /// does not come from a browser window.
        /// </summary>
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return Create(browser, frame, schemeName, request);
        }
    }
}
