// Stand-in for the program's Win32 P/Invoke helpers. Key state is read from Windows Forms'
// Control.ModifierKeys (a left or right Shift, Ctrl or Alt key reads as down while that modifier
// is); SendMessage hands the message to the WndProc of the Windows Forms control with that handle.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace WinApi
{
    public static class Win32
    {
        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Runs the control's WndProc on the control's thread and returns the message's result; zero
        /// when no control has the handle.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            var control = Control.FromHandle(hWnd);
            if (control == null)
                return IntPtr.Zero;
            Func<IntPtr> send = () => {
                var args = new object[] { Message.Create(hWnd, (int)msg, wParam, lParam) };
                wndProc.Invoke(control, args);
                return ((Message)args[0]).Result;
            };
            return control.InvokeRequired ? (IntPtr)control.Invoke(send) : send();
        }

        /// <summary>
        /// The high bit (a negative value) is set while the key is down.
        /// </summary>
        public static short GetKeyState(int nVirtKey) => IsDown(nVirtKey) ? short.MinValue : (short)0;

        public static bool GetKeyboardState(byte[] lpKeyState)
        {
            for (var key = 0; key < 256; key++)
                lpKeyState[key] = (byte)(IsDown(key) ? 0x80 : 0);
            return true;
        }

        static bool IsDown(int key)
        {
            var keys = Control.ModifierKeys;
            switch (key)
            {
                case (int)Keys.ShiftKey: case (int)Keys.LShiftKey: case (int)Keys.RShiftKey:
                    return (keys & Keys.Shift) != 0;
                case (int)Keys.ControlKey: case (int)Keys.LControlKey: case (int)Keys.RControlKey:
                    return (keys & Keys.Control) != 0;
                case (int)Keys.Menu: case (int)Keys.LMenu: case (int)Keys.RMenu:
                    return (keys & Keys.Alt) != 0;
                default:
                    return false;
            }
        }
    }

    public enum WM : uint
    {
        KEYDOWN = 0x0100,
        KEYUP = 0x0101,
        CUT = 0x0300,
        COPY = 0x0301,
        PASTE = 0x0302,
    }

    public enum VirtualKeyShort : short
    {
        TAB = 0x09,
        ESCAPE = 0x1B,
    }
}
