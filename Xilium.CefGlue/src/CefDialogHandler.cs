namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle dialog events. The methods of this class
    /// will be called on the browser process UI thread.
    /// </summary>
    public abstract class CefDialogHandler
    {
        /// <summary>
        /// Called to run a file chooser dialog. |mode| represents the type of dialog
        /// to display. |title| to the title to be used for the dialog and may be NULL
        /// to show the default title ("Open" or "Save" depending on the mode).
        /// |default_file_path| is the path with optional directory and/or file name
        /// component that will be initially selected in the dialog. |accept_filters|
        /// are used to restrict the selectable file types and may any combination of
        /// (a) valid lower-cased MIME types (e.g. "text/*" or "image/*"),
        /// (b) individual file extensions (e.g. ".txt" or ".png"), or
        /// (c) combined description and file extension delimited using "|" and ";"
        /// (e.g. "Image Types|.png;.gif;.jpg").
        /// |selected_accept_filter| is the 0-based index of the filter that will be
        /// selected by default. To display a custom dialog return true and execute
        /// |callback| either inline or at a later time. To display the default dialog
        /// return false.
        /// </summary>
        protected virtual bool OnFileDialog(CefBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefFileDialogCallback callback)
        {
            // False shows the default file dialog. A true return requires the callback to be run
            // later, or the dialog request never completes.
            return false;
        }
    }
}
