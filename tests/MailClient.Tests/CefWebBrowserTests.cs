/*
 * Tests a CefWebBrowser control hosted in a Windows Forms form: it creates its browser, reports
 * load and title events, turns native drag callbacks on its web view into Windows Forms drag
 * events, and lets go of the browser when disposed. Each test runs through InForm, which starts
 * the runtime, installs a Windows Forms synchronization context, shows a form holding a new
 * control and waits for its browser before running the test body. WaitFor pumps the message loop
 * so that browser callbacks can arrive while a test waits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using CoreGraphics;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using Xunit;

// Windows Forms under Mono and the one CefApp of the process do not bear test classes in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MailClient.Tests
{
    public class CefWebBrowserTests
    {
        /// <summary>
        /// Polls the condition for up to ten seconds, pumping Windows Forms messages between tries
        /// so callbacks posted to the UI thread can run. The final assert checks once more, so a
        /// condition met right at the deadline still passes and one never met fails the test.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        private static void InForm(Action<Form, CefWebBrowser> test, Action<CefWebBrowser> setup = null)
        {
            TestRuntime.Ensure();
            // Keeps the caller's context so the finally block can restore it even when the test
            // throws, and later tests do not inherit this one.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using var form = new Form();
                var control = new CefWebBrowser { Dock = DockStyle.Fill };
                // Setup runs before the control joins the form, so handlers are attached before
                // the first page load and its events are not missed.
                setup?.Invoke(control);
                form.Controls.Add(control);
                form.Show();
                // The browser appears only some time after the form is shown, so test bodies may
                // use control.Browser only after this wait.
                WaitFor(() => control.Browser != null);
                test(form, control);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void FormHoldingTheControlCreatesTheBrowserAndReportsLoads()
        {
            var started = new List<CefFrame>();
            var ended = new List<CefFrame>();
            var titles = new List<string>();
            InForm((form, control) =>
            {
                Assert.True(control.IsHandleCreated);
                Assert.Equal(control.Handle, control.Browser.GetHost().GetWebView().Superview.Handle);
                // The first load is of about:blank. Started is read only after a LoadEnd has
                // arrived, by which time its start event is recorded.
                WaitFor(() => ended.Count > 0);
                Assert.True(started[0].IsMain);
                Assert.Equal("about:blank", started[0].Url);

                control.Browser.GetMainFrame().LoadString("<html><head><title>Hello</title></head><body>x</body></html>", "about:blank");
                // Waits for both the title and a second LoadEnd; ended[1] belongs to the page
                // loaded from the string.
                WaitFor(() => titles.Count > 0 && ended.Count > 1);
                Assert.Equal(control.Browser.GetMainFrame(), ended[1]);
                Assert.Equal("Hello", titles[0]);
            }, control =>
            {
                control.LoadStarted += (s, e) => started.Add(e.Frame);
                control.LoadEnd += (s, e) => ended.Add(e.Frame);
                control.TitleChanged += (s, e) => titles.Add(e.Title);
            });
        }

        /// <summary>
        /// Builds drag info with a new pasteboard holding one value of one type, a fixed location
        /// of (10, 20) and the operations the source allows.
        /// </summary>
        private static NSDraggingInfo Drag(string type, string value, NSDragOperation operations)
        {
            var pasteboard = NSPasteboard.CreateWithUniqueName();
            pasteboard.SetStringForType(value, type);
            return new NSDraggingInfo { DraggingPasteboard = pasteboard, DraggingLocation = new CGPoint(10, 20), DraggingSourceOperationMask = operations };
        }

        [Fact]
        public void DragsOverTheViewReachTheDragEventsAndTheEffectComesBack()
        {
            InForm((form, control) =>
            {
                var view = control.Browser.GetHost().GetWebView();
                var seen = new List<string>();
                IDataObject data = null;
                DragEventArgs dropped = null;
                control.DragEnter += (s, e) => { seen.Add("enter"); data = e.Data; e.Effect = DragDropEffects.Copy; };
                control.DragOver += (s, e) => { seen.Add("over"); data = e.Data; e.Effect = DragDropEffects.Move; };
                control.DragDrop += (s, e) => { seen.Add("drop"); dropped = e; };
                control.DragLeave += (s, e) => seen.Add("leave");
                // While AllowDrop is still false, entering the view must raise no drag event.
                view.DraggingEntered(Drag(NSPasteboard.NSPasteboardTypeString, "x", NSDragOperation.Copy));
                Assert.Empty(seen);
                control.AllowDrop = true;

                // The Copy effect set by the DragEnter handler comes back as NSDragOperation.Copy.
                // Only the HTML format is exposed because only that type is on the pasteboard.
                Assert.Equal(NSDragOperation.Copy, view.DraggingEntered(Drag(NSPasteboard.NSPasteboardTypeHTML, "<b>x</b>", NSDragOperation.Copy | NSDragOperation.Move)));
                Assert.True(data.GetDataPresent(DataFormats.Html));
                Assert.False(data.GetDataPresent(DataFormats.Text));
                Assert.Equal("<b>x</b>", data.GetData(DataFormats.Html));
                view.DraggingExited(Drag(NSPasteboard.NSPasteboardTypeHTML, "<b>x</b>", NSDragOperation.Copy));

                var text = Drag(NSPasteboard.NSPasteboardTypeString, "plain", NSDragOperation.Copy | NSDragOperation.Move);
                view.DraggingEntered(text);
                // The DragOver handler sets Move, and DraggingUpdated returns it as
                // NSDragOperation.Move.
                Assert.Equal(NSDragOperation.Move, view.DraggingUpdated(text));
                Assert.True(data.GetDataPresent(DataFormats.Text));
                Assert.False(data.GetDataPresent(DataFormats.Html));
                Assert.Equal("plain", data.GetData(DataFormats.Text));
                Assert.True(view.PrepareForDragOperation(text));
                Assert.True(view.PerformDragOperation(text));
                Assert.Equal(DragDropEffects.Move, dropped.Effect);
                Assert.Equal(DragDropEffects.Copy | DragDropEffects.Move, dropped.AllowedEffect);
                // The y of 20 counts up from the bottom of the view, so the client point is (10,
                // Height - 20) before conversion to screen coordinates. For a height of 300 that
                // gives (10, 280).
                Assert.Equal(control.PointToScreen(new System.Drawing.Point(10, control.Height - 20)), new System.Drawing.Point(dropped.X, dropped.Y));
                Assert.Equal(new[] { "enter", "leave", "enter", "over", "drop" }, seen);
            });
        }

        [Fact]
        public void DisposingTheControlClosesItsBrowser()
        {
            InForm((form, control) =>
            {
                var browser = control.Browser;
                var client = browser.GetHost().GetClient();
                Assert.IsAssignableFrom<CefWebClient>(client);

                // After disposal the browser must be off the control, its web view detached from
                // any superview, and its host no longer using a CefWebClient.
                control.Dispose();

                Assert.Null(control.Browser);
                Assert.Null(browser.GetHost().GetWebView().Superview);
                Assert.IsNotType<CefWebClient>(browser.GetHost().GetClient());
            });
        }
    }
}
