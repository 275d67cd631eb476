namespace Xilium.CefGlue
{
    /// <summary>
    /// Generic callback structure used for asynchronous continuation.
    /// </summary>
    public abstract class CefCompletionCallback
    {
        /// <summary>
        /// Method that will be called once the task is complete.
        /// </summary>
        protected abstract void OnComplete();
    }
}
