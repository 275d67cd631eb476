/*
 * Carries the page's new title to CefWebBrowser.TitleChanged handlers; set once at construction.
 */
using System;

namespace Xilium.CefGlue.WindowsForms
{
    public sealed class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
