namespace Xilium.CefGlue
{
    using System;

    /// <summary>
    /// The script context of one frame, over the frame's WebKit window object. A new one is made
    /// each time the page gets a new script context.
    /// </summary>
    public sealed class CefV8Context : IDisposable
    {
        internal CefFrame frame;

        internal CefV8Context(CefFrame frame)
        {
            this.frame = frame;
        }

        public CefFrame GetFrame() { return frame; }

        public CefV8Value GetGlobal() { return frame.GlobalValue; }

        /// <summary>
        /// Evaluates the code in the frame's window. Fails with an exception only when the frame has
        /// no window object; WebKit reports script errors as an undefined result.
        /// </summary>
        public bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            var window = frame.frame.WindowObject;
            if (window == null)
            {
                returnValue = null;
                exception = new CefV8Exception();
                return false;
            }
            returnValue = CefV8Value.FromNSObject(window, window.EvaluateWebScript(code));
            CefUtility.WriteLine("CefV8Context.TryEval: " + CefUtility.LeftCondensed(code, 255) + " Result: " + CefUtility.ToString(returnValue));
            exception = null;
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads and writes the properties of an object for script.
    /// </summary>
    public abstract class CefV8Accessor
    {
        protected abstract bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception);

        protected abstract bool Set(string name, CefV8Value obj, CefV8Value value, out string exception);

        internal bool get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            return Get(name, obj, out returnValue, out exception);
        }

        internal bool set(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            return Set(name, obj, value, out exception);
        }
    }

    /// <summary>
    /// Runs the calls of a function made with CefV8Value.CreateFunction.
    /// </summary>
    public abstract class CefV8Handler
    {
        /// <summary>
        /// Return true when the call was handled; set exception to make the call throw in the page.
        /// </summary>
        protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);

        internal bool execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            return Execute(name, obj, arguments, out returnValue, out exception);
        }
    }

    public sealed class CefV8Exception
    {
    }

    public sealed class CefV8StackTrace
    {
    }
}
