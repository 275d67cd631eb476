using System;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;

namespace MailClient.Tests
{
    /// <summary>
    /// Starts the runtime with the program's app once per test process, as the start does; the runtime allows one app.
    /// </summary>
    public static class TestRuntime
    {
        private static readonly object gate = new object();
        private static bool started;

        public static void Ensure()
        {
            lock (gate)
            {
                if (!started)
                {
                    CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new MailClientCefApp(), IntPtr.Zero);
                    started = true;
                }
            }
        }
    }
}
