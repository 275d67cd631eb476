// Stand-in for the macOS ObjCRuntime binding. There is no Objective-C runtime: handles are numbers
// given out by a counter, a handle finds its managed object, and a message sent to an object runs
// the member that carries the selector in its [Export] attribute.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr>();
        static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string>();

        public Selector(string name)
        {
            Name = name;
            Handle = GetHandle(name);
        }

        public string Name { get; }

        public IntPtr Handle { get; }

        public static IntPtr GetHandle(string name)
        {
            lock (handles)
            {
                if (!handles.TryGetValue(name, out var handle))
                {
                    handles[name] = handle = Runtime.NewHandle();
                    names[handle] = name;
                }
                return handle;
            }
        }

        internal static string GetName(IntPtr handle)
        {
            lock (handles)
                return names.TryGetValue(handle, out var name) ? name : null;
        }
    }

    public static class Runtime
    {
        static long lastHandle = 0x40000000;
        static readonly Dictionary<IntPtr, WeakReference<NSObject>> objects = new Dictionary<IntPtr, WeakReference<NSObject>>();

        internal static IntPtr NewHandle() => (IntPtr)Interlocked.Increment(ref lastHandle);

        internal static void Register(NSObject obj)
        {
            lock (objects)
                objects[obj.Handle] = new WeakReference<NSObject>(obj);
        }

        public static NSObject GetNSObject(IntPtr handle)
        {
            lock (objects)
                return objects.TryGetValue(handle, out var reference) && reference.TryGetTarget(out var obj) ? obj : null;
        }

        /// <summary>
        /// The handle of a Windows Forms control stands for the control's native view, as on macOS.
        /// </summary>
        public static T GetNSObject<T>(IntPtr handle) where T : NSObject
        {
            lock (objects)
                return (GetNSObject(handle) ?? (Control.FromHandle(handle) != null ? new NSView(handle) : null)) as T;
        }

        internal static MemberInfo FindExport(Type type, string selector)
        {
            for (; type != null; type = type.BaseType)
                foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if ((member is MethodInfo || member is PropertyInfo) && member.GetCustomAttribute<ExportAttribute>(false)?.Selector == selector)
                        return member;
            return null;
        }

        /// <summary>
        /// Sends a message: a nil receiver answers null; handles among the arguments become the objects,
        /// selectors, flags or numbers the member takes.
        /// </summary>
        internal static object Send(NSObject receiver, string selector, params object[] args)
        {
            if (receiver == null)
                return null;
            // A selector that no member exports throws InvalidOperationException in this stub,
            // whereas Objective-C raises NSInvalidArgumentException for an unrecognized selector.
            var member = FindExport(receiver.GetType(), selector) ?? throw new InvalidOperationException("unrecognized selector sent to instance: " + selector);
            var method = member as MethodInfo ?? ((PropertyInfo)member).GetMethod;
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < values.Length; i++)
            {
                var type = parameters[i].ParameterType;
                values[i] = !(args[i] is IntPtr handle) || type == typeof(IntPtr) ? args[i]
                    : typeof(NSObject).IsAssignableFrom(type) ? GetNSObject(handle)
                    : type == typeof(Selector) ? (handle == IntPtr.Zero ? null : new Selector(Selector.GetName(handle)))
                    : type == typeof(bool) ? handle != IntPtr.Zero
                    : type.IsEnum ? Enum.ToObject(type, (long)handle)
                    : Convert.ChangeType((long)handle, type);
            }
            try
            {
                return method.Invoke(receiver, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public static class Messaging
    {
        public static IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector) => Send(receiver, selector);

        public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Send(receiver, selector, arg1, arg2);

        public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => Send(receiver, selector, arg1, arg2, arg3);

        /// <summary>
        /// A super handle is the object's own handle here; the member is looked up from the object's class.
        /// </summary>
        public static IntPtr IntPtr_objc_msgSendSuper_IntPtr_IntPtr_IntPtr(IntPtr super, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => Send(super, selector, arg1, arg2, arg3);

        static IntPtr Send(IntPtr receiver, IntPtr selector, params object[] args)
        {
            switch (Runtime.Send(Runtime.GetNSObject(receiver), Selector.GetName(selector), args))
            {
                case NSObject obj: return obj.Handle;
                case IntPtr handle: return handle;
                case bool flag: return (IntPtr)(flag ? 1 : 0);
                default: return IntPtr.Zero;
            }
        }
    }
}
