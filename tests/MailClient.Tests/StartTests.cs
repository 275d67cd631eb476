/*
 * Tests the program's start by launching MailClient.App.exe under mono as a child process, then
 * watching it through Xlib. The first test polls the X server's window tree for the titled window,
 * sends it a delete request and expects exit code zero. The second test strips DISPLAY and expects
 * a non-zero exit. The other tests call GetOpt, GetOptArray and GetOptIntArray on plain string
 * arrays. The nested X11 class opens its own display connection for each search or close and
 * closes it before returning, so it keeps no state between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using MailClient.App;
using Xunit;

namespace MailClient.Tests
{
    /// <summary>
    /// The start of MailClient.App: the program runs as its own process (it ends with libc's exit), and is
    /// closed the way a window manager closes a window, with WM_DELETE_WINDOW.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The program is looked for in the test run's base directory, so the app's exe has to sit
        /// beside the test assembly.
        /// </summary>
        private static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailClient.App.exe");

        private static Process Start(string display, params string[] args)
        {
            // Only the exe path is quoted; the arguments are joined with single spaces, so each
            // must be free of spaces to arrive as one argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The DISPLAY inherited from the test runner is removed first, so a null display
            // leaves the child with no DISPLAY at all, while a non-null one replaces it.
            info.EnvironmentVariables.Remove("DISPLAY");
            if (display != null) info.EnvironmentVariables["DISPLAY"] = display;
            var process = Process.Start(info);
            // Both streams are drained asynchronously so the child cannot block on a full pipe; no
            // handler is attached, so the lines are dropped.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        [Fact]
        public void TheProgramOpensItsWindowAndEndsWithZeroWhenItIsClosed()
        {
            var display = Environment.GetEnvironmentVariable("DISPLAY");
            // Started without DISPLAY: only -setenv gives the program its display.
            using var process = Start(null, "-setenv", "LANG", "C", "-setenv", "DISPLAY", display);
            var window = IntPtr.Zero;
            // Polls every 100 ms for up to 300 tries, about 30 seconds, and stops early once the
            // window appears or the process exits; an early exit leaves window at zero and fails
            // the next assert.
            for (var i = 0; i < 300 && window == IntPtr.Zero && !process.HasExited; i++)
            {
                Thread.Sleep(100);
                window = X11.FindWindow(display, "Mail Client");
            }
            Assert.NotEqual(IntPtr.Zero, window);
            Thread.Sleep(1000);
            X11.Close(display, window);
            // WaitForExit returns false after 30 seconds, so a program that ignores the delete
            // request fails here instead of hanging the run.
            Assert.True(process.WaitForExit(30000));
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void DelenvRemovesTheVariableBeforeTheProgramRuns()
        {
            // The child inherits DISPLAY here, so only -delenv can take it away; the non-zero exit
            // is what shows the removal happened before the program needed a display.
            using var process = Start(Environment.GetEnvironmentVariable("DISPLAY"), "-delenv", "LANG", "-delenv", "DISPLAY");
            Assert.True(process.WaitForExit(30000));
            Assert.NotEqual(0, process.ExitCode);
        }

        [Fact]
        public void ThreadsTakesFourNumbersAndStopsAtTheFirstThatIsNot()
        {
            Assert.True(new[] { "-threads", "2", "4", "8", "16" }.GetOptIntArray("-threads", 4, out var threads));
            Assert.Equal(new[] { 2, 4, 8, 16 }, threads);
            // A non-number in the second slot ends the reading: the call still returns true, but
            // every slot from the failure on stays 0.
            Assert.True(new[] { "-threads", "2", "x", "8", "16" }.GetOptIntArray("-threads", 4, out threads));
            Assert.Equal(new[] { 2, 0, 0, 0 }, threads);
            // Only three values follow the name, fewer than the four asked for, so the call
            // returns false.
            Assert.False(new[] { "-threads", "2", "4", "8" }.GetOptIntArray("-threads", 4, out threads));
        }

        [Fact]
        public void OptionRules()
        {
            var args = new[] { "-A", "1", "-a", "2", "-b" };
            // -A at index 0 matches the name -a, so case is ignored and its value 1 is returned
            // rather than the 2 of the later -a.
            Assert.True(args.GetOpt("-a", out var value));
            Assert.Equal("1", value);
            // -b is the last element with nothing after it, so GetOpt reports false.
            Assert.False(args.GetOpt("-b", out value));

            var start = 0;
            Assert.True(args.GetOptArray("-a", ref start, 1, out var values));
            Assert.Equal(new[] { "1" }, values);
            // start moves from 0 to 1; incrementing it makes the next search begin at index 2,
            // where the lower-case -a and its value 2 are found.
            Assert.Equal(1, start);
            start++;
            Assert.True(args.GetOptArray("-a", ref start, 1, out values));
            Assert.Equal(new[] { "2" }, values);
            start = 0;
            // A name given last has no value and is not matched.
            Assert.False(new[] { "-x", "-a" }.GetOptArray("-a", ref start, 1, out values));
        }

        /// <summary>
        /// P/Invoke bindings to libX11 that find and close the program's window from outside its
        /// process.
        /// </summary>
        private static class X11
        {
            [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
            [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
            [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
            [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
            [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            /// <summary>
            /// The event is marshalled as 24 pointer-sized slots, which on 64-bit matches the
            /// 192-byte XEvent union that Xlib copies from.
            /// </summary>
            [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, IntPtr[] xevent);

            /// <summary>
            /// The connection is closed in finally, so it is released even if the search throws.
            /// </summary>
            public static IntPtr FindWindow(string displayName, string title)
            {
                var display = XOpenDisplay(displayName);
                try { return Find(display, XDefaultRootWindow(display), title); }
                finally { XCloseDisplay(display); }
            }

            /// <summary>
            /// Depth-first search: the window's own name is compared first, then its children in
            /// XQueryTree order, and the first match is returned; zero means nothing in this
            /// subtree has the title.
            /// </summary>
            private static IntPtr Find(IntPtr display, IntPtr window, string title)
            {
                // XFetchName returns non-zero only when the window has a name, and that string is
                // freed with XFree right after the comparison.
                if (XFetchName(display, window, out var name) != 0 && name != IntPtr.Zero)
                {
                    var found = Marshal.PtrToStringAnsi(name) == title;
                    XFree(name);
                    if (found) return window;
                }
                // children is an Xlib-allocated array of count window ids, read one pointer size
                // at a time, and it is freed in finally even when a match returns early.
                XQueryTree(display, window, out _, out _, out var children, out var count);
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        var result = Find(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), title);
                        if (result != IntPtr.Zero) return result;
                    }
                }
                finally { if (children != IntPtr.Zero) XFree(children); }
                return IntPtr.Zero;
            }

            /// <summary>Sends the ClientMessage WM_PROTOCOLS / WM_DELETE_WINDOW, laid out as a 64-bit XEvent.</summary>
            public static void Close(string displayName, IntPtr window)
            {
                var display = XOpenDisplay(displayName);
                // Slots follow the 64-bit client message layout: 0 type, 1 serial left at 0, 2
                // send_event, 3 display, 4 window, 5 message type, 6 format, 7 the first data
                // long.
                var xevent = new IntPtr[24];
                xevent[0] = (IntPtr)33;
                xevent[2] = (IntPtr)1;
                xevent[3] = display;
                xevent[4] = window;
                xevent[5] = XInternAtom(display, "WM_PROTOCOLS", false);
                // Format 32 makes the data read as longs, so slot 7 is the first long and carries
                // the WM_DELETE_WINDOW atom.
                xevent[6] = (IntPtr)32;
                xevent[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
                // With an empty event mask and no propagation, Xlib delivers the event to the
                // client that created the window.
                XSendEvent(display, window, false, IntPtr.Zero, xevent);
                // XCloseDisplay flushes and syncs the connection, which is what actually sends the
                // queued event.
                XCloseDisplay(display);
            }
        }
    }
}
