namespace Xilium.CefGlue
{

    /// <summary>
    /// Implement this interface to handle events related to browser process startup.
    /// All methods are optional. All methods will be called on the browser process
    /// main thread unless otherwise indicated.
    /// </summary>
    public abstract class CefApp
    {
		/// <summary>
		/// Set by the constructor; a second instance throws, so only one app object exists per
		/// process.
		/// </summary>
		internal static CefApp Instance { get; private set; }

		public CefApp ()
		{
			if (Instance != null)
				throw new CefRuntimeException ("Only one CefApp instance allowed");
			Instance = this;
		}

        /// <summary>
        /// Provides an opportunity to view and/or modify command-line arguments before
        /// processing by CEF and Chromium. The |processType| value will be NULL for
        /// the browser process. Do not keep a reference to the cef_command_line_t
        /// object passed into this function.
        /// </summary>
        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }

        /// <summary>
        /// Provides an opportunity to register custom schemes. Do not keep a reference
        /// to the |registrar| object. This method is called on the main thread for
        /// each process and the registered schemes should be the same across all
        /// processes.
        /// </summary>
        protected virtual void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
        }

        /// <summary>
        /// Returning null means no handler of that kind is used.
        /// </summary>
        protected virtual CefResourceBundleHandler GetResourceBundleHandler()
        {
            return null;
        }

        protected virtual CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return null;
        }

        protected virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }


		/// <summary>
		/// Each internal accessor calls the virtual getter on every read, so an override can return
		/// a different handler each time.
		/// </summary>
		internal CefResourceBundleHandler ResourceBundleHandler {
			get { return this.GetResourceBundleHandler (); }
		}
			
		internal CefBrowserProcessHandler BrowserProcessHandler {
			get { return this.GetBrowserProcessHandler (); }
		}
			
		internal CefRenderProcessHandler RenderProcessHandler {
			get { return this.GetRenderProcessHandler (); }
		}
    }
}
