using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CUILib
{
    /// <summary>
    /// Closes the last registered window when a mouse button goes down in any other window of the
    /// application. A keypad stays open for a click inside the edit box it serves. Clicks within
    /// a short time after ResetTimer are ignored, so the click that opened a window does not close it.
    /// </summary>
    public static class MouseManager
    {
        const double IgnoreMs = 300;

        static readonly List<Window> sWindows = [];
        static DateTime sTime;
        static bool sHooked;

        public static void CloseOnClickOutside(Window wnd)
        {
            if (!sHooked)
            {
                EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown), true);
                sHooked = true;
            }
            sWindows.Remove(wnd);
            sWindows.Add(wnd);
        }

        public static void RemoveLast()
        {
            if (sWindows.Count > 0) sWindows.RemoveAt(sWindows.Count - 1);
        }

        public static void ResetTimer() => sTime = DateTime.Now;

        static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Windows closed or hidden meanwhile are dropped first.
            while (sWindows.Count > 0 && !sWindows[^1].IsVisible) sWindows.RemoveAt(sWindows.Count - 1);
            if (sWindows.Count == 0 || sender == sWindows[^1] || (DateTime.Now - sTime).TotalMilliseconds < IgnoreMs)
                return;

            var wnd = sWindows[^1];
            var focused = Keyboard.FocusedElement as IInputElement;
            if (focused != null && ((wnd is NumericKeyboard nk && nk.IsInsideEditBox(e.GetPosition(focused)))
                                    || (wnd is AlphaNumericKeyboard ak && ak.IsInsideEditBox(e.GetPosition(focused)))))
                return;

            sWindows.RemoveAt(sWindows.Count - 1);
            wnd.Close();
        }
    }
}
