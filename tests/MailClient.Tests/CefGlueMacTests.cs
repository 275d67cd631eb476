/*
 * Tests that drive CefGlue.Mac from a Windows Forms UI thread. Every test except the cookie test
 * first calls Create, which installs a WindowsFormsSynchronizationContext, clears the process's
 * CefApp through reflection, constructs a TestApp and pumps messages until the first load has
 * logged its end. The nested handlers have no reference to the test instance, so they append to
 * the static log and to static fields of Rph and Loads, and assertions compare those ordered
 * entries. xUnit builds a new instance for each test, so the constructor resets the shared statics
 * and Dispose restores what the fields captured at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;
using Xilium.CefGlue;
using Xunit;

namespace MailClient.Tests
{
    /// <summary>
    /// CefGlue.Mac as a library caller uses it, on a Windows Forms UI thread; where macOS would call into it
    /// (policy, UI and editing delegates, URL loading, drags) the test calls that entry.
    /// </summary>
    public class CefGlueMacTests : IDisposable
    {
        /// <summary>
        /// Reflection handle on CefApp's non-public static Instance property. Create sets it to
        /// null just before constructing a TestApp, and Dispose writes back the app captured in
        /// previousApp.
        /// </summary>
        static readonly PropertyInfo appInstance = typeof(CefApp).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Static so that every nested handler can append to it. It is shared by all tests in the
        /// class, which xUnit runs one at a time, so the constructor clears it before each test.
        /// </summary>
        static readonly List<string> log = new List<string>();
        /// <summary>
        /// Field initializers run when xUnit constructs the instance, before the test body changes
        /// anything, so these hold the values Dispose puts back.
        /// </summary>
        readonly CefApp previousApp = CefApp.Instance;
        /// <summary>
        /// Tests call CefRuntime.Initialize with new settings (a blank URL, verbose logging), so
        /// the runtime's settings are captured here for Dispose to restore.
        /// </summary>
        readonly CefSettings previousSettings = CefRuntime.settings;
        readonly SynchronizationContext previousContext = SynchronizationContext.Current;
        readonly bool previousConsole = CefUtility.ShouldWriteToConsole, previousLogFile = CefUtility.ShouldWriteToLogFile;
        /// <summary>
        /// One client per test. Its Life keeps the created browser and its Request keeps the flags
        /// the tests set, so both outlive any single handler call.
        /// </summary>
        readonly Client client = new Client();

        public CefGlueMacTests()
        {
            // Every entry a test compares must come from that test. A leftover "end ..." entry
            // would make Create's Pump return early.
            log.Clear();
            // Rph's fields are static, so a Cancel or Function left by an earlier test would
            // otherwise cancel navigations or add the notify global in this one.
            Rph.Cancel = false;
            Rph.Function = null;
            Rph.Created = Rph.Released = null;
            Rph.Received = null;
        }

        public void Dispose()
        {
            // Puts back the app that was current before Create replaced it, so later tests and
            // other classes see the earlier instance.
            appInstance.SetValue(null, previousApp);
            CefRuntime.settings = previousSettings;
            CefUtility.ShouldWriteToConsole = previousConsole;
            CefUtility.ShouldWriteToLogFile = previousLogFile;
            // Create installs a Windows Forms context on this thread, so the one captured at
            // construction is restored here.
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>
        /// Makes the test's app the process's one and this thread the UI thread, then creates a
        /// browser and runs its first load.
        /// </summary>
        CefBrowser Create(string url = "http://example.com/a")
        {
            // Work that is posted to this context runs through the thread's message loop, and Pump
            // drives that loop with Application.DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Clears the process's app before the next line constructs a TestApp, so that a new
            // app is in place for this test's browser.
            appInstance.SetValue(null, null);
            new TestApp();
            CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings(), url);
            // Loads.OnLoadEnd logs "end " plus the frame URL, so this waits until the first load
            // has finished.
            Pump(() => log.Contains("end " + url));
            // Life.OnAfterCreated stored the browser while the loop was pumped above.
            return client.Life.Browser;
        }

        /// <summary>
        /// Polls every 5 ms for up to 10 seconds, running Application.DoEvents between checks. done
        /// is evaluated again in the assertion, so a timeout fails the test, while a condition that
        /// turns true right at the deadline still passes.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(5))
                Application.DoEvents();
            Assert.True(done());
        }

        /// <summary>
        /// Waits for the load by polling the browser's IsLoading flag, not the log, so no load
        /// handler entry is needed.
        /// </summary>
        static void Load(CefFrame frame, string url)
        {
            frame.LoadUrl(url);
            Pump(() => !frame.Browser.IsLoading);
        }

        [Fact]
        public void BrowserIsCreatedAndLoadsUrlsStringsAndTheBlankUrl()
        {
            var browser = Create();
            // This is the expected order of one load: life span, renderer navigation, request
            // browse, load start, script context creation and load end.
            Assert.Equal(new[] { "created", "navigate http://example.com/a", "browse http://example.com/a", "start http://example.com/a", "context", "end http://example.com/a" }, log);
            var frame = browser.GetMainFrame();
            Assert.Equal("http://example.com/a", frame.Url);

            frame.LoadString("<html><body>Hi</body></html>", "http://example.com/b");
            Pump(() => log.Contains("end http://example.com/b"));

            // Re-initializing with a BlankUrl makes the next two lines check how about:blank is
            // handled. The web view loads the configured file, while the frame still reports
            // about:blank.
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings { BlankUrl = "file:///tmp/blank.html" }, null, IntPtr.Zero);
            Load(frame, "about:blank");
            Assert.Equal("file:///tmp/blank.html", browser.GetHost().GetWebView().MainFrameUrl);
            Assert.Equal("about:blank", frame.Url);
            Assert.Contains("end about:blank", log);
        }

        [Fact]
        public void NavigatesInHistoryAndAsksThePolicyOfLinksAndPopups()
        {
            var browser = Create();
            var frame = browser.GetMainFrame();
            // A second load gives the history an entry to go back to, so CanGoBack turns true.
            Load(frame, "http://example.com/b");
            Assert.True(browser.CanGoBack);
            browser.GoBack();
            Pump(() => !browser.IsLoading);
            Assert.Equal("http://example.com/a", frame.Url);
            Assert.True(browser.CanGoForward);
            browser.GoForward();
            Pump(() => !browser.IsLoading);
            Assert.Equal("http://example.com/b", frame.Url);
            // The log is cleared so that the reload's end entry is the only one present. The later
            // StopLoad must leave that entry last.
            log.Clear();
            browser.Reload();
            Pump(() => log.Contains("end http://example.com/b"));
            browser.StopLoad();
            Application.DoEvents();
            Assert.Equal("end http://example.com/b", log.Last());

            // Stopped before it ends, a load does not finish; once committed, its resource and the frame fail.
            frame.LoadUrl("http://example.com/c");
            // Stopping straight after LoadUrl leaves no trace of c. The expected entries below
            // begin with d's navigate.
            browser.StopLoad();
            // Loads.OnLoadStart stops the browser once the frame URL equals StopAt, which happens
            // after the load has started. The expectation shows the failed resource, the error
            // entry and still an end for d.
            Loads.StopAt = "http://example.com/d";
            frame.LoadUrl("http://example.com/d");
            Pump(() => log.Contains("error HTTP code: -999"));
            // StopAt is static and the constructor does not reset it, so it is cleared here before
            // e must load in full.
            Loads.StopAt = null;
            Load(frame, "http://example.com/e");
            Assert.Equal(new[] { "navigate http://example.com/d", "browse http://example.com/d", "start http://example.com/d", "failed http://example.com/d",
                "error HTTP code: -999", "end http://example.com/d", "navigate http://example.com/e", "browse http://example.com/e", "start http://example.com/e",
                "context", "end http://example.com/e" }, log.Skip(log.IndexOf("end http://example.com/b") + 1));

            var view = browser.GetHost().GetWebView();
            // Builds the action information dictionary that a clicked link carries, with the given
            // modifier flags. It then calls the policy delegate directly, and the Listener records
            // which of use or ignore was sent.
            string Decide(NSEventModifierMask flags)
            {
                var listener = new Listener();
                var info = new NSDictionary(new NSString("WebActionNavigationTypeKey"), new NSNumber((long)WebNavigationType.LinkClicked),
                    new NSString("WebActionModifierFlagsKey"), new NSNumber((long)flags), new NSString("WebActionOriginalURLKey"), new NSUrl("http://example.com/link"));
                view.PolicyDelegate.DecidePolicyForNavigation(view, info, new NSUrlRequest(new NSUrl("http://example.com/link")), view.MainFrame, listener);
                return listener.Decision;
            }
            view.Editable = true;
            log.Clear();
            // With the view editable and no modifier held, the link is ignored before either
            // handler is asked, so the log stays empty.
            Assert.Equal("ignore", Decide(0));
            Assert.Empty(log);
            // With Shift held, the same click is used. The renderer's OnBeforeNavigation and the
            // request handler's OnBeforeBrowse are both asked, and the request handler is told it
            // is not a redirect.
            Assert.Equal("use", Decide(NSEventModifierMask.ShiftKeyMask));
            Assert.Equal(new[] { "navigate http://example.com/link", "browse http://example.com/link" }, log);
            Assert.False(client.Request.Redirect);
            view.Editable = false;
            client.Request.Cancel = true;
            // The view is no longer editable, so the decision now rests on the handlers.
            // OnBeforeBrowse returning true ignores the link.
            Assert.Equal("ignore", Decide(0));
            Rph.Cancel = true;
            log.Clear();
            Assert.Equal("ignore", Decide(0));
            // When OnBeforeNavigation cancels, only the navigate entry appears, so the request
            // handler is not asked.
            Assert.Equal(new[] { "navigate http://example.com/link" }, log);

            var popup = new Listener();
            client.Life.CancelPopup = true;
            // Life.OnBeforePopup returns CancelPopup, so true ignores the new window. The log
            // shows the target URL and the frame name "win".
            view.PolicyDelegate.DecidePolicyForNewWindow(view, new NSDictionary(), new NSUrlRequest(new NSUrl("http://example.com/popup")), "win", popup);
            Assert.Equal("ignore", popup.Decision);
            Assert.Equal("popup http://example.com/popup win", log.Last());
        }

        [Fact]
        public void FramesAreFoundByIdAndName()
        {
            var browser = Create();
            var main = browser.GetMainFrame();
            Assert.True(main.IsMain);
            Assert.Null(main.Parent);
            Assert.Same(browser, main.Browser);
            Assert.Same(main, browser.GetFocusedFrame());
            Assert.Same(main, browser.GetFrame(main.Identifier));
            // Only the main frame exists, so any other identifier finds nothing, and the counts
            // and lists below have one entry each.
            Assert.Null(browser.GetFrame(main.Identifier + 1));
            Assert.Same(main, browser.GetFrame(main.Name));
            Assert.Equal(1, browser.FrameCount);
            Assert.Equal(new[] { main.Identifier }, browser.GetFrameIdentifiers());
            Assert.Equal(new[] { main.Name }, browser.GetFrameNames());
        }

        [Fact]
        public void ScriptsAreTracedAndContextsCarryValuesAndFunctions()
        {
            // With a handler set, Rph.OnContextCreated adds a global "notify" function to each
            // context it is given.
            Rph.Function = new Function();
            var browser = Create();
            var frame = browser.GetMainFrame();
            var context = Rph.Created;
            Assert.Same(frame, context.GetFrame());
            Assert.Same(context, frame.V8Context);

            var output = new StringWriter();
            var console = Console.Out;
            // ExecuteJavaScript traces to the console when logging is verbose, so Console.Out is
            // swapped to capture that line and is restored in finally.
            Console.SetOut(output);
            try
            {
                CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings { LogSeverity = CefLogSeverity.Verbose }, null, IntPtr.Zero);
                frame.ExecuteJavaScript("document.title = 'x';", "", 0);
                // Lets the posted script call run. The output must not contain the "Failed async
                // call" text.
                Application.DoEvents();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("CefFrame.ExecuteJavaScript: document.title = 'x';", output.ToString());
            Assert.DoesNotContain("Failed async call", output.ToString());

            var window = browser.GetHost().GetWebView().MainFrame.WindowObject;
            // Values set on the web view's window object are read back below as globals of the V8
            // context. SetValue on a global writes through to the window object.
            window.SetValueForKey(NSNumber.FromInt32(42), new NSString("answer"));
            window.SetValueForKey(NSNumber.FromBoolean(true), new NSString("flag"));
            var global = context.GetGlobal();
            Assert.Equal(42, global.GetValue("answer").GetIntValue());
            Assert.True(global.GetValue("flag").IsBool);
            Assert.True(global.SetValue("copy", global.GetValue("answer"), CefV8PropertyAttribute.None));
            Assert.Equal(42, ((NSNumber)window.ValueForKey(new NSString("copy"))).Int32Value);

            // These objects mimic a script arguments object: length 1, and index "0" holds an
            // element whose id is "p1".
            var element = new WebScriptObject();
            element.SetValueForKey(new NSString("p1"), new NSString("id"));
            var arguments = new WebScriptObject();
            arguments.SetValueForKey(new NSNumber(1), new NSString("length"));
            arguments.SetValueForKey(element, new NSString("0"));
            var stub = (JSStub)window.ValueForKey(new NSString("__cefFrameStub"));
            // Invoking "notify" through the window's __cefFrameStub reaches Function.Execute,
            // which returns the first argument's id. A name with no global function gives null.
            Assert.Equal("p1", stub.Invoke(new NSString("notify"), arguments).ToString());
            Assert.Null(stub.Invoke(new NSString("unknown"), arguments));

            // A reload releases the old context through OnContextReleased and creates a new one.
            browser.Reload();
            Pump(() => !browser.IsLoading);
            Assert.Same(context, Rph.Released);
            Assert.NotSame(context, Rph.Created);
        }

        [Fact]
        public void ProcessMessagesTravelAsCopies()
        {
            var browser = Create();
            log.Clear();
            var message = CefProcessMessage.Create("ping");
            message.Arguments.SetString(0, "a");
            message.Arguments.SetInt(1, 2);
            Assert.True(browser.SendProcessMessage(CefProcessId.Renderer, message));
            // This change is made after sending, and Rph still reads "a" below, so the message is
            // delivered as a copy.
            message.Arguments.SetString(0, "changed");
            Pump(() => client.Received != null);

            Assert.NotSame(message, Rph.Received);
            Assert.Equal("ping", Rph.Received.Name);
            Assert.Equal("a", Rph.Received.Arguments.GetString(0));
            Assert.Equal(2, Rph.Received.Arguments.GetInt(1));
            Assert.Equal("pong", client.Received.Name);
            Assert.Equal(new[] { "ping Browser", "pong Renderer" }, log);
            // Rph sets "left" to 9 after sending its reply, yet the reply reads 1.5, so the reply
            // is copied as well. "top" was stored as the int 2 and reads back as the double 2.0.
            Assert.Equal(1.5, client.Received.Arguments.GetList(0).GetDictionary(0).GetDouble("left"));
            Assert.Equal(2.0, client.Received.Arguments.GetList(0).GetDictionary(0).GetDouble("top"));
        }

        [Fact]
        public void EditingCommandsReachTheViewAndTheHostWindow()
        {
            var browser = Create();
            var frame = browser.GetMainFrame();
            frame.LoadString("<html><body>Hello world</body></html>", "http://example.com/b");
            Pump(() => !browser.IsLoading);
            var view = browser.GetHost().GetWebView();
            // using disposes the host control at the end of the test. Frame lets its WndProc call
            // Paste again.
            using var host = new Host { Frame = frame };
            // The web view becomes a subview of the host's native view, so editing commands can
            // reach the host window's WndProc.
            Runtime.GetNSObject<NSView>(host.Handle).AddSubview(view);

            frame.Undo();
            frame.Redo();
            frame.Cut();
            frame.Copy();
            frame.Paste();
            frame.Delete();
            // Only cut, copy and paste reach the host, as 768, 769 and 770 (WM.CUT, COPY and PASTE
            // in hex). The host's WndProc pastes again on 770, yet only one paste message is
            // recorded, so that nested Paste sends none.
            Assert.Equal(new[] { "768 0", "769 0", "770 0" }, host.Messages);
            frame.SelectAll();
            Assert.Equal("Hello world", view.SelectedDomRange.Text);

            host.Messages.Clear();
            var editing = (CefWebViewEditingDelegate)view.EditingDelegate;
            // Backtab and cancel are handled, and each is sent to the host as KEYDOWN (256) then
            // KEYUP (257), with TAB (9) and ESCAPE (27) as wParam.
            Assert.True(editing.DoCommandBySelector(view, new Selector("insertBacktab:")));
            Assert.True(editing.DoCommandBySelector(view, new Selector("cancelOperation:")));
            Assert.Equal(new[] { "256 9", "257 9", "256 27", "257 27" }, host.Messages);
            // A plain tab is left to the view, and so are the move commands once the view is
            // editable. Move commands are handled while it is not.
            Assert.False(editing.DoCommandBySelector(view, new Selector("insertTab:")));
            Assert.True(editing.DoCommandBySelector(view, new Selector("moveDown:")));
            Assert.True(editing.DoCommandBySelector(view, new Selector("moveLeft:")));
            view.Editable = true;
            Assert.False(editing.DoCommandBySelector(view, new Selector("moveUp:")));
            Assert.False(editing.DoCommandBySelector(view, new Selector("moveRight:")));
        }

        [Fact]
        public void SourceAndTextReachTheVisitorAfterTheLoad()
        {
            var browser = Create();
            var frame = browser.GetMainFrame();
            var visitor = new Visitor();
            frame.LoadString("<html><head><title>T</title></head><body><p>Hi &amp; bye</p></body></html>", "http://example.com/b");
            // LoadString has not finished when it returns, so both requests below are made during
            // the load.
            Assert.True(browser.IsLoading);
            frame.GetText(visitor);
            frame.GetSource(visitor);
            // Neither visitor call runs until the load has ended.
            Assert.Empty(visitor.Values);
            Pump(() => visitor.Values.Count == 2);
            // The text drops the head, so the title T is absent, and "&amp;" is decoded. The
            // source is the raw string as it was loaded.
            Assert.Equal(new[] { "Hi & bye", "<html><head><title>T</title></head><body><p>Hi &amp; bye</p></body></html>" }, visitor.Values);

            // Asked during one load, the visitor is not called again by later loads.
            Load(frame, "http://example.com/c");
            frame.GetText(visitor);
            Pump(() => visitor.Values.Count == 3);
            // One more pass of the loop gives any second visit a chance to arrive before the count
            // is checked.
            Application.DoEvents();
            Assert.Equal(3, visitor.Values.Count);
        }

        [Fact]
        public void ZoomWrittenByScriptReadsBackUnsetWithoutScriptEngine()
        {
            var host = Create().GetHost();
            host.SetZoomLevel(2);
            // The level set through the host is expected to read back as 0.
            Assert.Equal(0, host.GetZoomLevel());
        }

        [Fact]
        public void PrintAndPdfTellTheCallback()
        {
            var host = Create().GetHost();
            var print = new Print();
            // Print.Result stays null until OnPrintFinished runs, so the Pump below waits for the
            // callback.
            host.Print(print);
            Pump(() => print.Result != null);
            Assert.True(print.Result);
            // Print's Options ask for backgrounds and no headers or footers. The assertions expect
            // the web view preferences and the shared print info to reflect them.
            Assert.True(host.GetWebView().Preferences.ShouldPrintBackgrounds);
            var info = NSPrintInfo.SharedPrintInfo;
            Assert.Equal(0, ((NSNumber)info.Dictionary[new NSString("PrintHeadersAndFooters")]).Int32Value);
            Assert.Equal(15 * 2.938775510204082, (double)info.TopMargin, 6);

            var pdf = new Pdf();
            // The PDF asks for landscape and a top margin of 7. Afterwards the shared print info
            // is still portrait with its earlier top margin, so these settings do not stay on it.
            host.PrintToPdf("out.pdf", new CefPdfPrintSettings { Landscape = true, MarginTop = 7 }, pdf);
            Pump(() => pdf.Result != null);
            Assert.Equal("out.pdf True", pdf.Result);
            Assert.Equal(NSPrintingOrientation.Portrait, info.Orientation);
            Assert.Equal(15 * 2.938775510204082, (double)info.TopMargin, 6);
        }

        [Fact]
        public void CookiesAreDeletedByUrlAndName()
        {
            var manager = CefCookieManager.GetGlobal(null);
            var storage = NSHttpCookieStorage.SharedStorage;
            // The shared storage starts empty, so only the three cookies below exist.
            foreach (var cookie in storage.Cookies)
                storage.DeleteCookie(cookie);
            storage.SetCookie(new NSHttpCookie("SID", "1", "/", "example.com"));
            storage.SetCookie(new NSHttpCookie("theme", "dark", "/", "example.com"));
            storage.SetCookie(new NSHttpCookie("sid", "2", "/", "other.org"));

            // Setting and visiting through the manager return false, and the visitor is never
            // called.
            Assert.False(manager.SetCookie("http://example.com/", new CefCookie { Name = "a", Value = "b" }, null));
            var visitor = new CookieVisitor();
            Assert.False(manager.VisitAllCookies(visitor));
            Assert.False(manager.VisitUrlCookies("http://example.com/", true, visitor));
            Assert.Equal(0, visitor.Count);
            Assert.Throws<ArgumentNullException>(() => manager.VisitAllCookies(null));

            // Deleting by URL and name removes only SID on example.com. The lower-case sid on
            // other.org and theme remain, in that order.
            Assert.True(manager.DeleteCookies("http://example.com/", "SID", null));
            Assert.Equal(new[] { "theme", "sid" }, storage.Cookies.Select(c => c.Name));
            // With no URL and no name, every cookie is deleted.
            Assert.True(manager.DeleteCookies(null, null, null));
            Assert.Empty(storage.Cookies);
        }

        [Fact]
        public void ContextMenuIsBuiltFromTheHandlersModelOncePerClick()
        {
            var browser = Create();
            var view = browser.GetHost().GetWebView();
            // The view is placed in a window's content view before the menu is asked for.
            var window = new NSWindow { ContentView = new NSView() };
            window.ContentView.AddSubview(view);
            view.Editable = true;
            // The element information WebKit passes for a right click: the frame, the node, a link
            // URL, and a flag that the node is selected.
            var element = new NSDictionary(new NSString("WebElementFrame"), view.MainFrame,
                new NSString("WebElementDOMNode"), view.MainFrame.DomDocument.DocumentElement,
                new NSString("WebElementLinkURL"), new NSUrl("http://example.com/x"),
                new NSString("WebElementIsSelected"), NSNumber.FromBoolean(true));

            // WebKit's default items are empty. The items returned are the ones Menu added to the
            // model, and their command ids sit in RepresentedObject.
            var items = view.UIDelegate.UIGetContextMenuItems(view, element, new NSMenuItem[0]);
            Assert.Equal(new[] { "Open link", "Copy link" }, items.Select(i => i.Title));
            Assert.Equal(26501, ((NSNumber)items[1].RepresentedObject).Int32Value);
            // The handler sees the link URL and a type combining page, link, selection and
            // editable.
            Assert.Equal("menu http://example.com/x Page, Link, Selection, Editable", log.Last());
            // The same click asked a second time gives null, so the menu is built once per click.
            Assert.Null(view.UIDelegate.UIGetContextMenuItems(view, element, new NSMenuItem[0]));
        }

        [Fact]
        public void SchemeHandlerServesAndStops()
        {
            Create();
            // The factory is registered as "Mail", while the requests use "MAIL" and "mail", so
            // scheme names match regardless of case.
            CefRuntime.RegisterSchemeHandlerFactory("Mail", null, new Factory());
            var request = new NSUrlRequest(new NSUrl("MAIL://message/1"));
            Assert.True(CefUrlProtocol.canInitWithRequest(request));
            Assert.False(CefUrlProtocol.canInitWithRequest(new NSUrlRequest(new NSUrl("http://example.com/"))));

            var done = new ProtocolClient();
            new CefUrlProtocol(request, null, done).StartLoading();
            Pump(() => done.Log.Contains("finished"));
            // The twelve content bytes arrive as reads of 5, 5 and 2: "<p>He", "llo</" and "p>".
            Assert.Equal(new[] { "response 200 text/html", "data <p>He", "data llo</", "data p>", "finished" }, done.Log);

            // A handler that continues after its read returns is not read again before it does.
            var late = new ProtocolClient();
            new CefUrlProtocol(new NSUrlRequest(new NSUrl("mail://late")), null, late).StartLoading();
            Pump(() => late.Log.Contains("finished"));
            Assert.Equal(done.Log, late.Log);
            // Resource.ReadWhilePending stays false only if no read was asked for while a 20 ms
            // continue was still pending.
            Assert.False(Resource.ReadWhilePending);

            var stopped = new ProtocolClient();
            var protocol = new CefUrlProtocol(new NSUrlRequest(new NSUrl("mail://slow")), null, stopped);
            protocol.StartLoading();
            // The slow handler never continues after its first read, so the load waits after the
            // response and one data chunk.
            Pump(() => stopped.Log.Count == 2);
            protocol.StopLoading();
            Pump(() => stopped.Log.Count == 3);
            // Stopping a load that has not finished reports a failure to the client.
            Assert.Equal(new[] { "response 200 text/html", "data <p>He", "failed" }, stopped.Log);
            CefRuntime.Shutdown();
            // After shutdown the protocol no longer claims the registered scheme.
            Assert.False(CefUrlProtocol.canInitWithRequest(request));
        }

        [Fact]
        public void ViewRoutesDragsScrollsAndKeepsScrollerSize()
        {
            var browser = Create();
            var view = browser.GetHost().GetWebView();
            var info = new NSDraggingInfo();
            // With no DragDropDelegate the view refuses drags. With one set, each drag call is
            // routed to it.
            Assert.Equal(NSDragOperation.None, view.DraggingEntered(info));
            var drag = new Drag();
            view.DragDropDelegate = drag;
            Assert.Equal(NSDragOperation.Copy, view.DraggingEntered(info));
            Assert.Equal(NSDragOperation.Copy, view.DraggingUpdated(info));
            view.DraggingExited(info);
            Assert.True(view.PrepareForDragOperation(info));
            // Drag's perform throws after recording its call, and the view returns false rather
            // than letting the exception escape.
            Assert.False(view.PerformDragOperation(info));
            Assert.Equal("entered updated exited prepare perform", drag.Calls.ToString().Trim());

            // Wheel records the DeltaY of every scroll event it receives, so the emulated scroll
            // must reach the window's content view.
            var content = new Wheel { Frame = new CGRect(0, 0, 100, 100) };
            var window = new NSWindow { ContentView = content };
            content.AddSubview(view);
            view.Frame = content.Frame;
            view.EmulateSmoothScroll(true, 2);
            Pump(() => content.DeltaY.Count == 7);
            Assert.Equal(new[] { -2.0, -54, -178, -218, -184, 0, -292 }, content.DeltaY);
            // Gives work left from the scroll emulation a chance to run before the scroller
            // checks.
            Thread.Sleep(50);
            Application.DoEvents();

            // Single throws unless exactly one frame view and one scroll view exist.
            NSScroller Scroller() => view.Subviews.OfType<WebFrameView>().Single().Subviews.OfType<NSScrollView>().Single().VerticalScroller;
            Assert.Equal(NSControlSize.Small, Scroller().ControlSize);
            // The new size is expected only after the next load, which is why the frame is loaded
            // before checking.
            view.ScrollerSize = NSControlSize.Regular;
            Load(browser.GetMainFrame(), "http://example.com/b");
            Assert.Equal(NSControlSize.Regular, Scroller().ControlSize);
        }

        class TestApp : CefApp
        {
            /// <summary>
            /// A new Rph for each call, which is why its state lives in static fields the tests can
            /// read.
            /// </summary>
            protected override CefRenderProcessHandler GetRenderProcessHandler() => new Rph();
        }

        class Rph : CefRenderProcessHandler
        {
            internal static bool Cancel;
            internal static CefV8Handler Function;
            internal static CefV8Context Created, Released;
            internal static CefProcessMessage Received;

            /// <summary>
            /// Returning true cancels the navigation; Cancel is false unless a test sets it.
            /// </summary>
            protected override bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigationType, bool isRedirect)
            {
                log.Add("navigate " + request.Url);
                return Cancel;
            }

            protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
            {
                log.Add("context");
                Created = context;
                if (Function != null)
                    context.GetGlobal().SetValue("notify", CefV8Value.CreateFunction("notify", Function), CefV8PropertyAttribute.None);
            }

            protected override void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context) => Released = context;

            /// <summary>
            /// Logs the ping and keeps it, then replies with a list whose item 0 is a dictionary
            /// {left: 1.5, top: int 2}. "left" is changed to 9 after sending, so the test can tell
            /// whether the reply was copied.
            /// </summary>
            protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
            {
                log.Add(message.Name + " " + sourceProcess);
                Received = message;
                var reply = CefProcessMessage.Create("pong");
                var rect = CefDictionaryValue.Create();
                rect.SetDouble("left", 1.5);
                var top = CefValue.Create();
                top.SetInt(2);
                rect.SetValue("top", top);
                var item = CefValue.Create();
                item.SetDictionary(rect);
                var list = CefListValue.Create();
                list.SetValue(0, item);
                var value = CefValue.Create();
                value.SetList(list);
                reply.Arguments.SetValue(0, value);
                browser.SendProcessMessage(CefProcessId.Browser, reply);
                rect.SetDouble("left", 9);
                return true;
            }
        }

        class Function : CefV8Handler
        {
            /// <summary>
            /// For "notify" called on an object, returns the first argument's "id" property;
            /// otherwise returns null. Either way it reports success with no exception.
            /// </summary>
            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            {
                returnValue = name == "notify" && obj.IsObject ? arguments[0].GetValue("id") : null;
                exception = null;
                return true;
            }
        }

        class Client : CefClient
        {
            internal readonly Life Life = new Life();
            internal readonly Requests Request = new Requests();
            internal CefProcessMessage Received;

            /// <summary>
            /// Life and Request are kept in fields so tests can set their flags. The load and menu
            /// handlers are created fresh on each call, which is why Loads keeps StopAt static.
            /// </summary>
            protected override CefLifeSpanHandler GetLifeSpanHandler() => Life;
            protected override CefLoadHandler GetLoadHandler() => new Loads();
            protected override CefRequestHandler GetRequestHandler() => Request;
            protected override CefContextMenuHandler GetContextMenuHandler() => new Menu();

            protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
            {
                log.Add(message.Name + " " + sourceProcess);
                Received = message;
                return true;
            }
        }

        class Life : CefLifeSpanHandler
        {
            internal CefBrowser Browser;
            internal bool CancelPopup;

            protected override void OnAfterCreated(CefBrowser browser)
            {
                log.Add("created");
                Browser = browser;
            }

            protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
            {
                log.Add("popup " + targetUrl + " " + targetFrameName);
                return CancelPopup;
            }
        }

        class Loads : CefLoadHandler
        {
            internal static string StopAt;

            protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
            {
                log.Add("start " + frame.Url);
                // Stopping from inside OnLoadStart ends a load that has already started.
                if (frame.Url == StopAt)
                    browser.StopLoad();
            }

            protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode) => log.Add("end " + frame.Url);
            protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) => log.Add("error " + errorText);
        }

        class Requests : CefRequestHandler
        {
            internal bool Cancel, Redirect;

            protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
            {
                log.Add("browse " + request.Url);
                Redirect = isRedirect;
                return Cancel;
            }

            /// <summary>
            /// Only failed resources are logged, so successful loads add no entries here.
            /// </summary>
            protected override void OnResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefUrlRequestStatus status, long receivedContentLength)
            {
                if (status == CefUrlRequestStatus.Failed)
                    log.Add("failed " + request.Url);
            }
        }

        class Menu : CefContextMenuHandler
        {
            protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
            {
                log.Add("menu " + state.LinkUrl + " " + state.ContextMenuType);
                // 26501 is the id the context menu test expects on the second item.
                model.AddItem(26500, "Open link");
                model.AddItem(26501, "Copy link");
            }
        }

        /// <summary>
        /// The exported selectors use and ignore are the ones a WebKit policy decision listener
        /// receives, and each records its name.
        /// </summary>
        class Listener : NSObject
        {
            internal string Decision;

            [Export("use")]
            public void Use() => Decision = "use";

            [Export("ignore")]
            public void Ignore() => Decision = "ignore";
        }

        /// <summary>
        /// A host control that, like the program's, pastes by asking the frame again.
        /// </summary>
        class Host : Control
        {
            internal CefFrame Frame;
            internal readonly List<string> Messages = new List<string>();

            protected override void WndProc(ref Message m)
            {
                // Records key down and up, and the range 768 to 770 (cut, copy and paste), as the
                // message number and wParam.
                if (m.Msg == (int)WinApi.WM.KEYDOWN || m.Msg == (int)WinApi.WM.KEYUP || (m.Msg >= (int)WinApi.WM.CUT && m.Msg <= (int)WinApi.WM.PASTE))
                    Messages.Add(m.Msg + " " + m.WParam);
                // Pasting through the frame again from inside the paste message tests that this
                // nested call sends no second message.
                if (m.Msg == (int)WinApi.WM.PASTE)
                    Frame.Paste();
                // The base call keeps the default handling of every message.
                base.WndProc(ref m);
            }
        }

        class Visitor : CefStringVisitor
        {
            internal readonly List<string> Values = new List<string>();

            protected override void Visit(string value) => Values.Add(value);
        }

        class Print : CefPrintCallback
        {
            /// <summary>
            /// Nullable, so that null means the callback has not run yet.
            /// </summary>
            internal bool? Result;

            /// <summary>
            /// Print options asking for backgrounds and no headers or footers; the print test
            /// checks that the web view and print info reflect them.
            /// </summary>
            public Dictionary<string, object> Options { get; } = new Dictionary<string, object> { ["PrintBackgrounds"] = true, ["PrintHeadersAndFooters"] = false };

            protected override void OnPrintFinished(bool ok) => Result = ok;
        }

        class Pdf : CefPdfPrintCallback
        {
            internal string Result;

            protected override void OnPdfPrintFinished(string path, bool ok) => Result = path + " " + ok;
        }

        class CookieVisitor : CefCookieVisitor
        {
            internal int Count;

            /// <summary>
            /// Counts each call, never deletes, and returns true to go on visiting.
            /// </summary>
            protected override bool Visit(CefCookie cookie, int count, int total, out bool delete)
            {
                Count++;
                delete = false;
                return true;
            }
        }

        class Factory : CefSchemeHandlerFactory
        {
            /// <summary>
            /// The URL suffix selects the behavior: "slow" never continues after its first read,
            /// and "late" continues each read after a delay.
            /// </summary>
            protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request) => new Resource { Slow = request.Url.EndsWith("slow"), Late = request.Url.EndsWith("late") };
        }

        /// <summary>
        /// Serves "&lt;p&gt;Hello&lt;/p&gt;" five bytes a read; a slow one never continues after its first read,
        /// a late one continues each read 20 ms later and notes a read asked for while one is pending.
        /// </summary>
        class Resource : CefResourceHandler
        {
            /// <summary>
            /// Static so the test can read it after the handler instance is gone; once set it stays
            /// true, because of the OR below.
            /// </summary>
            internal static bool ReadWhilePending;
            internal bool Slow, Late;
            /// <summary>
            /// Written by the Task.Delay continuation on a thread-pool thread and read in
            /// ReadResponse, hence volatile.
            /// </summary>
            volatile bool pending;
            readonly byte[] content = Encoding.UTF8.GetBytes("<p>Hello</p>");
            int offset;

            protected override bool ProcessRequest(CefRequest request, CefCallback callback)
            {
                // Continues at once, so headers are asked for straight away.
                callback.Continue();
                return true;
            }

            protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
            {
                response.MimeType = "text/html";
                responseLength = content.Length;
                redirectUrl = null;
            }

            protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
            {
                ReadWhilePending |= pending;
                // At most five bytes per read from the current offset. For 12 bytes the reads
                // return 5, 5, 2 and then 0.
                bytesRead = Math.Min(5, content.Length - offset);
                response.Write(content, offset, bytesRead);
                offset += bytesRead;
                if (Late)
                {
                    pending = true;
                    // Clears pending before continuing, so a read asked for after the continue
                    // does not count as one made while pending.
                    Task.Delay(20).ContinueWith(_ => { pending = false; callback.Continue(); });
                }
                else if (!Slow)
                    callback.Continue();
                // Returning false once nothing is left ends the response.
                return bytesRead > 0;
            }

            protected override void Cancel()
            {
            }
        }

        class ProtocolClient : NSObject, INSUrlProtocolClient
        {
            internal readonly List<string> Log = new List<string>();

            /// <summary>
            /// The response is cast to an HTTP response to read its status code.
            /// </summary>
            public void ReceivedResponse(NSUrlProtocol protocol, NSUrlResponse response, NSUrlCacheStoragePolicy policy) => Log.Add("response " + ((NSHttpUrlResponse)response).StatusCode + " " + response.MimeType);
            public void DataLoaded(NSUrlProtocol protocol, NSData data) => Log.Add("data " + Encoding.UTF8.GetString(data.ToArray()));
            public void FinishedLoading(NSUrlProtocol protocol) => Log.Add("finished");
            public void FailedWithError(NSUrlProtocol protocol, NSError error) => Log.Add("failed");
        }

        class Drag : IDragDropDelegate
        {
            internal readonly StringBuilder Calls = new StringBuilder();

            public NSDragOperation DraggingEntered(CefWebView view, NSDraggingInfo sender) => Call("entered", NSDragOperation.Copy);
            public NSDragOperation DraggingUpdated(CefWebView view, NSDraggingInfo sender) => Call("updated", NSDragOperation.Copy);
            public void DraggingExited(CefWebView view, NSDraggingInfo sender) => Call("exited", 0);
            public bool PrepareForDragOperation(CefWebView view, NSDraggingInfo sender) => Call("prepare", true);
            /// <summary>
            /// Records "perform" and then throws, to check that the view handles the exception.
            /// </summary>
            public bool PerformDragOperation(CefWebView view, NSDraggingInfo sender) => Call<bool>("perform", () => throw new InvalidOperationException());

            /// <summary>
            /// Appends the call name and a space; the test trims the final space before comparing.
            /// </summary>
            T Call<T>(string name, T result)
            {
                Calls.Append(name).Append(' ');
                return result;
            }

            /// <summary>
            /// Appends the name before invoking result, so a result that throws is still recorded.
            /// </summary>
            T Call<T>(string name, Func<T> result)
            {
                Calls.Append(name).Append(' ');
                return result();
            }
        }

        class Wheel : NSView
        {
            internal readonly List<double> DeltaY = new List<double>();

            /// <summary>
            /// The deltas are compared in order against the expected scroll sequence.
            /// </summary>
            public override void ScrollWheel(NSEvent theEvent) => DeltaY.Add(theEvent.DeltaY);
        }
    }
}
