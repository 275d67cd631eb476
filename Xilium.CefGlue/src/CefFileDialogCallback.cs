/*
 * Offers Continue and Cancel for a file dialog along with disposal. Dispose sets a private flag
 * only on its first call, and later calls change nothing.
 */
using System;

namespace Xilium.CefGlue
{
    public sealed class CefFileDialogCallback : IDisposable
    {
        public void Continue(int selectedAcceptFilter, string[] filePaths)
        {
        }

        public void Cancel()
        {
        }

        #region IDisposable

        private bool disposedValue = false;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
