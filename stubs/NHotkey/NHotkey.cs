// Stand-in for the NHotkey.Wpf library (not served): system-wide hot keys over Win32 RegisterHotKey.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace NHotkey
{
    public class HotkeyEventArgs : EventArgs
    {
        public string Name { get; }

        public HotkeyEventArgs(string name) => Name = name;
    }
}

namespace NHotkey.Wpf
{
    /// <summary>
    /// Registers named hot keys for a hidden message window and raises their handlers while it
    /// is enabled. Made on first use, on the UI thread.
    /// </summary>
    public class HotkeyManager
    {
        private const int WM_HOTKEY = 0x0312;
        private const uint MOD_NOREPEAT = 0x4000;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static HotkeyManager Current { get; } = new HotkeyManager();

        private readonly HwndSource window;
        private readonly Dictionary<string, (int id, EventHandler<HotkeyEventArgs> handler)> hotkeys = new Dictionary<string, (int, EventHandler<HotkeyEventArgs>)>();
        private int lastId;

        public bool IsEnabled { get; set; } = true;

        private HotkeyManager()
        {
            window = new HwndSource(new HwndSourceParameters("NHotkey") { ParentWindow = HWND_MESSAGE, WindowStyle = 0 });
            window.AddHook(WndProc);
        }

        /// <summary>
        /// ModifierKeys has the values of Win32's MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN.
        /// </summary>
        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, bool noRepeat, EventHandler<HotkeyEventArgs> handler)
        {
            Remove(name);
            int id = ++lastId;
            // The result of RegisterHotKey is not checked, so a key combination already taken
            // elsewhere is silently never raised, unlike NHotkey, which throws
            // HotkeyAlreadyRegisteredException.
            RegisterHotKey(window.Handle, id, (uint)modifiers | (noRepeat ? MOD_NOREPEAT : 0), (uint)KeyInterop.VirtualKeyFromKey(key));
            hotkeys[name] = (id, handler);
        }

        public void Remove(string name)
        {
            if (hotkeys.TryGetValue(name, out var hotkey))
            {
                UnregisterHotKey(window.Handle, hotkey.id);
                hotkeys.Remove(name);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && IsEnabled)
            {
                foreach (var hotkey in new List<KeyValuePair<string, (int id, EventHandler<HotkeyEventArgs> handler)>>(hotkeys))
                {
                    if (hotkey.Value.id == wParam.ToInt32())
                    {
                        hotkey.Value.handler(this, new HotkeyEventArgs(hotkey.Key));
                        handled = true;
                    }
                }
            }
            return IntPtr.Zero;
        }
    }
}
