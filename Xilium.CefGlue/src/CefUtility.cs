/*
 * Provides static helpers for the Mac WebKit bridge. They map WebKit navigation types to CEF
 * navigation and transition types and turn CEF, V8 and WebScript values into short readable
 * strings. They also log to the console or to a temp-folder file and read script properties
 * through helper functions injected into the page. The string helpers share LeftCondensed, which
 * collapses whitespace and cuts each item to a length limit. WriteLine uses the trimmer regex as
 * its lock object.
 */
namespace Xilium.CefGlue
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Diagnostics;
    using System.Reflection;
    using Foundation;

    internal static class CefUtility
    {
        public static bool ShouldWriteToConsole { get; set; }
        public static bool ShouldWriteToLogFile { get; set; }
        public static readonly Regex trimmer = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// A process-wide counter shared by all ToIdentifier calls.
        /// </summary>
        public static long requestCounter = 0;
        /// <summary>
        /// The result depends only on the counter, not on the request: the first call gives 1 and
        /// the next gives 2.
        /// </summary>
        public static NSObject ToIdentifier(this NSUrlRequest request) {
            return new NSNumber(++requestCounter);
        }

        public static readonly NSString WebActionNavigationTypeKey = new NSString("WebActionNavigationTypeKey");
        private static readonly NSString lengthKey = new NSString("length");

        public static WebKit.WebNavigationType GetNavigationType(this WebKit.WebNavigationPolicyEventArgs e)
        {
            NSObject value;
            // Gives Other when the key is absent or its value is not an NSNumber.
            if (e.ActionInformation.TryGetValue(CefUtility.WebActionNavigationTypeKey, out value) && (value is NSNumber))
                return (WebKit.WebNavigationType) (value as NSNumber).Int32Value;
            return WebKit.WebNavigationType.Other;
        }

        public static CefNavigationType GetCefNavigationType(this WebKit.WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefNavigationType();
        }

        public static CefTransitionType GetCefTransitionType(this WebKit.WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefTransitionType();
        }

        public static CefNavigationType ToCefNavigationType(this WebKit.WebNavigationType type)
        {
            switch(type) {
                case WebKit.WebNavigationType.LinkClicked:
                    return CefNavigationType.LinkClicked;
                case WebKit.WebNavigationType.FormSubmitted:
                    return CefNavigationType.FormSubmitted;
                case WebKit.WebNavigationType.BackForward:
                    return CefNavigationType.BackForward;
                case WebKit.WebNavigationType.Reload:
                    return CefNavigationType.Reload;
                case WebKit.WebNavigationType.FormResubmitted:
                    return CefNavigationType.FormResubmitted;
                case WebKit.WebNavigationType.Other:
                    return CefNavigationType.Other;
            }
            // Any value not listed falls back to Other.
            return CefNavigationType.Other;
        }

        public static CefTransitionType ToCefTransitionType(this WebKit.WebNavigationType type)
        {
            // Link is always set, so LinkClicked gives just Link, while Other gives Link |
            // Explicit and FormResubmitted gives Link | FormSubmit | Reload.
            var result = CefTransitionType.Link;
            switch(type) {
                case WebKit.WebNavigationType.LinkClicked   : result |= CefTransitionType.Link;
                    break;
                case WebKit.WebNavigationType.FormSubmitted : result |= CefTransitionType.FormSubmit;
                    break;
                case WebKit.WebNavigationType.BackForward   : result |= CefTransitionType.ForwardBackFlag;
                    break;
                case WebKit.WebNavigationType.Reload        : result |= CefTransitionType.Reload;
                    break;
                case WebKit.WebNavigationType.FormResubmitted : result |= CefTransitionType.FormSubmit | CefTransitionType.Reload;
                    break;
                case WebKit.WebNavigationType.Other         : result |= CefTransitionType.Explicit;
                    break;
            }
            return result;
        }

        public static string LeftCondensed (string s, int l = 255)
        {
            // Each run of whitespace becomes one space, and null becomes an empty string.
            s = s == null ? "" : trimmer.Replace (s, " ");
            // For example, "a\n\n b" with l = 2 becomes "a b" (length 3), which is cut to "a "
            // with "..." appended.
            return s.Substring (0, Math.Min (s.Length, l)) + (s.Length > l ? "..." : "");
        }

        /// <summary>
        /// Calls to this method are removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void NotImplemented (MethodBase method) 
        {
        }

        public static string ToString(CefProcessMessage m) 
        {
            var sb = new StringBuilder();
            // The doubled braces are format escapes, giving output such as "{ Name=x, Args=[1,
            // true] }".
            sb.AppendFormat("{{ Name={0}, Args=[", m.Name);
            for (int i=0; i<m.Arguments.Count; i++) {
                sb.Append(LeftCondensed(ToString(m.Arguments.GetValue(i)), 64));
                if (i != m.Arguments.Count - 1)
                    sb.Append(", ");
            }
            sb.Append("] }");
            return sb.ToString();
        }

        public static string ToString(CefValue v) 
        {
            var valueType = v.GetValueType();
            switch (valueType) {
                case CefValueType.Bool:
                    return v.GetBool().ToString();
                case CefValueType.Int :
                    return v.GetInt().ToString();
                case CefValueType.Double :
                    return v.GetDouble().ToString();
                case CefValueType.String :
                    return v.GetString();
                default :
                    // Any other value type prints as its type name.
                    return v.GetValueType().ToString();
            }
        }

        public static string ToString(CefV8Value v)
        {
            // The checks run in order and the first that matches wins, so strings, tested last,
            // are the only values put in quotes.
            if (v.IsBool)
                return v.GetBoolValue().ToString();
            if (v.IsArray)
                return PrintArray(v, 64);
            if (v.IsDate) 
                return v.GetDateValue().ToString("yyyy-MM-dd HH:mm:ss");
            if (v.IsDouble) 
                return v.GetDoubleValue().ToString();
            if (v.IsFunction)
                return v.GetFunctionName() + "()";
            if (v.IsInt)
                return v.GetIntValue().ToString();
            if (v.IsNull) 
                return "null";
            if (v.IsUndefined) 
                return "undefined";
            if (v.IsUInt)
                return v.GetUIntValue().ToString();
            if (v.IsUserCreated)
                return "<user created>";
            if (v.IsString)
                return "\"" + v.GetStringValue() + "\"";
            return "unknown";
        }

        public static string PrintValues(WebKit.WebScriptObject a, int maxChars = 64)
        {
            var builder = new StringBuilder("[");
            // Without a numeric "length" property, including when a is null, the result is "[]".
            var lengthValue = (a != null ? a.ValueForKey(lengthKey) : null) as NSNumber;
            if (lengthValue != null)
            {
                var length = lengthValue.Int32Value;
                for (int i=0; i<length; i++) {
                    builder.Append(LeftCondensed(a.WebScriptValueAtIndex(i)?.ToString() ?? string.Empty, maxChars));
                    if (i != length - 1)
                        builder.Append(", ");
                }
            }
            builder.Append("]");
            return builder.ToString();
        }

        public static string PrintArray (CefV8Value a, int maxChars = 64)
        {
            string comma = "";
            var builder = new StringBuilder("[");
            // Elements are joined by "," with no space, unlike the other printers, which use ", ".
            foreach (var key in a.GetKeys()) {
                builder.Append(comma);
                comma = ",";
                var value = a.GetValue(key);
                builder.Append(LeftCondensed(ToString(value), maxChars));
            }
            builder.Append("]");
            return builder.ToString();
        }

        public static string ToString(CefV8Value[] a)
        {
            var builder = new StringBuilder("[");
            for (int i=0; i<a.Length; i++) {
                builder.Append(LeftCondensed(ToString(a[i]), 64));
                if (i != a.Length - 1)
                    builder.Append(", ");
            }
            builder.Append("]");
            return builder.ToString();
        }

        public static string ToString(object[] a)
        {
            var builder = new StringBuilder("[");
            for (int i=0; i<a.Length; i++) {
                builder.Append(LeftCondensed(a[i]?.ToString(), 64));
                if (i != a.Length - 1)
                    builder.Append(", ");
            }
            builder.Append("]");
            return builder.ToString();
        }

        /// <summary>
        /// Chosen lazily on the first file write, then kept for the rest of the process.
        /// </summary>
        static string logPath;

        public static void WriteLine (string line)
        {
            if (ShouldWriteToConsole) {
                Console.WriteLine(line);
            }
            if (ShouldWriteToLogFile) {
                // The lock guards both the one-time choice of path and the appends, so lines from
                // different threads are not interleaved.
                lock (trimmer) {
                    if (logPath == null) {
                        // Path.GetTempFileName also creates an empty file; only its name and
                        // folder are reused for the log.
                        string tempFilePath = Path.GetTempFileName();
                        string tempFileName = Path.GetFileName (tempFilePath);
                        int tempPathLen = tempFilePath.Length - tempFileName.Length;
                        // The prefix is placed before the temp file name, in the same folder, and
                        // ".txt" is appended. For example, "/tmp/tmpA1.tmp" becomes
                        // "/tmp/zaltavik-tmpA1.tmp.txt". The path is chosen once per process.
                        logPath = tempFilePath.Substring(0, tempPathLen) + "zaltavik-" + tempFilePath.Substring(tempPathLen) + ".txt";
                        Console.WriteLine ("CefUtility - creating log file: \"" + logPath + "\"");
                    }
                    // The file is opened and closed for every line.
                    using(var w = File.AppendText (logPath)) {
                        w.WriteLine (line);
                    }
                }
            }
        }

        public static void WriteLineIf (bool condition, string line)
        {
            if (condition) {
                WriteLine(line);
            }
        }

        public static NSObject ValueForKey(WebKit.WebScriptObject wso, string key)
        {
            // Installs getVal__ on the page's document and evaluates to the document, then calls
            // the helper with the object and key. If evaluation does not give a WebScriptObject,
            // plain ValueForKey is used instead.
            var v = wso.EvaluateWebScript("document.getVal__ = function(instance,key) {{ return instance[key]; }}; document;") as WebKit.WebScriptObject;
            if (v != null)
                return v.CallWebScriptMethod ("getVal__", new NSObject[] { wso, new NSString (key) });
            return wso.ValueForKey (new NSString (key));
        }

        public static string ValueTypeForKey(WebKit.WebScriptObject wso, string key) 
        {
            var v = wso.EvaluateWebScript("document.typeOf__ = function(instance,key) {{ return typeof instance[key]; }}; document;") as WebKit.WebScriptObject;
            // Returns the script's typeof string, or "undefined" when the helper could not be
            // installed.
            return v == null ? "undefined" : v.CallWebScriptMethod ("typeOf__", new NSObject[] { wso, new NSString (key) }).ToString();
        }

        public static AppKit.NSMenuItem[] ToNSMenuItems(this CefMenuModel self)
        {
            // Items keep their order, and each becomes a menu item carrying its label and
            // represented object.
            var ns_items = new System.Collections.Generic.List<AppKit.NSMenuItem>(self.items.Count);
            foreach (var item in self.items) {
                ns_items.Add (item.ToNSMenuItem());
            }
            return ns_items.ToArray();
        }

        public static AppKit.NSMenuItem ToNSMenuItem(this MenuItem self)
        {
            return new AppKit.NSMenuItem (self.label) { RepresentedObject = self.representedObject };
        }

        // Looks up the request through its selector instead of calling WebDataSource.Request directly.
        internal static NSUrlRequest GetRequestSafe(this WebKit.WebDataSource webDataSource) {
            var requestSel = ObjCRuntime.Selector.GetHandle ("request");
            var request = ObjCRuntime.Runtime.GetNSObject (ObjCRuntime.Messaging.IntPtr_objc_msgSend(webDataSource.Handle, requestSel));
            return request as NSUrlRequest;
        }
    }
}
