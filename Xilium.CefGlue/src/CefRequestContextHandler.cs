namespace Xilium.CefGlue
{
    /// <summary>
	/// Implement this interface to provide handler implementations. The handler
	/// instance will not be released until all objects related to the context have
	/// been destroyed.
    /// </summary>
    public abstract class CefRequestContextHandler
    {
        /// <summary>
        /// Subclasses must provide the cookie manager for this context.
        /// </summary>
        protected abstract CefCookieManager GetCookieManager();

        /// <summary>
        /// Does not call Dispose(bool), so an override of that method does not run from here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
