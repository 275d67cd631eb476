/*
 * Lets V8 property access read and write a WebKit WebScriptObject. Get fetches the named property
 * through CefUtility.ValueForKey and wraps it with CefV8Value.FromNSObject. Set converts the V8
 * value with ToNSObject and writes it with SetValueForKey. Both catch any exception, return its
 * text in exception and return false.
 */
namespace Xilium.CefGlue
{
    using System;
    using Foundation;
    using WebKit;

    internal class CefV8WebScriptObjectAccessor : CefV8Accessor
    {
        internal WebScriptObject webScriptObject;

        internal CefV8WebScriptObjectAccessor (WebScriptObject webScriptObject)
        {
            this.webScriptObject = webScriptObject;
        }

        protected override bool Get (string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            try
            {
                var value = CefUtility.ValueForKey(webScriptObject, name);
                returnValue = CefV8Value.FromNSObject(webScriptObject, value);
                // Records the property name on the wrapped value.
                returnValue.functionName = name;
                exception = null;
                return true;
            }
            catch(Exception e)
            {
                exception = e.ToString();
            }

            // On failure the caller gets undefined together with the exception text.
            returnValue = CefV8Value.CreateUndefined();
            return false;
        }

        protected override bool Set (string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            try
            {
                webScriptObject.SetValueForKey(value.ToNSObject(), new NSString(name));
                exception = null;
                return true;
            }
            catch(Exception e)
            {
                exception = e.ToString();
            }

            return false;
        }

        public override string ToString ()
        {
            // Shows the wrapped object's runtime type name, for example in logs.
            return string.Format ("[CefV8WebScriptObjectAccessor objType={0}]", webScriptObject.GetType().Name);
        }
    }
}
