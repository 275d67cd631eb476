// Stand-in for the program's printing helpers: there is no printing system, so setting a session's
// destination does nothing and reports no error, and there is no Objective-C runtime, so a swizzle
// (a view's page border drawing replaced while printing) leaves the method as it is.
using System;
using Foundation;

namespace MacApi.PrintCore
{
    public enum PMDestinationType : ushort
    {
        File = 2,
    }

    public static class PMPrintSessionExtensions
    {
        public static int SetDestination(this global::PrintCore.PMPrintSession session, global::PrintCore.PMPrintSettings settings, PMDestinationType destType, string destFormat, NSUrl destLocation) => 0;
    }

    /// <summary>
    /// Would put the replacement in place of the target's method for the selector; here the method
    /// stays as it is and there is no original implementation to hand back.
    /// </summary>
    public sealed class Swizzle<T> : IDisposable where T : class
    {
        public Swizzle(NSObject target, string selector, T replacement, bool isClassMethod)
        {
        }

        public Unswizzle Restore() => new Unswizzle();

        public void Dispose()
        {
        }

        public sealed class Unswizzle : IDisposable
        {
            public T Delegate { get; }

            public void Dispose()
            {
            }
        }
    }
}
