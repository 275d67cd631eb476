using System;
using System.Drawing;
using System.Windows.Forms;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace Xilium.CefGlue.WindowsForms
{
    /// <summary>
    /// Hosts a browser: creates it once the handle exists, shows its view as the content and
    /// turns drags over the view into the control's drag events.
    /// </summary>
    public class CefWebBrowser : Control, IDragDropDelegate
    {
        private CefWebView webView;
        private DragDropEffects dragEffect;

        public CefWebBrowser()
        {
            StartUrl = "about:blank";
        }

        public string StartUrl { get; set; }

        public CefBrowser Browser { get; private set; }

        /// <summary>
        /// Whether the drag over the view, while its events run, started in the view itself.
        /// </summary>
        protected bool DragStartedHere { get; private set; }

        public event EventHandler<LoadStartEventArgs> LoadStarted;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        protected virtual CefWebClient CreateWebClient()
        {
            return new CefWebClient(this);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The browser reports back through the client's life-span handler; a recreated handle
            // only takes the existing view over.
            if (Browser == null)
            {
                CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), CreateWebClient(), new CefBrowserSettings(), StartUrl);
            }
            else
            {
                ShowWebView();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (webView != null)
            {
                webView.Frame = new CGRect(0, 0, Width, Height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Browser != null)
            {
                Browser.GetHost().CloseBrowser();
                Browser = null;
            }
            base.Dispose(disposing);
        }

        internal void OnBrowserAfterCreated(CefBrowser browser)
        {
            // A control disposed before the browser came up closes it at once.
            if (IsDisposed)
            {
                browser.GetHost().CloseBrowser();
                return;
            }
            Browser = browser;
            webView = browser.GetHost().GetWebView();
            webView.DragDropDelegate = this;
            ShowWebView();
        }

        private void ShowWebView()
        {
            Runtime.GetNSObject<NSView>(Handle).AddSubview(webView);
            webView.Frame = new CGRect(0, 0, Width, Height);
        }

        internal void OnLoadStart(CefFrame frame)
        {
            LoadStarted?.Invoke(this, new LoadStartEventArgs(frame));
        }

        internal void OnLoadEnd(CefFrame frame)
        {
            LoadEnd?.Invoke(this, new LoadEndEventArgs(frame));
        }

        internal void OnTitleChanged(string title)
        {
            TitleChanged?.Invoke(this, new TitleChangedEventArgs(title));
        }

        /// <summary>
        /// Receives each message that the renderer side sends to the browser side.
        /// </summary>
        protected internal virtual void OnProcessMessageReceived(CefProcessMessage message)
        {
        }

        #region Drag and drop

        // Without AllowDrop the control takes no drops, so the view's own handling runs. Each
        // event starts with the effect chosen last, as Windows Forms does.

        NSDragOperation IDragDropDelegate.DraggingEntered(CefWebView view, NSDraggingInfo sender)
        {
            if (!AllowDrop) { return view.BaseDraggingEntered(sender); }
            dragEffect = DragDropEffects.None;
            var e = CreateDragEventArgs(view, sender);
            OnDragEnter(e);
            dragEffect = e.Effect;
            return ToDragOperation(dragEffect);
        }

        NSDragOperation IDragDropDelegate.DraggingUpdated(CefWebView view, NSDraggingInfo sender)
        {
            if (!AllowDrop) { return view.BaseDraggingUpdated(sender); }
            var e = CreateDragEventArgs(view, sender);
            OnDragOver(e);
            dragEffect = e.Effect;
            return ToDragOperation(dragEffect);
        }

        void IDragDropDelegate.DraggingExited(CefWebView view, NSDraggingInfo sender)
        {
            if (!AllowDrop) { view.BaseDraggingExited(sender); return; }
            OnDragLeave(EventArgs.Empty);
            DragStartedHere = false;
        }

        bool IDragDropDelegate.PrepareForDragOperation(CefWebView view, NSDraggingInfo sender)
        {
            if (!AllowDrop) { return view.BasePrepareForDragOperation(sender); }
            return dragEffect != DragDropEffects.None;
        }

        /// <summary>
        /// The drop counts as done when the handlers leave an effect.
        /// </summary>
        bool IDragDropDelegate.PerformDragOperation(CefWebView view, NSDraggingInfo sender)
        {
            if (!AllowDrop) { return view.BasePerformDragOperation(sender); }
            var e = CreateDragEventArgs(view, sender);
            OnDragDrop(e);
            DragStartedHere = false;
            return e.Effect != DragDropEffects.None;
        }

        /// <summary>
        /// Carries the dragged HTML, or else the text, and the point in screen coordinates; the
        /// view's coordinates grow upwards.
        /// </summary>
        private DragEventArgs CreateDragEventArgs(CefWebView view, NSDraggingInfo sender)
        {
            DragStartedHere = sender.DraggingSource == view;
            var pasteboard = sender.DraggingPasteboard;
            var html = pasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeHTML);
            var text = pasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
            IDataObject data = html != null ? new SimpleDataObject(DataFormats.Html, html)
                : text != null ? new SimpleDataObject(DataFormats.Text, text)
                : new DataObject();
            var point = view.ConvertPointFromView(sender.DraggingLocation, null);
            var screen = PointToScreen(new Point((int)point.X, Height - (int)point.Y));
            return new DragEventArgs(data, GetKeyState(), screen.X, screen.Y, ToDragDropEffects(sender.DraggingSourceOperationMask), dragEffect);
        }

        /// <summary>
        /// The Windows key state bits: 1 left button (held while dragging), 4 Shift, 8 Ctrl, 32 Alt.
        /// </summary>
        private static int GetKeyState()
        {
            var keys = ModifierKeys;
            return 1 | ((keys & Keys.Shift) != 0 ? 4 : 0) | ((keys & Keys.Control) != 0 ? 8 : 0) | ((keys & Keys.Alt) != 0 ? 32 : 0);
        }

        private static DragDropEffects ToDragDropEffects(NSDragOperation operation)
        {
            var effects = DragDropEffects.None;
            if ((operation & NSDragOperation.Copy) != 0) { effects |= DragDropEffects.Copy; }
            if ((operation & (NSDragOperation.Move | NSDragOperation.Generic)) != 0) { effects |= DragDropEffects.Move; }
            if ((operation & NSDragOperation.Link) != 0) { effects |= DragDropEffects.Link; }
            return effects;
        }

        private static NSDragOperation ToDragOperation(DragDropEffects effect)
        {
            if ((effect & DragDropEffects.Copy) != 0) { return NSDragOperation.Copy; }
            if ((effect & DragDropEffects.Move) != 0) { return NSDragOperation.Move; }
            if ((effect & DragDropEffects.Link) != 0) { return NSDragOperation.Link; }
            return NSDragOperation.None;
        }

        #endregion
    }
}
