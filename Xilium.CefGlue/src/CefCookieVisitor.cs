namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to receive cookie information.
    /// </summary>
    public abstract class CefCookieVisitor
    {
        /// <summary>
        /// Method that will be called once for each cookie. |count| is the 0-based
        /// index for the current cookie. |total| is the total number of cookies. Set
        /// |deleteCookie| to true to delete the cookie currently being visited.
        /// Return false to stop visiting cookies. This method may never be called if
        /// no cookies are found.
        /// </summary>
        protected abstract bool Visit(CefCookie cookie, int count, int total, out bool delete);

        /// <summary>
        /// The Visit return value is dropped, so returning false does not stop the visit here; only
        /// the delete flag is passed back.
        /// </summary>
        internal void HandleVisit(CefCookie cookie, int count, int total, out bool deleteCookie)
        {
            this.Visit(cookie, count, total, out deleteCookie);
        }
    }
}
