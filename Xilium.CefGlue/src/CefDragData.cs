/*
 * Represents drag data as a disposable type; disposing only sets a private flag, so repeated
 * Dispose calls change nothing.
 */
using System;

namespace Xilium.CefGlue
{
    public sealed class CefDragData : IDisposable
    {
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
