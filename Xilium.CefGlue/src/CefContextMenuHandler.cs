namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle context menu events. The methods of this
    /// class will be called on the UI thread.
    /// </summary>
    public abstract class CefContextMenuHandler
    {
        /// <summary>
        /// Called before a context menu is displayed. |params| provides information
        /// about the context menu state.
        /// </summary>
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
        }

        /// <summary>
        /// Called to execute a command selected from the context menu. Return true if
        /// the command was handled or false for the default implementation.
        /// </summary>
        protected virtual bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            // False lets the default command handling run.
            return false;
        }

        /// <summary>
        /// Called when the context menu is dismissed irregardless of whether the menu
        /// was empty or a command was selected.
        /// </summary>
        protected virtual void OnContextMenuDismissed(CefBrowser browser, CefFrame frame)
        {
        }

        /// <summary>
        /// Internal entry point for the caller. It forwards the call unchanged, so subclasses
        /// override OnBeforeContextMenu.
        /// </summary>
        internal virtual void OnBeforeContextMenuInternal(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            OnBeforeContextMenu(browser, frame, state, model);
        }
    }
}
