namespace Xilium.CefGlue
{
    using System.IO;

    /// <summary>
    /// Class used to implement a custom request handler interface. The methods of
    /// this class are called on worker and main threads as CefUrlProtocol loads.
    /// </summary>
    public abstract class CefResourceHandler
    {
        /// <summary>
        /// Begin processing the request. To handle the request return true and call
        /// CefCallback.Continue() once the response header information is available
        /// (Continue() can also be called from inside this method if header
        /// information is available immediately). To cancel the request return false.
        /// </summary>
        protected abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        /// <summary>
        /// Set the status and MIME type of |response|.
        /// </summary>
        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        /// <summary>
        /// Write up to |bytesToRead| bytes at the end of |response|, set |bytesRead|, and call
        /// CefCallback.Continue() once the bytes are written. Return false when there is no more
        /// data.
        /// </summary>
        protected abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);

        /// <summary>
        /// Request processing has been canceled.
        /// </summary>
        protected abstract void Cancel();

        internal bool processRequest(CefRequest request, CefCallback callback)
        {
            return ProcessRequest(request, callback);
        }

        internal void getResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            GetResponseHeaders(response, out responseLength, out redirectUrl);
        }

        internal bool readResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            return ReadResponse(response, bytesToRead, out bytesRead, callback);
        }

        internal void cancel()
        {
            Cancel();
        }

        /// <summary>
        /// Called when the load stops. A managed handler holds nothing native to free.
        /// </summary>
        internal void release()
        {
        }
    }

    /// <summary>
    /// What a CefCallback forwards to.
    /// </summary>
    internal interface ICefCallback
    {
        void Continue();

        void Cancel();
    }
}
