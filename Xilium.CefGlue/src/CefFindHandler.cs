namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to find results. The
    /// methods of this class will be called on the UI thread.
    /// </summary>
    public abstract class CefFindHandler
    {
        /// <summary>
        /// Called to report find results returned by cef_browser_host_t::find().
        /// If a search is in progress this method will be called multiple times.
        /// If this is the last find notification the |finalUpdate| argument will be
        /// true (1). See the cef_browser_host_t::find() documentation for a complete
        /// usage example.
        /// </summary>
        protected abstract void OnFindResult(CefBrowser browser, int identifier, int count, CefRectangle selectionRect, int activeMatchOrdinal, bool finalUpdate);
    }
}
