// Stand-in for the macOS WebKit binding (WebView): a host, not a browser. A frame's load keeps the
// HTML (a URL request loads an empty document; nothing is fetched) and raises, one main-thread turn
// after another, what the engine raises: the navigation policy asked of the policy delegate, provisional
// load, the resource's identifier and request, its response and length, committed load, the new
// JavaScript context, the title (when the HTML has one), the resource finished, the frame finished.
// A new load or stopLoading: cancels one in progress (resource failed, and frame failed if committed).
// There is no script engine: scripts give null, script objects keep the values set on them. Preferences,
// history and selection are kept in memory; there are no subframes and no editing engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
    public enum WebNavigationType
    {
        LinkClicked = 0,
        FormSubmitted = 1,
        BackForward = 2,
        Reload = 3,
        FormResubmitted = 4,
        Other = 5,
    }

    public enum WebKitEditableLinkBehavior
    {
        OnlyLiveWithShiftKey = 2,
    }

    public delegate NSObject WebResourceIdentifierRequest(WebView sender, NSUrlRequest request, WebDataSource dataSource);

    public delegate NSUrlRequest WebResourceOnRequestSend(WebView sender, NSObject identifier, NSUrlRequest request, NSUrlResponse redirectResponse, WebDataSource dataSource);

    public class WebFrameEventArgs : EventArgs
    {
        public WebFrameEventArgs(WebFrame forFrame) { ForFrame = forFrame; }
        public WebFrame ForFrame { get; }
    }

    public class WebFrameErrorEventArgs : EventArgs
    {
        public WebFrameErrorEventArgs(NSError error, WebFrame forFrame) { Error = error; ForFrame = forFrame; }
        public NSError Error { get; }
        public WebFrame ForFrame { get; }
    }

    public class WebFrameTitleEventArgs : EventArgs
    {
        public WebFrameTitleEventArgs(string title) { Title = title; }
        public string Title { get; }
    }

    public class WebFrameJavaScriptContextEventArgs : EventArgs
    {
        public WebFrameJavaScriptContextEventArgs(WebFrame frame) { Frame = frame; }
        public WebFrame Frame { get; }
    }

    public class WebFrameScriptFrameEventArgs : EventArgs
    {
        public WebFrameScriptFrameEventArgs(WebScriptObject windowObject, WebFrame forFrame) { WindowObject = windowObject; ForFrame = forFrame; }
        public WebScriptObject WindowObject { get; }
        public WebFrame ForFrame { get; }
    }

    public class WebResourceCompletedEventArgs : EventArgs
    {
        public WebResourceCompletedEventArgs(NSObject identifier, WebDataSource dataSource) { Identifier = identifier; DataSource = dataSource; }
        public NSObject Identifier { get; }
        public WebDataSource DataSource { get; }
    }

    public class WebResourceErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The error is dropped in this stub, unlike the binding's event arguments, which carry it
        /// as well.
        /// </summary>
        public WebResourceErrorEventArgs(NSObject identifier, NSError withError, WebDataSource dataSource) { Identifier = identifier; DataSource = dataSource; }
        public NSObject Identifier { get; }
        public WebDataSource DataSource { get; }
    }

    public class WebResourceReceivedResponseEventArgs : EventArgs
    {
        public WebResourceReceivedResponseEventArgs(NSObject identifier, NSUrlResponse responseReceived, WebDataSource dataSource) { Identifier = identifier; ResponseReceived = responseReceived; DataSource = dataSource; }
        public NSObject Identifier { get; }
        public NSUrlResponse ResponseReceived { get; }
        public WebDataSource DataSource { get; }
    }

    public class WebResourceReceivedContentLengthEventArgs : EventArgs
    {
        /// <summary>
        /// The length and data source are dropped in this stub, unlike the binding's event
        /// arguments, which carry them as well.
        /// </summary>
        public WebResourceReceivedContentLengthEventArgs(NSObject identifier, nint length, WebDataSource dataSource) { Identifier = identifier; }
        public NSObject Identifier { get; }
    }

    public class WebNavigationPolicyEventArgs : EventArgs
    {
        public WebNavigationPolicyEventArgs(NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken) { ActionInformation = actionInformation; Request = request; Frame = frame; DecisionToken = decisionToken; }
        public NSDictionary ActionInformation { get; }
        public NSUrlRequest Request { get; }
        public WebFrame Frame { get; }
        public NSObject DecisionToken { get; }
    }

    public class WebNewWindowPolicyEventArgs : EventArgs
    {
        /// <summary>
        /// The action information is dropped in this stub, unlike the binding's event arguments,
        /// which carry it as well.
        /// </summary>
        public WebNewWindowPolicyEventArgs(NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken) { Request = request; NewFrameName = newFrameName; DecisionToken = decisionToken; }
        public NSUrlRequest Request { get; }
        public string NewFrameName { get; }
        public NSObject DecisionToken { get; }
    }

    /// <summary>
    /// The engine asks a method only when the delegate responds to its selector.
    /// </summary>
    public class WebPolicyDelegate : NSObject
    {
        public virtual void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
        {
        }

        public virtual void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
        {
        }

        /// <summary>
        /// Sends "use" (or "ignore") to the decision listener.
        /// </summary>
        public static void DecideUse(NSObject decisionToken) => Runtime.Send(decisionToken, "use");

        public static void DecideIgnore(NSObject decisionToken) => Runtime.Send(decisionToken, "ignore");
    }

    class WebPolicyDecisionListener : NSObject
    {
        Action use;
        Action ignore;

        public WebPolicyDecisionListener(Action use, Action ignore)
        {
            this.use = use;
            this.ignore = ignore;
        }

        [Export("use")]
        void Use() => Decide(use);

        [Export("ignore")]
        void Ignore() => Decide(ignore);

        void Decide(Action decision)
        {
            use = ignore = null;
            decision?.Invoke();
        }
    }

    public class WebUIDelegate : NSObject
    {
        public virtual NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems) => defaultMenuItems;
    }

    public class WebPreferences : NSObject
    {
        public int DefaultFontSize { get; set; }
        public int DefaultFixedFontSize { get; set; }
        public string StandardFontFamily { get; set; }
        public string FixedFontFamily { get; set; }
        public string DefaultTextEncodingName { get; set; }
        public bool ShouldPrintBackgrounds { get; set; }
    }

    /// <summary>
    /// A script object that keeps the values set on it; with no script engine, evaluating gives null.
    /// </summary>
    public class WebScriptObject : NSObject
    {
        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();

        public NSObject EvaluateWebScript(string script) => null;

        public NSObject CallWebScriptMethod(string name, NSObject[] args) => null;

        public override void SetValueForKey(NSObject value, NSString key) => values[key.ToString()] = value;

        public override NSObject ValueForKey(NSString key) => values.TryGetValue(key.ToString(), out var value) ? value : null;

        public NSObject WebScriptValueAtIndex(int index) => ValueForKey(new NSString(index.ToString()));
    }

    public class WebDataSource : NSObject
    {
        internal WebDataSource(WebFrame webFrame, NSMutableUrlRequest request)
        {
            WebFrame = webFrame;
            Request = request;
        }

        public WebFrame WebFrame { get; }

        [Export("request")]
        public NSMutableUrlRequest Request { get; internal set; }

        public bool IsLoading { get; internal set; } = true;

        public string TextEncodingName { get; }
    }

    /// <summary>
    /// Holds a scroll view around the document view; each committed load puts in a new one.
    /// </summary>
    public class WebFrameView : NSView
    {
        NSScrollView scrollView;

        internal WebFrameView()
        {
            NewDocument();
        }

        internal void NewDocument()
        {
            scrollView?.RemoveFromSuperview();
            scrollView = new NSScrollView { DocumentView = new NSView() };
            AddSubview(scrollView);
        }

        public NSView DocumentView => scrollView.DocumentView;

        public NSPrintOperation GetPrintOperation(NSPrintInfo printInfo) => new NSPrintOperation(printInfo);
    }

    public class WebFrame : NSObject
    {
        internal Queue<Func<bool>> steps;
        internal WebDataSource loadingSource;
        internal NSObject identifier;
        internal bool committed;

        internal WebFrame(WebView webView)
        {
            WebView = webView;
        }

        public string Name => "";

        public WebView WebView { get; }

        public WebFrame ParentFrame => null;

        public WebFrame[] ChildFrames => new WebFrame[0];

        public WebDataSource DataSource { get; internal set; }

        public DomDocument DomDocument { get; internal set; }

        public WebScriptObject WindowObject { get; internal set; } = new WebScriptObject();

        public WebFrameView FrameView { get; } = new WebFrameView();

        public void LoadRequest(NSUrlRequest request) => WebView.Load(this, request, "", WebNavigationType.Other, -1);

        public void LoadHtmlString(string htmlString, NSUrl baseUrl) => WebView.Load(this, new NSUrlRequest(baseUrl ?? new NSUrl("about:blank")), htmlString, WebNavigationType.Other, -1);
    }

    public class WebView : NSView
    {
        const string DecideNavigationSelector = "webView:decidePolicyForNavigationAction:request:frame:decisionListener:";
        static readonly NSString navigationTypeKey = new NSString("WebActionNavigationTypeKey");
        static readonly NSString originalUrlKey = new NSString("WebActionOriginalURLKey");

        readonly List<(NSUrlRequest request, string html)> history = new List<(NSUrlRequest, string)>();
        int current = -1;

        public WebView()
        {
            MainFrame = new WebFrame(this);
            AddSubview(MainFrame.FrameView);
        }

        public WebFrame MainFrame { get; }

        /// <summary>
        /// No frame has keyboard focus in the stand-in.
        /// </summary>
        public WebFrame SelectedFrame => null;

        public DomDocument MainFrameDocument => MainFrame.DomDocument;

        public string MainFrameTitle => MainFrame.DomDocument?.Title ?? "";

        public string MainFrameUrl => MainFrame.DataSource?.Request?.Url?.AbsoluteString;

        public WebScriptObject WindowScriptObject => MainFrame.WindowObject;

        public bool IsLoading => MainFrame.steps != null;

        /// <summary>
        /// Each view gets its own preferences in this stub, starting at zero, false and null,
        /// whereas a WebKit view uses the shared standard preferences with WebKit's defaults unless
        /// it is given others.
        /// </summary>
        public WebPreferences Preferences { get; set; } = new WebPreferences();

        public virtual bool Editable { get; set; }

        public virtual bool MaintainsInactiveSelection => false;

        public bool ContinuousSpellCheckingEnabled { get; set; }

        public NSUndoManager UndoManager { get; } = new NSUndoManager();

        public DomRange SelectedDomRange { get; private set; }

        public WebPolicyDelegate PolicyDelegate { get; set; }
        public WebUIDelegate UIDelegate { get; set; }
        public NSObject EditingDelegate { get; set; }
        /// <summary>
        /// The download and resource load delegates are kept but never sent to in this stub,
        /// whereas WebKit hands them download and resource loading callbacks; the resource events
        /// here come only from the On… members.
        /// </summary>
        public NSObject DownloadDelegate { get; set; }
        public NSObject ResourceLoadDelegate { get; set; }

        public WebResourceIdentifierRequest OnIdentifierForInitialRequest { get; set; }
        public WebResourceOnRequestSend OnSendRequest { get; set; }
        public event EventHandler<WebResourceReceivedResponseEventArgs> OnReceivedResponse;
        public event EventHandler<WebResourceReceivedContentLengthEventArgs> OnReceivedContentLength;
        public event EventHandler<WebResourceErrorEventArgs> OnFailedLoading;
        public event EventHandler<WebResourceCompletedEventArgs> OnFinishedLoading;

        public event EventHandler<WebFrameEventArgs> StartedProvisionalLoad;
        public event EventHandler<WebFrameEventArgs> CommitedLoad;
        public event EventHandler<WebFrameEventArgs> FinishedLoad;
        public event EventHandler<WebFrameErrorEventArgs> FailedLoadWithError;
        /// <summary>
        /// This event is never raised in this stub, where no frame closes, whereas WebKit raises it
        /// when a frame is about to close.
        /// </summary>
        public event EventHandler<WebFrameEventArgs> WillCloseFrame;
        public event EventHandler<WebFrameJavaScriptContextEventArgs> DidCreateJavaScriptContext;
        public event EventHandler<WebFrameTitleEventArgs> ReceivedTitle;

        public bool CanGoBack() => current > 0;

        public bool CanGoForward() => current < history.Count - 1;

        public bool GoBack() => Go(current - 1);

        public bool GoForward() => Go(current + 1);

        bool Go(int index)
        {
            if (index < 0 || index >= history.Count)
                return false;
            Load(MainFrame, history[index].request, history[index].html, WebNavigationType.BackForward, index);
            return true;
        }

        public void Reload(NSObject sender)
        {
            if (current >= 0)
                Load(MainFrame, history[current].request, history[current].html, WebNavigationType.Reload, current);
        }

        public void ReloadFromOrigin(NSObject sender) => Reload(sender);

        public string StringByEvaluatingJavaScriptFromString(string script) => null;

        [Export("setSelectedDOMRange:affinity:")]
        public void SetSelectedDomRange(DomRange range, NSSelectionAffinity selectionAffinity) => SelectedDomRange = range;

        /// <summary>
        /// Selects the next match in the main frame's text after (or before) the selection.
        /// </summary>
        public bool Search(string forString, bool forward, bool caseSensitive, bool wrap)
        {
            var element = MainFrame.DomDocument?.DocumentElement;
            if (element == null || string.IsNullOrEmpty(forString))
                return false;
            var text = element.InnerText;
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var hits = new List<int>();
            for (var i = text.IndexOf(forString, comparison); i >= 0; i = text.IndexOf(forString, i + 1, comparison))
                hits.Add(i);
            if (hits.Count == 0)
                return false;
            var at = SelectedDomRange?.StartContainer == element ? SelectedDomRange.StartOffset : forward ? -1 : text.Length;
            var next = forward ? hits.Where(h => h > at).DefaultIfEmpty(wrap ? hits[0] : -1).First()
                : hits.Where(h => h < at).DefaultIfEmpty(wrap ? hits[hits.Count - 1] : -1).Last();
            if (next < 0)
                return false;
            SelectedDomRange = new DomRange(element, next, forString.Length);
            return true;
        }

        /// <summary>
        /// No spelling checker is installed.
        /// </summary>
        public void CheckSpelling(NSObject sender)
        {
        }

        public void Cut(NSObject sender) => Command("cut:");
        public void Copy(NSObject sender) => Command("copy:");
        public void Paste(NSObject sender) => Command("paste:");
        public void Delete(NSObject sender) => Command("delete:");

        /// <summary>
        /// An editing command goes first to the editing delegate; with no editing engine, a command
        /// the delegate leaves changes nothing.
        /// </summary>
        void Command(string name)
        {
            var selector = new Selector("webView:doCommandBySelector:");
            if (EditingDelegate?.RespondsToSelector(selector) == true)
                Runtime.Send(EditingDelegate, selector.Name, this, new Selector(name));
        }

        /// <summary>
        /// Ends the load in progress of the one frame there is; with nothing loading it does nothing.
        /// </summary>
        [Export("stopLoading:")]
        void StopLoadingFrames(NSObject sender) => Cancel(MainFrame);

        /// <summary>
        /// Loads into the frame; entry is the history item gone to, or -1 for a new one after the current.
        /// </summary>
        internal void Load(WebFrame frame, NSUrlRequest request, string html, WebNavigationType type, int entry)
        {
            Cancel(frame);
            var ds = frame.loadingSource = new WebDataSource(frame, request as NSMutableUrlRequest ?? (NSMutableUrlRequest)request.MutableCopy());
            var steps = frame.steps = new Queue<Func<bool>>();
            steps.Enqueue(() => {
                var info = new NSDictionary(navigationTypeKey, new NSNumber((long)type), originalUrlKey, request.Url);
                var listener = new WebPolicyDecisionListener(() => Next(frame, steps), () => {
                    if (frame.steps == steps)
                        frame.steps = null;
                });
                if (PolicyDelegate?.RespondsToSelector(new Selector(DecideNavigationSelector)) == true)
                    PolicyDelegate.DecidePolicyForNavigation(this, info, ds.Request, frame, listener);
                else
                    WebPolicyDelegate.DecideUse(listener);
                return false;
            });
            steps.Enqueue(() => {
                StartedProvisionalLoad?.Invoke(this, new WebFrameEventArgs(frame));
                return true;
            });
            steps.Enqueue(() => {
                frame.identifier = OnIdentifierForInitialRequest?.Invoke(this, ds.Request, ds) ?? new NSObject();
                var sent = OnSendRequest == null ? ds.Request : OnSendRequest(this, frame.identifier, ds.Request, null, ds);
                if (sent == null)
                {
                    Cancel(frame);
                    return false;
                }
                ds.Request = sent as NSMutableUrlRequest ?? (NSMutableUrlRequest)sent.MutableCopy();
                return true;
            });
            steps.Enqueue(() => {
                var length = Encoding.UTF8.GetByteCount(html);
                OnReceivedResponse?.Invoke(this, new WebResourceReceivedResponseEventArgs(frame.identifier, new NSUrlResponse(ds.Request.Url, "text/html", length, "utf-8"), ds));
                OnReceivedContentLength?.Invoke(this, new WebResourceReceivedContentLengthEventArgs(frame.identifier, length, ds));
                return true;
            });
            steps.Enqueue(() => {
                frame.committed = true;
                frame.DataSource = ds;
                frame.DomDocument = new DomDocument(frame, html);
                frame.WindowObject = new WebScriptObject();
                frame.FrameView.NewDocument();
                if (entry < 0)
                {
                    history.RemoveRange(current + 1, history.Count - current - 1);
                    history.Add((ds.Request, html));
                }
                current = entry < 0 ? history.Count - 1 : entry;
                CommitedLoad?.Invoke(this, new WebFrameEventArgs(frame));
                return true;
            });
            steps.Enqueue(() => {
                DidCreateJavaScriptContext?.Invoke(this, new WebFrameJavaScriptContextEventArgs(frame));
                return true;
            });
            steps.Enqueue(() => {
                if (frame.DomDocument.Title != null)
                    ReceivedTitle?.Invoke(this, new WebFrameTitleEventArgs(frame.DomDocument.Title));
                return true;
            });
            steps.Enqueue(() => {
                var identifier = frame.identifier;
                frame.identifier = null;
                OnFinishedLoading?.Invoke(this, new WebResourceCompletedEventArgs(identifier, ds));
                return true;
            });
            steps.Enqueue(() => {
                frame.steps = null;
                frame.committed = false;
                ds.IsLoading = false;
                FinishedLoad?.Invoke(this, new WebFrameEventArgs(frame));
                return false;
            });
            Next(frame, steps);
        }

        void Next(WebFrame frame, Queue<Func<bool>> steps)
        {
            BeginInvokeOnMainThread(() => {
                if (frame.steps == steps && steps.Count > 0 && steps.Dequeue()())
                    Next(frame, steps);
            });
        }

        /// <summary>
        /// Ends the frame's load in progress: its resource fails, and the frame too when it committed.
        /// </summary>
        void Cancel(WebFrame frame)
        {
            if (frame.steps == null)
                return;
            var ds = frame.loadingSource;
            var identifier = frame.identifier;
            var committed = frame.committed;
            frame.steps = null;
            frame.identifier = null;
            frame.committed = false;
            ds.IsLoading = false;
            var error = new NSError(new NSString("NSURLErrorDomain"), -999, null);
            BeginInvokeOnMainThread(() => {
                if (identifier != null)
                    OnFailedLoading?.Invoke(this, new WebResourceErrorEventArgs(identifier, error, ds));
                // A load cancelled before it committed raises no frame event in this stub, whereas
                // WebKit reports it through its provisional load failure callback, which has no
                // event here.
                if (committed)
                    FailedLoadWithError?.Invoke(this, new WebFrameErrorEventArgs(error, frame));
            });
        }
    }
}
