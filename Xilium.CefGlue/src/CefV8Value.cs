namespace Xilium.CefGlue
{
    using System;
    using System.Collections.Generic;
    using Foundation;
    using WebKit;

    /// <summary>
    /// A script value. Plain values (bool, int, uint, double, string) are held here; objects,
    /// arrays, dates and page functions are WebKit script objects read and written through an
    /// accessor; functions made with CreateFunction run a managed handler.
    /// </summary>
    public sealed class CefV8Value : IDisposable
    {
        private static readonly NSString lengthKey = new NSString("length");

        private object value;
        private bool undefined;
        internal WebScriptObject webScriptObject;
        internal CefV8Accessor accessor;
        internal CefV8Handler handler;
        internal CefFrame frame;

        /// <summary>
        /// The function name for user functions, or the property name a page value was read under.
        /// </summary>
        internal string functionName;

        private CefV8Value()
        {
        }

        /// <summary>
        /// The global (window) object of the frame. Functions set on it are put on the page through
        /// the frame's stub.
        /// </summary>
        internal static CefV8Value Create(CefFrame frame)
        {
            var window = frame.frame.WindowObject;
            return new CefV8Value { webScriptObject = window, accessor = new CefV8WebScriptObjectAccessor(window), frame = frame };
        }

        /// <summary>
        /// Converts a value WebKit gave for the script world. Numbers read as bool when WebKit made
        /// them from a script boolean, as int or uint when whole and in range, else as double.
        /// </summary>
        internal static CefV8Value FromNSObject(WebScriptObject owner, NSObject value)
        {
            switch (value)
            {
                case null:
                    return new CefV8Value();
                case NSNumber n:
                    if (n.ObjCType == "c" || n.ObjCType == "B")
                        return new CefV8Value { value = n.BoolValue };
                    var d = n.DoubleValue;
                    if (d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue)
                        return new CefV8Value { value = (int)d };
                    if (d == Math.Floor(d) && d >= 0 && d <= uint.MaxValue)
                        return new CefV8Value { value = (uint)d };
                    return new CefV8Value { value = d };
                case WebScriptObject o:
                    return new CefV8Value { webScriptObject = o, accessor = new CefV8WebScriptObjectAccessor(o) };
                default:
                    return new CefV8Value { value = value.ToString() };
            }
        }

        public static CefV8Value CreateUndefined() { return new CefV8Value { undefined = true }; }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            return new CefV8Value { functionName = name, handler = handler };
        }

        public bool IsUndefined => undefined;
        public bool IsNull => !undefined && value == null && webScriptObject == null && handler == null;
        public bool IsBool => value is bool;
        public bool IsInt => value is int;
        public bool IsUInt => value is uint || (value is int i && i >= 0);
        public bool IsDouble => value is double || value is int || value is uint;
        public bool IsString => value is string;
        public bool IsObject => webScriptObject != null || handler != null;
        public bool IsArray => webScriptObject != null && PageTest("Array.isArray(o)");
        public bool IsDate => webScriptObject != null && PageTest("o instanceof Date");
        public bool IsFunction => handler != null || (webScriptObject != null && PageTest("typeof o == 'function'"));

        /// <summary>
        /// True for functions made with CreateFunction, whose calls run a managed handler.
        /// </summary>
        public bool IsUserCreated => handler != null;

        public bool GetBoolValue() { return value is bool b && b; }
        public int GetIntValue() { return value is int i ? i : value is uint u ? (int)u : (int)GetDoubleValue(); }
        public uint GetUIntValue() { return value is uint u ? u : value is int i ? (uint)i : (uint)GetDoubleValue(); }
        public double GetDoubleValue() { return value is double d ? d : value is int i ? i : value is uint u ? u : 0; }
        public string GetStringValue() { return value as string; }
        public string GetFunctionName() { return functionName; }

        /// <summary>
        /// Milliseconds since 1970 from the page date's getTime(), as local time.
        /// </summary>
        public DateTime GetDateValue()
        {
            var time = webScriptObject?.CallWebScriptMethod("getTime", new NSObject[0]) as NSNumber;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time?.DoubleValue ?? 0).ToLocalTime();
        }

        /// <summary>
        /// Property names of a page object in script order (indexes for an array).
        /// </summary>
        public string[] GetKeys()
        {
            var keys = new List<string>();
            var array = PageCall("Object.keys(o)") as WebScriptObject;
            var length = (array?.ValueForKey(lengthKey) as NSNumber)?.Int32Value ?? 0;
            for (int i = 0; i < length; i++)
                keys.Add(array.WebScriptValueAtIndex(i)?.ToString());
            return keys.ToArray();
        }

        public int GetArrayLength()
        {
            return (webScriptObject?.ValueForKey(lengthKey) as NSNumber)?.Int32Value ?? 0;
        }

        public CefV8Value GetValue(string key)
        {
            if (accessor == null)
                return CreateUndefined();
            if (!accessor.get(key, this, out var result, out var exception))
                CefUtility.WriteLine("CefV8Value.GetValue(" + key + ") failed: " + exception);
            return result ?? CreateUndefined();
        }

        public CefV8Value GetValue(int index)
        {
            return GetValue(index.ToString());
        }

        /// <summary>
        /// A user function set on a frame's global object becomes a page function of its own name;
        /// any other value is written to the page object.
        /// </summary>
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            if (frame != null && value.handler != null)
            {
                frame.RegisterFunctionHandler(value);
                return true;
            }
            return accessor != null && accessor.set(key, this, value, out _);
        }

        /// <summary>
        /// Calls a user function's handler, or a page function as a method of the object it was
        /// read from.
        /// </summary>
        public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            if (handler != null)
            {
                handler.execute(functionName, obj, arguments, out var returnValue, out var exception);
                CefUtility.WriteLineIf(exception != null, "CefV8Value.ExecuteFunction(" + functionName + "): " + exception);
                return returnValue ?? CreateUndefined();
            }
            var args = new NSObject[arguments.Length];
            for (int i = 0; i < args.Length; i++)
                args[i] = arguments[i].ToNSObject();
            var target = obj?.webScriptObject;
            return FromNSObject(target, target?.CallWebScriptMethod(functionName, args));
        }

        /// <summary>
        /// The value as WebKit takes it into the script world. Undefined, null and user functions
        /// give null.
        /// </summary>
        internal NSObject ToNSObject()
        {
            switch (value)
            {
                case bool b: return NSNumber.FromBoolean(b);
                case int i: return NSNumber.FromInt32(i);
                case uint u: return NSNumber.FromUInt32(u);
                case double d: return NSNumber.FromDouble(d);
                case string s: return new NSString(s);
            }
            return webScriptObject;
        }

        /// <summary>
        /// Runs a script expression over this page object, bound to o, in the page.
        /// </summary>
        private NSObject PageCall(string expression)
        {
            var document = webScriptObject?.EvaluateWebScript("document.v8Test__ = function(o) { return " + expression + "; }; document;") as WebScriptObject;
            return document?.CallWebScriptMethod("v8Test__", new NSObject[] { webScriptObject });
        }

        private bool PageTest(string expression)
        {
            return (PageCall(expression) as NSNumber)?.BoolValue ?? false;
        }

        public void Dispose()
        {
        }
    }
}
