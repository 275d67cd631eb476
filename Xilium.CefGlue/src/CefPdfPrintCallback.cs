/*
 * Base class that receives the result of a PDF print: HandlePdfPrintFinished calls the override,
 * and any exception it throws is caught and reduced to a fixed console line without the
 * exception's details.
 */
namespace Xilium.CefGlue
{
    using System;

    /// <summary>
    /// Callback for asynchronous continuation of CefBrowserHost::PrintToPdf.
    /// </summary>
    public abstract class CefPdfPrintCallback
    {
        protected abstract void OnPdfPrintFinished(string path, bool ok);

        internal void HandlePdfPrintFinished(string path, bool ok)
        {
            try
            {
                OnPdfPrintFinished(path, ok);
            }
            catch
            {
                Console.WriteLine("Failed HandlePdfPrintFinished()");
            }
        }
    }
}
