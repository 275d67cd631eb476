/*
 * Provides a cookie manager whose factory methods each return a new instance. DeleteCookies is the
 * only method here that works on the platform cookie store, NSHttpCookieStorage.SharedStorage,
 * which is shared by the whole process. Disposal only sets a flag.
 */
using System;
using Foundation;

namespace Xilium.CefGlue
{
    public sealed class CefCookieManager : IDisposable
    {
        internal CefCookieManager()
        {
        }

        #region IDisposable

        private bool disposedValue = false;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        public static CefCookieManager GetGlobal(CefCompletionCallback callback)
        {
            return new CefCookieManager();
        }

        public static CefCookieManager Create(string path, bool persistSessionCookies, CefCompletionCallback callback)
        {
            return new CefCookieManager();
        }

        public void SetSupportedSchemes(string[] schemes, CefCompletionCallback callback)
        {
        }

        public bool VisitAllCookies(CefCookieVisitor visitor)
        {
            // A null visitor raises ArgumentNullException before anything else happens.
            if (visitor == null) { throw new ArgumentNullException("visitor"); }
            return false;
        }

        public bool VisitUrlCookies(string url, bool includeHttpOnly, CefCookieVisitor visitor)
        {
            return false;
        }

        public bool SetCookie(string url, CefCookie cookie, CefSetCookieCallback callback)
        {
            return false; // cookies not supported
        }

        public bool DeleteCookies(string url, string cookieName, CefDeleteCookiesCallback callback)
        {
            try
            {
                NSHttpCookieStorage cookieStorage = NSHttpCookieStorage.SharedStorage;
                // A null or empty url selects every cookie in shared storage; otherwise only the
                // cookies that storage returns for that URL are selected.
                var cookies = string.IsNullOrEmpty(url) ? cookieStorage.Cookies : cookieStorage.CookiesForUrl(NSUrl.FromString(url));
                // Each cookie is removed inside its own try block, so one failed deletion does not
                // stop the remaining cookies from being processed.
                foreach (NSHttpCookie cookie in cookies)
                {
                    try
                    {
                        // An empty name deletes every selected cookie. Names compare
                        // case-sensitively, so "SID" does not match "sid".
                        if (string.IsNullOrEmpty(cookieName) || cookie.Name.Equals(cookieName, StringComparison.Ordinal))
                            cookieStorage.DeleteCookie(cookie);
                    } catch (Exception) { } // sloppy, but this stops the iteration from failing if all cookies are not deleted.
                }
            }
            catch (Exception)
            {
                // This reports false only when getting or enumerating the cookie list throws.
                return false;
            }
            // This is true even when nothing matched or some individual deletions threw.
            return true;
        }

        public bool SetStoragePath(string path, bool persistSessionCookies, CefCompletionCallback callback)
        {
            return false;
        }

        public bool FlushStore(CefCompletionCallback callback)
        {
            return false;
        }
    }
}
