// Stand-in for the URL loading part of the macOS Foundation binding: URLs, requests and responses
// keep their values, a URL protocol keeps what it was made with, and the shared cookie storage keeps
// its cookies in memory. Nothing goes to a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        public NSUrl(string urlString)
        {
            AbsoluteString = urlString;
        }

        /// <summary>
        /// A file URL of the path.
        /// </summary>
        public NSUrl(string path, bool isDir) : this(new Uri(Path.GetFullPath(path)).AbsoluteUri + (isDir && !path.EndsWith("/") ? "/" : ""))
        {
        }

        /// <summary>
        /// Null for a string that is no well-formed URL.
        /// </summary>
        public static NSUrl FromString(string s) => s != null && Uri.IsWellFormedUriString(s, UriKind.RelativeOrAbsolute) ? new NSUrl(s) : null;

        public string AbsoluteString { get; }

        public string Scheme
        {
            get
            {
                var scheme = Regex.Match(AbsoluteString ?? "", "^([A-Za-z][A-Za-z0-9+.-]*):").Groups[1].Value;
                return scheme == "" ? null : scheme;
            }
        }

        internal Uri Uri => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var uri) ? uri : null;

        public override string ToString() => AbsoluteString;
        public override bool Equals(object obj) => obj is NSUrl other && other.AbsoluteString == AbsoluteString;
        public override int GetHashCode() => AbsoluteString?.GetHashCode() ?? 0;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; protected set; }

        public override NSObject MutableCopy() => new NSMutableUrlRequest(Url);
    }

    public class NSMutableUrlRequest : NSUrlRequest
    {
        public NSMutableUrlRequest(NSUrl url) : base(url)
        {
        }

        public new NSUrl Url
        {
            get { return base.Url; }
            set { base.Url = value; }
        }
    }

    public class NSUrlResponse : NSObject
    {
        protected NSUrlResponse()
        {
        }

        public NSUrlResponse(NSUrl url, string mimetype, nint expectedContentLength, string textEncodingName)
        {
            // The URL and text encoding name are dropped in this stub, unlike the platform's
            // response, which keeps both and reports them.
            MimeType = mimetype;
            ExpectedContentLength = expectedContentLength;
        }

        public string MimeType { get; protected set; }

        public long ExpectedContentLength { get; protected set; } = -1;
    }

    public class NSHttpUrlResponse : NSUrlResponse
    {
        public NSHttpUrlResponse(NSUrl url, nint statusCode, string httpVersion, NSDictionary headerFields)
        {
            // Only the status code and the media type from Content-Type are kept in this stub,
            // unlike the platform's HTTP response, which also keeps the URL and every header
            // field.
            StatusCode = statusCode;
            MimeType = headerFields?["Content-Type"]?.ToString().Split(';')[0].Trim();
        }

        public nint StatusCode { get; }
    }

    public class NSCachedUrlResponse : NSObject
    {
    }

    public enum NSUrlCacheStoragePolicy : ulong
    {
        NotAllowed = 2,
    }

    public interface INSUrlProtocolClient
    {
        void ReceivedResponse(NSUrlProtocol protocol, NSUrlResponse response, NSUrlCacheStoragePolicy policy);
        void DataLoaded(NSUrlProtocol protocol, NSData data);
        void FinishedLoading(NSUrlProtocol protocol);
        void FailedWithError(NSUrlProtocol protocol, NSError error);
    }

    public class NSUrlProtocol : NSObject
    {
        protected NSUrlProtocol(NSObjectFlag x) : base(x)
        {
        }

        public NSUrlRequest Request { get; private set; }

        public INSUrlProtocolClient Client { get; private set; }

        [Export("initWithRequest:cachedResponse:client:")]
        IntPtr Init(NSUrlRequest request, NSCachedUrlResponse cachedResponse, NSObject client)
        {
            Request = request;
            Client = client as INSUrlProtocolClient;
            return Handle;
        }

        public virtual void StartLoading()
        {
        }

        public virtual void StopLoading()
        {
        }
    }

    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(string name, string value, string path, string domain)
        {
            // The value is dropped in this stub, unlike the platform's cookie, which keeps it and
            // reports it as Value.
            Name = name;
            Path = path;
            Domain = domain;
        }

        public string Name { get; }
        public string Path { get; }
        public string Domain { get; }
    }

    public class NSHttpCookieStorage : NSObject
    {
        readonly List<NSHttpCookie> cookies = new List<NSHttpCookie>();

        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

        public NSHttpCookie[] Cookies
        {
            get { lock (cookies) return cookies.ToArray(); }
        }

        /// <summary>
        /// The cookies whose domain is the URL's host or a parent of it and whose path starts the URL's path.
        /// </summary>
        public NSHttpCookie[] CookiesForUrl(NSUrl url)
        {
            var uri = url?.Uri;
            if (uri == null)
                return new NSHttpCookie[0];
            return Cookies.Where(c => {
                var domain = (c.Domain ?? "").TrimStart('.');
                return (uri.Host.Equals(domain, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase))
                    && uri.AbsolutePath.StartsWith(c.Path ?? "/");
            }).ToArray();
        }

        /// <summary>
        /// Replaces a cookie of the same name, domain and path.
        /// </summary>
        public void SetCookie(NSHttpCookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                cookies.Add(cookie);
            }
        }

        public void DeleteCookie(NSHttpCookie cookie)
        {
            lock (cookies)
                cookies.Remove(cookie);
        }
    }
}
