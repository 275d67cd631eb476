/*
 * Builds context-menu parameters from a WebKit WebView, the frame that was clicked and the element
 * dictionary that WebKit supplies for the clicked element. The constructor fixes the pointer
 * position, the modifier keys, the DOM node and the selection state at creation time. The
 * properties then combine those values with live WebView state on every read to produce CEF-style
 * type, media and edit flags. Spelling queries return empty results.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;

namespace Xilium.CefGlue
{
    public sealed class CefContextMenuParams : IDisposable
    {
        /// <summary>
        /// Keys looked up in the forElement dictionary; each one is wrapped in an NSString at the
        /// point of lookup.
        /// </summary>
        const string WebElementFrameKey = "WebElementFrame";
        const string WebElementImageKey = "WebElementImage";
        const string WebElementDOMNodeKey = "WebElementDOMNode";
        const string WebElementLinkURLKey = "WebElementLinkURL";
        const string WebElementIsSelectedKey = "WebElementIsSelected";
        const string WebElementImageURLKey = "WebElementImageURL";

        internal WebView webView;
        internal CefFrame frame;
        internal NSDictionary forElement;
        internal CGPoint location;
        internal NSEventModifierMask modifiers;

        internal DomNode node;
        internal bool isSelected;

        internal CefContextMenuParams(WebView webView, CefFrame frame, NSDictionary forElement)
        {
            this.webView = webView;
            this.frame = frame;
            this.forElement = forElement;

            // Location here is the last mouse location (in WebView coordinates) - which is different to the mouse location when the menu was triggered.
            // Convert the position to the superview of the WebView - this will match the NSView passed to RunContextMenu and RunModal
            var posInWindow = webView.ConvertPointFromView(webView.Window.MouseLocationOutsideOfEventStream, null);
            // The first conversion goes from window coordinates to WebView coordinates, because a
            // null view means the window; this line then moves the point from the WebView into its
            // superview.
            location = webView.Superview.ConvertPointFromView(posInWindow, webView);
            // The modifier keys are read once, when the menu parameters are created, and do not
            // track later key changes.
            modifiers = NSEvent.CurrentModifierFlags;
            // ContextMenuType, IsEditable and EditState dereference node, so the dictionary is
            // expected to hold a DomNode under this key.
            node = (DomNode)forElement[WebElementDOMNodeKey];
            // This is false when the key is missing or its value is not an NSNumber.
            isSelected = (forElement.TryGetValue(new NSString(WebElementIsSelectedKey), out var val) && val is NSNumber num) ? num.BoolValue : false;
        }

        /// <summary>
        /// Rounds before truncating, so 12.6 becomes 13; Math.Round rounds halves to even, so 10.5
        /// becomes 10.
        /// </summary>
        public int X => (int)Math.Round(location.X); // View coordinates

        public int Y => (int)Math.Round(location.Y); // View coordinates

        public CefContextMenuTypeFlags ContextMenuType
        {
            get
            {
                // Page is always set and the other flags add to it; a selected link inside a
                // subframe gives Page|Link|Frame|Selection.
                var val = CefContextMenuTypeFlags.Page;
                if (node.IsContentEditable && webView.Editable)
                    val |= CefContextMenuTypeFlags.Editable;
                // Only the presence of a link entry matters here, not its value.
                if (forElement.TryGetValue(new NSString(WebElementLinkURLKey), out _))
                    val |= CefContextMenuTypeFlags.Link;
                if (!frame.IsMain)
                    val |= CefContextMenuTypeFlags.Frame;
                if (isSelected)
                    val |= CefContextMenuTypeFlags.Selection;
                return val;
            }
        }

        /// <summary>
        /// This is null when the element has no link entry; otherwise it is the entry's string
        /// form.
        /// </summary>
        public string LinkUrl => forElement.TryGetValue(new NSString(WebElementLinkURLKey), out var url) ? url?.ToString() : null;

        public string UnfilteredLinkUrl => LinkUrl;

        public string SourceUrl => forElement.TryGetValue(new NSString(WebElementImageURLKey), out var url) ? url?.ToString() : null;

        public bool HasImageContents => forElement.ContainsKey(new NSString(WebElementImageKey));

        public string PageUrl => webView.MainFrameUrl;

        public string FrameUrl => frame.Url;

        /// <summary>
        /// This reads the main frame's encoding, not the clicked frame's, and falls back to "UTF-8"
        /// when there is no data source or no encoding name.
        /// </summary>
        public string FrameCharset => webView.MainFrame.DataSource?.TextEncodingName ?? "UTF-8";

        public CefContextMenuMediaType MediaType
        {
            // Image is the only media type reported, and it is chosen only when the element
            // carries an image entry.
            get { return HasImageContents ? CefContextMenuMediaType.Image : CefContextMenuMediaType.None; }
        }

        public CefContextMenuMediaStateFlags MediaState { get { return CefContextMenuMediaStateFlags.None; } }

        /// <summary>
        /// This is null when the WebView has no selected DOM range.
        /// </summary>
        public string SelectionText => webView.SelectedDomRange?.Text;

        public string GetMisspelledWord()
        {
            return string.Empty;
        }

        public string[] GetDictionarySuggestions()
        {
            return new string[] { };
        }

        /// <summary>
        /// Both the WebView and the clicked node must be editable.
        /// </summary>
        public bool IsEditable => webView.Editable && node.IsContentEditable;

        public bool IsSpellCheckEnabled => webView.ContinuousSpellCheckingEnabled;

        public CefContextMenuEditStateFlags EditState
        {
            get
            {
                // CanSelectAll is always added; on a non-editable page with a selection and an
                // empty undo stack, the result is CanCopy|CanSelectAll.
                var val = CefContextMenuEditStateFlags.None;
                if (node.IsContentEditable && webView.Editable)
                    val |= CefContextMenuEditStateFlags.CanCut | CefContextMenuEditStateFlags.CanPaste | CefContextMenuEditStateFlags.CanDelete;
                if (isSelected)
                    val |= CefContextMenuEditStateFlags.CanCopy;
                val |= CefContextMenuEditStateFlags.CanSelectAll;
                // Undo and redo availability come from the WebView's undo manager at the moment of
                // reading.
                if (webView.UndoManager.CanUndo)
                    val |= CefContextMenuEditStateFlags.CanUndo;
                if (webView.UndoManager.CanRedo)
                    val |= CefContextMenuEditStateFlags.CanRedo;
                return val;
            }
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
