namespace Xilium.CefGlue
{
    using System;
    using Foundation;

    /// <summary>
    /// A request as WebKit holds it.
    /// </summary>
    public sealed class CefRequest : IDisposable
    {
        internal NSUrlRequest request;

        internal CefRequest(NSUrlRequest request)
        {
            this.request = request;
        }

        /// <summary>
        /// A missing request gives null. The frame is not kept.
        /// </summary>
        internal static CefRequest FromNative(NSUrlRequest request, CefFrame frame)
        {
            return request == null ? null : new CefRequest(request);
        }

        public string Url => request.Url?.AbsoluteString;

        public CefTransitionType TransitionType { get; internal set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A response: either one WebKit received, or one a resource handler fills in.
    /// </summary>
    public sealed class CefResponse : IDisposable
    {
        private CefResponse()
        {
        }

        public static CefResponse Create()
        {
            return new CefResponse();
        }

        /// <summary>
        /// Status and MIME type of a received response. A missing response gives null.
        /// </summary>
        internal static CefResponse FromNative(NSHttpUrlResponse response)
        {
            return response == null ? null : new CefResponse { Status = (int)response.StatusCode, MimeType = response.MimeType };
        }

        public int Status { get; set; } = 200;

        public string MimeType { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Continues or cancels a request that a handler answered later.
    /// </summary>
    public sealed class CefRequestCallback
    {
    }
}
