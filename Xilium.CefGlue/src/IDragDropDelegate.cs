namespace Xilium.CefGlue
{
    using AppKit;

    /// <summary>
    /// Takes over the drag callbacks of a CefWebView; the view's Base* methods run the WebKit
    /// default.
    /// </summary>
    public interface IDragDropDelegate
    {
        NSDragOperation DraggingEntered(CefWebView view, NSDraggingInfo sender);

        NSDragOperation DraggingUpdated(CefWebView view, NSDraggingInfo sender);

        void DraggingExited(CefWebView view, NSDraggingInfo sender);

        bool PrepareForDragOperation(CefWebView view, NSDraggingInfo sender);

        bool PerformDragOperation(CefWebView view, NSDraggingInfo sender);
    }
}
