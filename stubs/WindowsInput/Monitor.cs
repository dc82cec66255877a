// Replacement written for this project: the input-simulation library the program was built
// against is not served. Monitor turns the display off and on through WM_SYSCOMMAND
// SC_MONITORPOWER (lParam 2 = off, -1 = on).

using System;

namespace WindowsInput
{
    public static class Monitor
    {
        private const int MonitorOn = -1;
        private const int MonitorOff = 2;

        /// <summary>Turns the display on: a small mouse move wakes it, and the power message asks for it.</summary>
        public static void on()
        {
            NativeMethods.Send(MouseMove(1, 1), MouseMove(-1, -1));
            NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, NativeMethods.WM_SYSCOMMAND,
                new IntPtr(NativeMethods.SC_MONITORPOWER), new IntPtr(MonitorOn));
        }

        /// <summary>Turns the display off, through the window whose handle is given.</summary>
        public static void off(IntPtr handle)
        {
            NativeMethods.SendMessage(handle, NativeMethods.WM_SYSCOMMAND,
                new IntPtr(NativeMethods.SC_MONITORPOWER), new IntPtr(MonitorOff));
        }

        private static NativeMethods.INPUT MouseMove(int dx, int dy)
        {
            var input = new NativeMethods.INPUT {type = NativeMethods.INPUT_MOUSE};
            input.u.mi = new NativeMethods.MOUSEINPUT {dx = dx, dy = dy, dwFlags = NativeMethods.MOUSEEVENTF_MOVE};
            return input;
        }
    }
}
