namespace Xilium.CefGlue
{
    /// <summary>
    /// Interface to implement to be notified when asynchronous DOM is available.
    /// </summary>
    public abstract class CefDomVisitor
    {
        /// <summary>
        /// Method executed for visitng the DOM. The document object passed to this method
        /// represents a snapshot of the DOM at the time this method is executed. DOM
        /// objects are only valid for the scope of this method. Do not keep references to
        /// or attempt to access any DOM objects outside the scope of this method.
        /// </summary>
        protected abstract void Visit(CefDomDocument document);
    }
}
