using System;
using System.Windows.Forms;
using HtmlEditorControl;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;

namespace MailClient
{
    /// <summary>
    /// Starts the browser runtime, shows the main window with the editor until it is closed, then
    /// shuts the runtime down.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CefRuntime.Initialize(new CefMainArgs(args), new CefSettings(), new MailClientCefApp(), IntPtr.Zero);
            using (var form = new Form { Text = "Mail Client", Width = 800, Height = 600 })
            {
                form.Controls.Add(new HtmlEditorBrowser { Dock = DockStyle.Fill });
                Application.Run(form);
            }
            CefRuntime.Shutdown();
            return 0;
        }
    }
}
