namespace Xilium.CefGlue
{
    /// <summary>
    /// Interface to implement for receiving cookie deletion events. The methods of
	/// this class will be called on the IO thread.
    /// </summary>
    public abstract class CefDeleteCookiesCallback
    {
        /// <summary>
        /// Method that will be called upon completion. |numDeleted| will be the number of
        /// cookies that were deleted or -1 if unknown.
        /// </summary>
        protected abstract void OnComplete(int numDeleted);
    }
}
