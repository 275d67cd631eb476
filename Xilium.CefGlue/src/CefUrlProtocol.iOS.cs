/*
 * Serves URL loads whose scheme has a factory in CefRuntime.factories by running a
 * CefResourceHandler behind an NSUrlProtocol subclass that is registered with Objective-C.
 * StartLoading creates the handler and hands it a callback. When the handler continues,
 * ProcessRequest_Continue sends the response headers and starts a read loop on the thread pool.
 * ReadResponse passes each chunk to the client, then waits on dataReady until the read callback
 * continues or Stop wakes it. Stop is reached from StopLoading or either cancel path, and it ends
 * the loop with an error. Every call to Client is marshalled to the main thread.
 */
namespace Xilium.CefGlue
{
    using System;
    using System.IO;
    using System.Threading;
    using ObjCRuntime;
    using Foundation;

    [Register("CefUrlProtocol")]
    public class CefUrlProtocol : NSUrlProtocol
    {
        /// <summary>
        /// The selector handle is resolved once per process and used by the constructor for every
        /// instance.
        /// </summary>
        static readonly IntPtr initWithRequestSelectorHandle = Selector.GetHandle(InitWithRequestSignature);

        [Export("canInitWithRequest:")]
        public static bool canInitWithRequest (NSUrlRequest request) 
        {
            // A missing URL or scheme gives null and so false. The lookup uses the lowercased
            // scheme, so only lowercase factory keys can match.
            var s = request.Url?.Scheme?.ToLowerInvariant ();
            return s != null && CefRuntime.factories.ContainsKey (s);
        }

        [Export("canonicalRequestForRequest:")]
        public static NSUrlRequest GetCanonicalRequest(NSUrlRequest request) 
        {
            // Returns the same object when it is already mutable; otherwise it returns a mutable
            // copy.
            return request as NSMutableUrlRequest ?? (NSUrlRequest) request.MutableCopy();
        }

        const string InitWithRequestSignature = "initWithRequest:cachedResponse:client:";

        [Export (InitWithRequestSignature)]
        public CefUrlProtocol (NSUrlRequest request, NSCachedUrlResponse cachedResponse, NSObject client) : base (NSObjectFlag.Empty) 
        {
            // The managed base init is skipped (NSObjectFlag.Empty) and
            // initWithRequest:cachedResponse:client: is sent by hand. Without a managed subclass
            // it goes to self; otherwise it goes to the superclass. A null cachedResponse is
            // passed as nil, and Handle takes the object returned.
            if (IsDirectBinding)
                Handle = Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(this.Handle, CefUrlProtocol.initWithRequestSelectorHandle, request.Handle, cachedResponse != null ? cachedResponse.Handle : IntPtr.Zero, client.Handle);
            else
                Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr_IntPtr (base.SuperHandle, CefUrlProtocol.initWithRequestSelectorHandle, request.Handle, cachedResponse != null ? cachedResponse.Handle : IntPtr.Zero, client.Handle);
        }

        /// <summary>
        /// Maximum number of bytes asked of the handler in each readResponse call (64 KiB).
        /// </summary>
        private const int BufferSize = 65536;

        private const string HTTP_1_1 = "HTTP/1.1";
        private const string ContentTypeHeader = "Content-Type";
        private const string CacheControlHeader = "Cache-Control";
        private const string NoCache = "no-cache";

        /// <summary>
        /// Set only by Stop and read by the pool thread in ReadResponse.
        /// </summary>
        private bool stopped;
        private CefCallback readCallback;

        private CefResourceHandler handler;
        private CefResponse response;
        private NSHttpUrlResponse resp;
        private MemoryStream stream;
        /// <summary>
        /// Starts unset and works as the gate between the read loop and the read callbacks.
        /// </summary>
        private ManualResetEvent dataReady = new ManualResetEvent(false);

        public override void StartLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StartLoading(" + Request.Url.AbsoluteString + ")");
            CefSchemeHandlerFactory factory;
            // The request is finished at once if there is no factory, if create returns null, or
            // if processRequest returns false.
            if (CefRuntime.factories.TryGetValue(Request.Url.Scheme.ToLowerInvariant(), out factory))
            {
                var request = CefRequest.FromNative (Request, null);
                handler = factory.create (null, null, Request.Url.Scheme, request);
                if (handler != null)
                {
                    var cb = new CefCallback(new CefUrlProtocolCallback(ProcessRequest_Continue, ProcessRequest_Cancel));
                    // True means the handler will later invoke Continue or Cancel on cb, so
                    // loading stays open.
                    if (handler.processRequest (request, cb))
                        return;
                }
            }
            BeginInvokeOnMainThread (delegate {

                // If ProcessRequest_Continue has not built a response, a 204 with empty headers is
                // sent so the client gets a response before FinishedLoading.
                if (this.response == null) {
                    using (var resp = new NSHttpUrlResponse (Request.Url, 204, HTTP_1_1, new NSDictionary ())) {
                        Client.ReceivedResponse (this, resp, NSUrlCacheStoragePolicy.NotAllowed);
                    }
                }
                Client.FinishedLoading (this);
            });
        }

