/*
 * Wraps a WebKit WebFrame for a CefBrowser, keeping one wrapper per native frame handle in the
 * browser's frames dictionary. Editing commands forward to the frame's WebView. Source and text
 * reads reach their visitor asynchronously, either after the frame finishes loading or through a
 * queued main-thread call. A JS context is created on demand or whenever WebKit clears the window
 * object. Creating it installs a stub object on window and notifies the render process handler,
 * which is also told when the context is released. Two wrappers are equal when they wrap the same
 * WebFrame.
 */
using System;
using Foundation;
using WebKit;
using AppKit;

namespace Xilium.CefGlue
{
    public sealed class CefFrame : IDisposable
    {
        internal CefBrowser browser;
        internal WebFrame frame;

        /// <summary>
        /// Set by CreateV8Context and cleared by ReleaseContext; while it is non-null, the render
        /// handler has been told about its creation.
        /// </summary>
        internal CefV8Context v8Context;
        internal CefV8Value v8Global;
        internal string jsStubName;
        /// <summary>
        /// Placed on the window object under jsStubName; while it is null, function-handler
        /// registration calls are skipped.
        /// </summary>
        internal JSStub jsStub;
        /// <summary>
        /// Guards Paste against being entered again while an earlier paste is still running.
        /// </summary>
        private bool pasting = false;
        /// <summary>
        /// Holds the last URL passed to LoadUrl or LoadString; Url falls back to it while the data
        /// source has no request URL.
        /// </summary>
        internal string initialUrl;

        public static CefFrame FromNative(WebFrame webFrame, CefBrowser browser)
        {
            // The native handle is the cache key, the same value that Identifier reports.
            var frameHandle = webFrame.Handle.ToInt64();
            CefFrame frame;
            // Returns the cached wrapper, so repeated calls for one WebFrame yield the same
            // CefFrame; new entries are added only here.
            if (!browser.frames.TryGetValue(frameHandle, out frame))
            {
                frame = new CefFrame(browser, webFrame);
                browser.frames[frameHandle] = frame;
            }
            return frame;
        }

        public static CefFrame FromNativeOrNull(WebFrame frame, CefBrowser browser)
        {
            return (frame == null) ? null : FromNative(frame, browser);
        }

        private CefFrame(CefBrowser browser, WebFrame frame)
        {
            this.browser = browser;
            this.frame = frame;
        }

        public bool IsValid { get { return true; } }
        public void Undo() { frame.WebView.UndoManager?.Undo(); }
        public void Redo() { frame.WebView.UndoManager?.Redo(); }
        public void Cut() {
            frame.WebView.Cut(frame);
        }
        public void Copy() { frame.WebView.Copy(frame); }
        public void Paste()
        {
            // A nested call that arrives while a paste is running beeps instead of recursing;
            // finally clears the flag even if Paste throws.
            if (!pasting)
            {
                pasting = true;
                try
                {
                    frame.WebView.Paste(frame);
                }
                finally
                {
                    pasting = false;
                }
            }
            else 
                AppKit.AppKitFramework.NSBeep();
        }
        
        public void Delete() { frame.WebView.Delete(frame); }

        public void SelectAll()
        {
            // Nothing happens when the frame has no document or no range can be created.
            var document = frame?.DomDocument;
            if (document != null)
            {
                var range = document.CreateRange();
                if (range != null)
                {
                    // Selecting the document's node contents covers the whole page, and the range
                    // is then applied as the WebView selection.
                    range.SelectNodeContents(document);
                    frame.WebView?.SetSelectedDomRange(range, NSSelectionAffinity.Downstream);
                }
            }
        }

        public void ViewSource() { }

