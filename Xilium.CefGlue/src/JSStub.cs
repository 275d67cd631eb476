namespace Xilium.CefGlue
{
    using System;
    using System.Collections.Generic;
    using Foundation;
    using WebKit;

    /// <summary>
    /// The object a frame puts on its page window (as __cefFrameStub). Each registered user
    /// function gets a page function of its name that passes its name and arguments to Invoke, which
    /// runs the function's handler with the window as this.
    /// </summary>
    [Register("JSStub")]
    public class JSStub : NSObject
    {
        const string InvokeSelector = "invoke:arguments:";

        readonly CefFrame frame;
        readonly string name;
        readonly Dictionary<string, CefV8Value> wrappers = new Dictionary<string, CefV8Value>();
        WebScriptObject windowObject;

        internal JSStub(CefFrame frame, string name)
        {
            this.frame = frame;
            this.name = name;
        }

        /// <summary>
        /// Defines the page functions of the wrappers added so far; later ones are defined as they
        /// are added.
        /// </summary>
        internal void Initialize(WebScriptObject windowObject)
        {
            this.windowObject = windowObject;
            foreach (var functionName in wrappers.Keys)
                Define(functionName);
        }

        internal void AddWrapper(CefV8Value function)
        {
            wrappers[function.functionName] = function;
            if (windowObject != null)
                Define(function.functionName);
        }

        internal void RemoveWrapper(CefV8Value function)
        {
            if (wrappers.Remove(function.functionName))
                windowObject?.EvaluateWebScript("delete window['" + function.functionName + "'];");
        }

        void Define(string function)
        {
            windowObject.EvaluateWebScript("window['" + function + "'] = function() { return " + name + ".invoke('" + function + "', arguments); };");
        }

        /// <summary>
        /// Called from the page. Returns the handler's return value, or null for an unknown name or
        /// a failed call.
        /// </summary>
        [Export(InvokeSelector)]
        public NSObject Invoke(NSString function, WebScriptObject arguments)
        {
            CefUtility.WriteLine("JSStub.Invoke(" + function + ", " + CefUtility.PrintValues(arguments) + ")");
            if (!wrappers.TryGetValue(function.ToString(), out var wrapper))
                return null;

            var length = (arguments?.ValueForKey(new NSString("length")) as NSNumber)?.Int32Value ?? 0;
            var args = new CefV8Value[length];
            for (int i = 0; i < length; i++)
                args[i] = CefV8Value.FromNSObject(arguments, arguments.WebScriptValueAtIndex(i));

            try
            {
                if (wrapper.handler.execute(wrapper.functionName, frame.GlobalValue, args, out var returnValue, out var exception))
                {
                    CefUtility.WriteLineIf(exception != null, "JSStub.Invoke(" + function + ") exception: " + exception);
                    return exception == null ? returnValue?.ToNSObject() : null;
                }
            }
            catch (Exception ex)
            {
                CefUtility.WriteLine("JSStub.Invoke(" + function + ") failed: " + ex);
            }
            return null;
        }
    }
}
