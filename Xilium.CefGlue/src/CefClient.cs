/*
 * Base class that a host subclasses to supply handlers for each browser. Each protected
 * Get*Handler hook returns null unless it is overridden, and the matching internal property reads
 * that hook so library code can fetch the handler. Incoming process messages enter through
 * HandleProcessMessageReceived, which writes a log line and then calls the overridable
 * OnProcessMessageReceived. No state is held, so every handler lookup is a fresh call to the
 * virtual hook.
 */
namespace Xilium.CefGlue
{

    /// <summary>
    /// Implement this interface to provide handler implementations. Methods will be
	/// called by the process and/or thread indicated.
    /// </summary>
    public abstract class CefClient
    {
        /// <summary>
        /// Returning null, the default for every Get*Handler hook here, means no handler object is
        /// supplied for that kind of event.
        /// </summary>
        protected virtual CefContextMenuHandler GetContextMenuHandler()
        {
            return null;
        }

        protected virtual CefDialogHandler GetDialogHandler()
        {
            return null;
        }

        protected virtual CefDisplayHandler GetDisplayHandler()
        {
            return null;
        }

        protected virtual CefDownloadHandler GetDownloadHandler()
        {
            return null;
        }

        protected virtual CefDragHandler GetDragHandler()
        {
            return null;
        }

        protected virtual CefFindHandler GetFindHandler()
        {
            return null;
        }

        protected virtual CefFocusHandler GetFocusHandler()
        {
            return null;
        }

        protected virtual CefJSDialogHandler GetJSDialogHandler()
        {
            return null;
        }

        protected virtual CefKeyboardHandler GetKeyboardHandler()
        {
            return null;
        }

        protected virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        protected virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        protected virtual CefRenderHandler GetRenderHandler()
        {
            return null;
        }

        protected virtual CefRequestHandler GetRequestHandler()
        {
            return null;
        }

        protected virtual CefSpellCheckHandler GetSpellCheckHandler()
        {
            return null;
        }

        /// <summary>
        /// The default returns false, reporting the message as not handled; an override returns
        /// true to claim it.
        /// </summary>
        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        protected virtual CefTouchActionHandler GetTouchActionHandler()
        {
            return null;
        }

		/// <summary>
		/// Each property calls its hook on every read instead of caching it, so an override that
		/// builds a new object per call yields a different handler instance each time.
		/// </summary>
		internal CefContextMenuHandler  ContextMenuHandler { get { return this.GetContextMenuHandler (); } }
		internal CefDialogHandler		DialogHandler { get { return GetDialogHandler(); } }
		internal CefDisplayHandler		DisplayHandler { get { return GetDisplayHandler(); } }
		internal CefDownloadHandler		DownloadHandler { get { return GetDownloadHandler(); } }
		internal CefDragHandler			DragHandler { get { return GetDragHandler(); } }
		internal CefFindHandler			FindHandler { get { return GetFindHandler(); } }
		internal CefFocusHandler		FocusHandler { get { return GetFocusHandler(); } }
		internal CefJSDialogHandler		JSDialogHandler { get { return GetJSDialogHandler(); } }
		internal CefKeyboardHandler		KeyboardHandler { get { return GetKeyboardHandler(); } }
		internal CefLifeSpanHandler		LifeSpanHandler { get { return GetLifeSpanHandler(); } }
		internal CefLoadHandler			LoadHandler { get { return GetLoadHandler(); } }
		internal CefRenderHandler		RenderHandler { get { return GetRenderHandler(); } }
		internal CefRequestHandler		RequestHandler { get { return GetRequestHandler(); } }

        /// <summary>
        /// The log line is written before the override runs, so it appears even if the override
        /// throws; the override's bool result is not passed back because this method returns void.
        /// </summary>
        internal void HandleProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            CefUtility.WriteLine("CefClient.OnProcessMessageReceived(" + CefUtility.ToString(message) + ")");
            OnProcessMessageReceived(browser, sourceProcess, message);
        }
    }
}
