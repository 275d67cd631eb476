namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser process
	/// callbacks. The methods of this class will be called on the browser
	/// process main thread unless otherwise indicated.
    /// </summary>
    public abstract class CefBrowserProcessHandler
    {
        /// <summary>
        /// Called on the browser process UI thread immediately after the CEF context
        /// has been initialized.
        /// </summary>
        protected virtual void OnContextInitialized()
        {
        }

        /// <summary>
        /// Called before a child process is launched. Will be called on the browser
        /// process UI thread when launching a render process and on the browser
        /// process IO thread when launching a GPU or plugin process. Provides an
        /// opportunity to modify the child process command line. Do not keep a
        /// reference to |command_line| outside of this method.
        /// </summary>
        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
        }

        /// <summary>
        /// Gives the browser process a chance to fill extraInfo for a new render thread.
        /// </summary>
        protected virtual void OnRenderProcessThreadCreated(CefListValue extraInfo)
        {
        }

        /// <summary>
        /// Return the default handler for print events.
        /// If this method returns NULL the default platform handler will be used.
        /// </summary>
        protected virtual CefPrintHandler GetPrintHandler()
        {
            // Null selects the default platform print handling.
            return null;
        }
    }
}
