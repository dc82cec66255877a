/*
 * Measures user idle time by asking Windows, through GetLastInputInfo, when the last keyboard or
 * mouse input happened.
 */
using System;
using System.Runtime.InteropServices;

namespace Panacea.Code
{
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        ///     Milliseconds since the last keyboard or mouse input.
        /// </summary>
        public static uint GetIdleTime()
        {
            // Windows requires cbSize to be set to the struct's size before the call.
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
            GetLastInputInfo(ref info);
            // Both values are millisecond tick counts. The uint cast and the unsigned subtraction
            // keep the difference correct after TickCount wraps negative.
            return (uint)Environment.TickCount - info.dwTime;
        }
    }
}
