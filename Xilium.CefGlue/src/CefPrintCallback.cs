/*
 * Base class that receives a print result; BeginInvoke queues HandlePrintFinished on the AppKit
 * main thread and returns at once, so OnPrintFinished runs later on that thread.
 */
namespace Xilium.CefGlue
{
    /// <summary>
    /// Callback for asynchronous continuation of cef_print_job::StartJob()
    /// </summary>
    public abstract class CefPrintCallback
    {
        protected abstract void OnPrintFinished(bool ok);

        internal void HandlePrintFinished(bool ok)
        {
            OnPrintFinished(ok);
        }

		internal void BeginInvoke(bool ok)
		{
            AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(delegate
            {
                HandlePrintFinished(ok);
            });
		}
    }
}