        protected virtual void Stop()
        {
            // The guard makes Stop run only once: the handler is released and the event set a
            // single time.
            if (!stopped)
            {
                stopped = true;
                if (handler != null)
                    handler.release();
                // Wakes a ReadResponse that is blocked in WaitOne, so it sees stopped and reports
                // failure.
                dataReady.Set();
            }
        }

        public override void StopLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StopLoading(" + Request.Url.AbsoluteString + ")");
            Stop();
        }

        internal void ProcessRequest_Continue ()
        {
            // Only the first Continue builds a response; any later ones return here.
            if (response != null)
                return;

            response = CefResponse.Create();

            long responseLength;
            string redirectUrl;
            // The length and redirect URL outputs are ignored. Status and MIME type are taken from
            // the response object.
            handler.getResponseHeaders (response, out responseLength, out redirectUrl);

            // Content-Type is added only when the handler gave a MIME type. Cache-Control is
            // always no-cache, and the storage policy below also forbids caching.
            var headers = new NSMutableDictionary();
            if (response.MimeType != null)
                headers.Add((NSString) ContentTypeHeader, (NSString) response.MimeType);
            headers.Add((NSString) CacheControlHeader, (NSString) NoCache);

            // The status comes from the handler, so a response with status 404 yields an
            // NSHttpUrlResponse with status 404.
            resp = new NSHttpUrlResponse (Request.Url, response.Status, HTTP_1_1, headers);
            BeginInvokeOnMainThread (delegate {
                Client.ReceivedResponse (this, resp, NSUrlCacheStoragePolicy.NotAllowed);
            });

            stream = new MemoryStream();
            readCallback = new CefCallback(new CefUrlProtocolCallback(ReadResponse_Continue, ReadResponse_Cancel));
            // Reading runs on a pool thread, not on the thread that called Continue.
            ThreadPool.QueueUserWorkItem (ReadResponse);
        }

        internal void ProcessRequest_Cancel ()
        {
            handler.cancel();
            this.Stop();
        }

        internal void ReadResponse(object o)
        {
            int read;
            // The loop ends when the request is stopped or when readResponse returns false.
            if (!stopped && handler.readResponse(stream, BufferSize, out read, readCallback))
            {
                if (read > 0)
                {
                    // Seeking back by read moves to the start of the bytes reported for this call,
                    // so NSData.FromStream copies only those bytes.
                    stream.Seek(-read, SeekOrigin.Current);
                    var data = NSData.FromStream(stream);
                    BeginInvokeOnMainThread (delegate {
                      Client.DataLoaded (this, data);
                    });
                }

                // Pausing for the async read callback to call Continue or Cancel
                dataReady.WaitOne();
                // Every successful readResponse needs a later Continue, Cancel or Stop, or this
                // thread stays blocked. Reset re-arms the gate for the next chunk.
                dataReady.Reset();

                if (!stopped)
                {
                    // Each chunk is read in a new work item instead of looping on this thread.
                    ThreadPool.QueueUserWorkItem (ReadResponse);
                    return;
                }
            }

            stream.Close();
            BeginInvokeOnMainThread (delegate {
              // A stopped request ends with an NSError of code 0; otherwise loading finishes
              // normally.
              if (stopped) {
                Client.FailedWithError(this, new NSError(new NSString ("Request cancelled by the user"), 0, new NSDictionary()));
              } else {
                Client.FinishedLoading(this);
              }
            });
        }

        internal void ReadResponse_Continue ()
        {
            dataReady.Set();
        }

        internal void ReadResponse_Cancel ()
        {
            Stop();
        }

        /// <summary>
        /// Both arguments are ignored; it only stops the request.
        /// </summary>
        internal void Cancel (CefRequest request, CefResourceHandler handler)
        {
            this.Stop ();
        }
    }

    /// <summary>
    /// Adapts two delegates to ICefCallback. A null delegate makes that call do nothing.
    /// </summary>
    internal class CefUrlProtocolCallback : ICefCallback
    {
        Action continueDelegate;
        Action cancelDelegate;

        public CefUrlProtocolCallback (Action continueDelegate, Action cancelDelegate)
        {
            this.continueDelegate = continueDelegate;
            this.cancelDelegate = cancelDelegate;
        }

        public void Continue ()
        {
            if (continueDelegate != null)
                continueDelegate();
        }

        public void Cancel ()
        {
            if (cancelDelegate != null)
                cancelDelegate();
        }
    }
}
