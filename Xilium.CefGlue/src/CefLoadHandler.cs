namespace Xilium.CefGlue
{
	using System;
	using Foundation;
	using WebKit;

	/// <summary>
	/// Implement this interface to handle events related to browser load status.
	/// The methods of this class will be called on the browser process UI thread
	/// (in macOS, this is the main thread).
	/// </summary>
	public abstract class CefLoadHandler
    {
        /// <summary>
        /// Called when the loading state has changed. This callback will be executed
        /// twice -- once when loading is initiated either programmatically or by user
        /// action, and once when loading is terminated due to completion,
        /// cancellation of failure.
        /// </summary>
        protected virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
        }

        /// <summary>
        /// Called after a navigation has been committed and before the browser begins
        /// loading contents in the frame. The |frame| value will never be NULL -- call
        /// the is_main() method to check if this frame is the main frame.
        /// |transitionType| provides information about the source of the navigation
        /// and an accurate value is only available in the browser process. Multiple
        /// frames may be loading at the same time. Sub-frames may start or continue
        /// loading after the main frame load has ended. This method may not be called
        /// for a particular frame if the load request for that frame fails.
        /// </summary>
        protected virtual void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
        {
        }

        /// <summary>
        /// Called when the browser is done loading a frame. The |frame| value will
        /// never be NULL -- call the is_main() method to check if this frame is the
        /// main frame. Multiple frames may be loading at the same time. Sub-frames may
        /// start or continue loading after the main frame load has ended. This method
        /// will always be called for all frames irrespective of whether the request
        /// completes successfully.
        /// </summary>
        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }

        /// <summary>
        /// Called when a navigation fails or is canceled. This method may be called
        /// by itself if before commit or in addition to OnLoadStart/OnLoadEnd if
        /// after commit. |errorCode| is the error code number, |errorText| is the
        /// error text and |failedUrl| is the URL that failed to load. See
        /// net\base\net_error_list.h for complete descriptions of the error codes.
        /// </summary>
        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
        }

        /// <summary>
        /// The browser counts as loading if the caller says so or any frame in the tree is loading.
        /// A frame with no committed data source does not count as loading.
        /// </summary>
        private void HandleLoadingStateChange(CefBrowser browser, bool loading = false)
        {
            var isLoading = loading;

            // Iterate walks the main frame and its subframes. The |= means one loading frame is
            // enough.
            browser.Iterate(browser.webView.MainFrame, (WebKit.WebFrame frame) =>
            {
                isLoading |= frame.DataSource?.IsLoading ?? false;
            });

            CefUtility.WriteLine("CefLoadHandler.OnLoadingStateChange(" + browser.Identifier + "," + isLoading + ")");

            OnLoadingStateChange(browser, isLoading,
                browser.CanGoBack,
                browser.CanGoForward);
        }

        internal void HandleLoadStart(CefBrowser browser, WebKit.WebView sender, WebKit.WebFrame frame, CefTransitionType transitionType)
        {
			// The loading state is reported before OnLoadStart, and it is always true here.
			HandleLoadingStateChange (browser, loading: true);
            CefUtility.WriteLine("CefLoadHandler.OnLoadStart(" + frame.Handle.ToInt64() + ":" + frame.Name + "," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
            OnLoadStart(browser, CefFrame.FromNative(frame, browser), transitionType);
        }

        internal void HandleLoadEnd(CefBrowser browser, WebView sender, WebFrame frame)
        {
            // The state is recomputed before the end event, so it stays true while any other frame
            // is still loading.
            HandleLoadingStateChange(browser);

            // An exception thrown by a subclass is logged, not passed on to the WebKit callback.
            try
            {
                CefUtility.WriteLine("CefLoadHandler.OnLoadEnd(" + frame.Handle.ToInt64() + ":" + frame.Name + "," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
                var cefFrame = CefFrame.FromNative(frame, browser);
                // WebKit gives no HTTP status here, so 200 is always reported.
                OnLoadEnd(browser, cefFrame, 200);
            }
            catch (Exception x)
            {
                CefUtility.WriteLine("Exception caught in CefLoadHandler.OnLoadEnd():" + x.ToString());
            }
        }

        internal void HandleLoadError(CefBrowser browser, WebView sender, WebFrame frame, Int32 code)
        {
            HandleLoadingStateChange(browser);

            CefUtility.WriteLine("CefLoadHandler.OnLoadError(" + frame.Handle.ToInt64() + ":" + frame.Name + "," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
            var cefFrame = CefFrame.FromNative(frame, browser);
            // Every failure is reported as Failed, with the numeric code only in the text and an
            // empty failed URL.
            OnLoadError(browser, cefFrame, CefErrorCode.Failed, "HTTP code: " + code, "");
        }
    }
}
