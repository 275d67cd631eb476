/*
 * Carries the frame whose load finished to CefWebBrowser.LoadEnd handlers; set once at
 * construction.
 */
using System;

namespace Xilium.CefGlue.WindowsForms
{
    public sealed class LoadEndEventArgs : EventArgs
    {
        public LoadEndEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }
}
