namespace Xilium.CefGlue
{
    /// <summary>
    /// Interface to implement for visiting navigation entries. The methods of this
    /// class will be called on the UI thread.
    /// </summary>
    public abstract class CefNavigationEntryVisitor
    {
        /// <summary>
        /// Method that will be executed. Do not keep a reference to |entry| outside of
        /// this method. |current| will be true if this is the current navigation entry,
        /// |index| will be the 0-based index of this navigation entry, and |total|
        /// will be the total number of navigation entries. Set |deleteEntry| to true
        /// to delete this entry. Return true to continue visiting entries and false to
        /// stop. It is safe to destroy |browser| and any associated objects during
        /// visitation.
        /// </summary>
        protected abstract bool Visit(CefNavigationEntry entry, bool current, int index, int total);
    }
}
