/*
 * Declares the user32 calls and types for a low-level keyboard hook. SetWindowsHookEx installs a
 * HookProc for WH_KEYBOARD_LL, which is 13 in both the enum and the constant. The callback reads a
 * KBDLLHOOKSTRUCT through lParam, and CallNextHookEx passes the event on.
 */
using System;
using System.Runtime.InteropServices;

namespace SHIELD
{
    /// <summary>
    /// The Win32 low-level keyboard hook the players use to swallow Print Screen.
    /// </summary>
    public class KeyboardHook
    {
        /// <summary>
        /// The delegate given to SetWindowsHookEx must stay referenced while the hook is installed,
        /// or the garbage collector may free it.
        /// </summary>
        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        public enum WH
        {
            KEYBOARD_LL = 13
        }

        public const int WH_KEYBOARD_LL = 13;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_HOTKEY = 0x0312;

        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr hhk, int nCode, int wParam, IntPtr lParam);
    }
}
