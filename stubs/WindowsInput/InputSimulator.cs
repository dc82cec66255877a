// Replacement written for this project: the input-simulation library the program was built
// against is not served. InputSimulator types keys through user32 SendInput and reads key
// state through GetAsyncKeyState/GetKeyState.

namespace WindowsInput
{
    public static class InputSimulator
    {
        /// <summary>Whether the key is down right now (physically or by simulation).</summary>
        public static bool IsKeyDown(VirtualKeyCode keyCode)
        {
            return (NativeMethods.GetAsyncKeyState((int) keyCode) & 0x8000) != 0;
        }

        /// <summary>Whether a toggling key (Caps Lock, Num Lock, Scroll Lock) is on.</summary>
        public static bool IsTogglingKeyInEffect(VirtualKeyCode keyCode)
        {
            return (NativeMethods.GetKeyState((int) keyCode) & 0x0001) != 0;
        }

        public static void SimulateKeyDown(VirtualKeyCode keyCode)
        {
            NativeMethods.Send(KeyInput(keyCode, false));
        }

        public static void SimulateKeyUp(VirtualKeyCode keyCode)
        {
            NativeMethods.Send(KeyInput(keyCode, true));
        }

        public static void SimulateKeyPress(VirtualKeyCode keyCode)
        {
            NativeMethods.Send(KeyInput(keyCode, false), KeyInput(keyCode, true));
        }

        private static NativeMethods.INPUT KeyInput(VirtualKeyCode keyCode, bool up)
        {
            var flags = up ? NativeMethods.KEYEVENTF_KEYUP : 0;
            if (IsExtendedKey(keyCode)) flags |= NativeMethods.KEYEVENTF_EXTENDEDKEY;
            var input = new NativeMethods.INPUT {type = NativeMethods.INPUT_KEYBOARD};
            input.u.ki = new NativeMethods.KEYBDINPUT
            {
                wVk = (ushort) keyCode,
                wScan = (ushort) NativeMethods.MapVirtualKey((uint) keyCode, 0),
                dwFlags = flags
            };
            return input;
        }

        /// <summary>Keys whose scan code carries the E0 prefix.</summary>
        private static bool IsExtendedKey(VirtualKeyCode keyCode)
        {
            switch (keyCode)
            {
                case VirtualKeyCode.RMENU:
                case VirtualKeyCode.RCONTROL:
                case VirtualKeyCode.INSERT:
                case VirtualKeyCode.DELETE:
                case VirtualKeyCode.HOME:
                case VirtualKeyCode.END:
                case VirtualKeyCode.PRIOR:
                case VirtualKeyCode.NEXT:
                case VirtualKeyCode.LEFT:
                case VirtualKeyCode.UP:
                case VirtualKeyCode.RIGHT:
                case VirtualKeyCode.DOWN:
                case VirtualKeyCode.NUMLOCK:
                case VirtualKeyCode.CANCEL:
                case VirtualKeyCode.SNAPSHOT:
                case VirtualKeyCode.DIVIDE:
                case VirtualKeyCode.LWIN:
                case VirtualKeyCode.RWIN:
                case VirtualKeyCode.APPS:
                    return true;
                default:
                    return false;
            }
        }
    }
}
