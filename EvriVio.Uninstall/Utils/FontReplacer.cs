/*
 * Broadcasts WM_FONTCHANGE to every top-level window so running programs reload their font lists;
 * PostMessage queues the message and returns without waiting, and its result is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace EvriVio.Uninstall.Utils
{
    public static class FontReplacer
    {
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        private const uint WM_FONTCHANGE = 0x001D;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 通知所有顶层窗口字体已变化，刷新字体列表
        /// </summary>
        public static void RefreshFontListOfAllWindows()
        {
            PostMessage(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