        public void GetSource(CefStringVisitor visitor)
        {
            // Exceptions are logged and swallowed, so the visitor is not called when reading
            // fails, for example when DocumentElement is not an HTML element.
            Action setter = () =>
            {
                try
                {
                    visitor.SetValue(((DomHtmlElement)frame.DomDocument.DocumentElement).OuterHTML);
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed getting OuterHTML: " + ex);
                }
            };
            // The visitor is always called later. While the browser is loading, it is called once
            // after this frame finishes loading; otherwise the call is queued on the main thread.
            if (browser.IsLoading)
                RunOnFinishedLoad(setter);
            else
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => { setter(); });
        }
        public void GetText(CefStringVisitor visitor)
        {
            Action setter = () =>
            {
                try
                {
                    visitor.SetValue(frame.DomDocument.DocumentElement.InnerText);
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed getting InnerText: " + ex);
                };
            };
            // Uses the same scheduling as GetSource: after this frame's load while the browser is
            // loading, otherwise a queued main-thread call.
            if (browser.IsLoading)
                RunOnFinishedLoad(setter);
            else
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => { setter(); });
        }

        /// <summary>
        /// FinishedLoad fires for every frame, so only this frame's event runs the setter, and
        /// the handler is removed then.
        /// </summary>
        void RunOnFinishedLoad(Action setter)
        {
            // The handler is declared as null first so that the lambda can refer to itself when it
            // unsubscribes.
            EventHandler<WebFrameEventArgs> handler = null;
            handler = (sender, e) =>
            {
                // Loads of other frames leave the handler attached; if this frame never finishes
                // loading, the setter never runs.
                if (e.ForFrame == frame)
                {
                    // The handler is removed before the setter runs, so the setter runs once even
                    // if it starts another load.
                    browser.webView.FinishedLoad -= handler;
                    setter();
                }
            };
            browser.webView.FinishedLoad += handler;
        }

        public void LoadRequest(CefRequest request)
        {
            frame.LoadRequest(request.request);
        }

        public void LoadUrl(string url)
        {
            CefUtility.WriteLine(String.Format("CefFrame.LoadUrl({0})", url));
            // Recorded before loading starts, so Url reports it until the data source has a
            // request.
            initialUrl = url;
            // "about:blank" is loaded as the configured BlankUrl, which the Url getter maps back
            // to "about:blank".
            var nsUrl = new NSUrl(url == "about:blank" ? CefRuntime.settings.BlankUrl : url);
            if (nsUrl == null) return;
            var req = new NSUrlRequest(nsUrl);
            frame.LoadRequest(req);
        }

        public void LoadString(string content, string url)
        {
            CefUtility.WriteLine(String.Format("CefFrame.LoadString({0},{1})", CefUtility.LeftCondensed(content, 255), url));
            initialUrl = url;
            // A null url loads the HTML with no base URL.
            var nsUrl = url == null ? null : new NSUrl(url);
            frame.LoadHtmlString(content, nsUrl);
        }

        public void ExecuteJavaScript(string code, string url, int line)
        {
            CefUtility.WriteLine("CefFrame.ExecuteJavaScript: " + CefUtility.LeftCondensed(code, 255));
            // Evaluation is queued on the main thread; the result is only logged and never
            // returned, and any exception is logged.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => { try {
                    if (frame.WindowObject != null)
                    {
                        var result = frame.WindowObject.EvaluateWebScript(code);
                        CefUtility.WriteLineIf(result != null, " Result: " + CefUtility.LeftCondensed(result?.ToString(), 255));
                    }
                    else
                        CefUtility.WriteLine(" WARN: frame.WindowObject is NULL!");
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed async call: " + ex);
                }
            });
        }

        /// <summary>
        /// A frame with no WebView counts as main when it has no parent frame.
        /// </summary>
        public bool IsMain => frame.WebView == null ? frame.ParentFrame == null : frame.WebView.MainFrame == frame;

        /// <summary>
        /// Without a WebView, focus falls back to IsMain.
        /// </summary>
        public bool IsFocused => frame.WebView == null ? IsMain : frame.WebView.SelectedFrame == frame;

        public string Name => frame.Name;

        public long Identifier => frame.Handle.ToInt64();

        public CefFrame Parent => CefFrame.FromNativeOrNull(frame.ParentFrame, browser);

        internal NSMutableUrlRequest Request => frame?.DataSource?.Request;

        public string Url
        {
            get
            {
                // The fallback order is the data source request URL, then initialUrl, then
                // "about:blank" for an empty value or the configured BlankUrl.
                var url = Request?.Url?.AbsoluteString;
                if (string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(initialUrl))
                    url = initialUrl;
                if (url == CefRuntime.settings.BlankUrl || string.IsNullOrEmpty(url))
                    url = "about:blank";

                return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsoluteUri : url;
            }
        }
        public CefBrowser Browser { get { return browser; } }

        public CefV8Context V8Context
        {
            get
            {
                // Created on first access from the frame's current window object.
                if (v8Context == null)
                    CreateV8Context(frame.WindowObject);
                return v8Context;
            }
        }

        internal CefV8Value GlobalValue
        {
            get
            {
                // Created once, and only when a window object exists; until then it returns null.
                if ((v8Global == null) && (frame.WindowObject != null))
                {
                    v8Global = CefV8Value.Create(this);
                }
                return v8Global;
            }
        }

        public void VisitDom(CefDomVisitor visitor)
        {
        }

        internal void Cleanup()
        {
            ReleaseContext();
        }

        #region JS

        internal void CreateV8Context(WebScriptObject windowObject)
        {
            // This does nothing while a context already exists, so the handler is notified once
            // per context.
            if (v8Context == null)
            {
                v8Context = new CefV8Context(this);

                // js listening object
                jsStubName = "__cefFrameStub";
                jsStub = new JSStub(this, jsStubName);
                // The stub is on window before onContextCreated runs, and Initialize runs only
                // after the handler has been notified.
                windowObject.SetValueForKey(jsStub, new NSString(jsStubName));

                var renderProcessHandler = browser.GetRenderProcessHandler();
                if (renderProcessHandler != null)
                    renderProcessHandler.onContextCreated(browser, this, v8Context);

                jsStub.Initialize(windowObject);
            }
        }

        internal void ReleaseContext()
        {
            if (v8Context != null)
            {
                var renderProcessHandler = browser.GetRenderProcessHandler();
                if (renderProcessHandler != null)
                    renderProcessHandler.onContextReleased(browser, this, v8Context);
                // The field is cleared after notification so that the handler still receives the
                // context being released.
                v8Context = null;
            }
        }

        internal void WebViewStartedProvisionalLoad(object sender, WebFrameEventArgs e)
        {
        }

        internal void WebViewClearedWindowObject(object sender, WebFrameScriptFrameEventArgs e)
        {
            // When WebKit clears the window object, the handler sees the old context released
            // before the new one is created.
            ReleaseContext();
            CreateV8Context(e.WindowObject);
        }

        internal void RegisterFunctionHandler(CefV8Value value) { jsStub?.AddWrapper(value); }

        internal void UnregisterFunctionHandler(CefV8Value value) { jsStub?.RemoveWrapper(value); }
        #endregion

        public override bool Equals(object obj)
        {
            // Equality delegates to WebFrame.Equals; a non-CefFrame argument passes null to it.
            return frame.Equals((obj as CefFrame)?.frame);
        }

        public override int GetHashCode()
        {
            // Uses the wrapped WebFrame's hash, which stays consistent with Equals.
            return frame.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("CefFrame: Identifier={0}, Name={1}, IsMain={2}, Url={3}, IsValid={4}",
                Identifier, Name, IsMain, Url, IsValid);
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
    }
}
