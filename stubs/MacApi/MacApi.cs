// Stand-in for the program's macOS P/Invoke helpers. Posix.LibC.exit is the C library's own exit; the
// message sends go to the stand-in object with that handle through the ObjCRuntime stand-in's dispatch,
// as there is no Objective-C runtime.
using System;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace MacApi
{
    public static class Posix
    {
        public static class LibC
        {
            [DllImport("libc")]
            public static extern void exit(int status);
        }
    }

    public static class LibObjc
    {
        public static void void_objc_msgSend_Int(IntPtr receiver, IntPtr selector, int arg1) => Runtime.Send(Runtime.GetNSObject(receiver), Selector.GetName(selector), arg1);

        public static void void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.Send(Runtime.GetNSObject(receiver), Selector.GetName(selector), arg1);
    }
}
