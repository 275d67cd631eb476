/*
 * Holds the plain option and value types that browser creation and the handlers take.
 * CefWebBrowser passes CefBrowserSettings and CefWindowInfo to CefBrowserHost.CreateBrowser, and
 * it obtains CefWindowInfo only through Create. Cookies and PDF print settings are simple property
 * bags, and DateTimeUtility formats dates.
 */
namespace Xilium.CefGlue
{
    using System;

    /// <summary>
    /// Zero or an empty value leaves WebKit's own default.
    /// </summary>
    public sealed class CefBrowserSettings
    {
        public int DefaultFontSize { get; set; }
        public int DefaultFixedFontSize { get; set; }
        public string StandardFontFamily { get; set; }
        public string FixedFontFamily { get; set; }
        public string DefaultEncoding { get; set; }
    }

    public sealed class CefWindowInfo
    {
        /// <summary>
        /// The private constructor leaves Create as the only way to get an instance from outside
        /// this class.
        /// </summary>
        private CefWindowInfo()
        {
        }

        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }
    }

    public sealed class CefRequestContext
    {
    }

    public sealed class CefCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public sealed class CefPdfPrintSettings
    {
        public bool Landscape { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
    }

    public sealed class CefPopupFeatures
    {
    }

    public struct CefMouseEvent
    {
    }

    public struct CefKeyEvent
    {
    }

    public struct CefPoint
    {
    }

    public struct CefRange
    {
    }

    public struct CefRectangle
    {
    }

    public sealed class CefDraggableRegion
    {
    }

    public sealed class CefCommandLine
    {
    }

    public sealed class CefSchemeRegistrar
    {
    }

    public abstract class CefResourceBundleHandler
    {
    }

    public abstract class CefSpellCheckHandler
    {
    }

    public abstract class CefTouchActionHandler
    {
    }

    public abstract class CefRunFileDialogCallback
    {
    }

    public abstract class CefSetCookieCallback
    {
    }

    public sealed class CefJSDialogCallback
    {
    }

    public sealed class CefBeforeDownloadCallback
    {
    }

    public sealed class CefDownloadItem
    {
    }

    public sealed class CefNavigationEntry
    {
    }

    public sealed class CefDomDocument
    {
    }

    public sealed class CefDomNode
    {
    }

    internal static class DateTimeUtility
    {
        /// <summary>
        /// Formats with the current thread culture, so the same date and format can give different
        /// text on different machines; for example, "yyyy-MM-dd" gives the year, month and day
        /// joined by hyphens.
        /// </summary>
        public static string ToString(DateTime value, string format)
        {
            return value.ToString(format);
        }
    }
}
