/*
 * Carries the frame whose load started to CefWebBrowser.LoadStarted handlers; set once at
 * construction.
 */
using System;

namespace Xilium.CefGlue.WindowsForms
{
    public sealed class LoadStartEventArgs : EventArgs
    {
        public LoadStartEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }
}
