/*
 * Connects a CefWebBrowser to the browser's callbacks. The constructor builds one life-span, one
 * load and one display handler, each holding the same control, and the getters hand those out.
 * Creation comes back through OnAfterCreated, where the control takes the browser and shows its
 * view. Load and title callbacks become the control's events, and process messages go to its
 * overridable hook.
 */
namespace Xilium.CefGlue.WindowsForms
{
    /// <summary>
    /// Client of a <see cref="CefWebBrowser"/>: its life-span, load and display handlers and the
    /// process messages report to the control.
    /// </summary>
    public class CefWebClient : CefClient
    {
        private readonly CefWebBrowser core;
        private readonly CefLifeSpanHandler lifeSpanHandler;
        private readonly CefLoadHandler loadHandler;
        private readonly CefDisplayHandler displayHandler;

        /// <summary>
        /// CefWebBrowser.CreateWebClient builds this before the browser exists, so every handler is
        /// ready before the first callback arrives.
        /// </summary>
        public CefWebClient(CefWebBrowser core)
        {
            this.core = core;
            lifeSpanHandler = new WebLifeSpanHandler(core);
            loadHandler = new WebLoadHandler(core);
            displayHandler = new WebDisplayHandler(core);
        }

        /// <summary>
        /// Each getter returns the instance made in the constructor, never a new one.
        /// </summary>
        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return lifeSpanHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            return loadHandler;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            return displayHandler;
        }

        /// <summary>
        /// Every message is reported as handled by returning true, whichever process sent it; the
        /// control's hook receives only the message.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            core.OnProcessMessageReceived(message);
            return true;
        }

        private sealed class WebLifeSpanHandler : CefLifeSpanHandler
        {
            private readonly CefWebBrowser core;

            public WebLifeSpanHandler(CefWebBrowser core)
            {
                this.core = core;
            }

            /// <summary>
            /// From here the control keeps the browser, or closes it at once if the control was
            /// already disposed.
            /// </summary>
            protected override void OnAfterCreated(CefBrowser browser)
            {
                core.OnBrowserAfterCreated(browser);
            }
        }

        private sealed class WebLoadHandler : CefLoadHandler
        {
            private readonly CefWebBrowser core;

            public WebLoadHandler(CefWebBrowser core)
            {
                this.core = core;
            }

            protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
            {
                core.OnLoadStart(frame);
            }

            /// <summary>
            /// Only the frame reaches the control's LoadEnd event; the HTTP status code goes no
            /// further.
            /// </summary>
            protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
            {
                core.OnLoadEnd(frame);
            }
        }

        private sealed class WebDisplayHandler : CefDisplayHandler
        {
            private readonly CefWebBrowser core;

            public WebDisplayHandler(CefWebBrowser core)
            {
                this.core = core;
            }

            protected override void OnTitleChange(CefBrowser browser, string title)
            {
                core.OnTitleChanged(title);
            }
        }
    }
}
