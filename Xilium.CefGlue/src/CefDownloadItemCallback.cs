namespace Xilium.CefGlue
{
    /// <summary>
    /// Callback structure used to asynchronously continue a download.
    /// </summary>
    public sealed class CefDownloadItemCallback
    {
        /// <summary>
        /// Cancel the download.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Pause the download.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Resume the download.
        /// </summary>
        public void Resume()
        {
        }
    }
}
