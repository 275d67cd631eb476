/*
 * Wraps an internal ICefCallback so public code can resume or abandon a pending operation:
 * Continue and Cancel forward directly to the wrapped object. Dispose only sets a private flag, so
 * calling it repeatedly has no further effect.
 */
using System;

namespace Xilium.CefGlue
{
    public sealed class CefCallback : IDisposable
    {
        private ICefCallback imp;

        internal CefCallback(ICefCallback imp)
        {
            this.imp = imp;
        }

        public void Continue()
        {
            imp.Continue();
        }

        public void Cancel()
        {
            imp.Cancel();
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
