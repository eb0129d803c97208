/*
 * Keeps one shared snapshot of the keyboard modifiers by listening to key events on registered
 * windows. Code that has no key event, such as pointer handlers, can then ask whether Ctrl, Shift,
 * Alt or Meta is held. The static constructor picks up the windows already open in a classic
 * desktop lifetime, and a window closing unregisters it.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using System;
using System.Collections.Generic;

namespace norlenex.util
{
    public static class KeyboardStateTracker
    {
        private static KeyModifiers _currentModifiers = KeyModifiers.None;
        private static bool _isInitialized = false;
        /// <summary>
        /// The Contains check in RegisterWindow uses this list so that a window is never subscribed
        /// twice.
        /// </summary>
        private static List<Window> _trackedWindows = new List<Window>();
        private static IClassicDesktopStyleApplicationLifetime? _desktopLifetime;

        public static KeyModifiers Modifiers => _currentModifiers;

        /// <summary>
        /// Runs once, on first use of the class, so windows opened later need an explicit
        /// RegisterWindow call.
        /// </summary>
        static KeyboardStateTracker()
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                foreach (var window in desktop.Windows)
                {
                    RegisterWindow(window);
                }
            }
        }

        public static void RegisterWindow(Window window)
        {
            if (window == null || _trackedWindows.Contains(window))
                return;

            _trackedWindows.Add(window);

            window.KeyDown += OnKeyEvent;
            window.KeyUp += OnKeyEvent;

            window.Closed += (s, e) => UnregisterWindow(window);

        }


        public static void UnregisterWindow(Window window)
        {
            if (window == null)
                return;

            window.KeyDown -= OnKeyEvent;
            window.KeyUp -= OnKeyEvent;
            _trackedWindows.Remove(window);
        }

        private static void OnKeyEvent(object? sender, KeyEventArgs e)
        {
            // Key down and key up from any tracked window overwrite the same value, so the most
            // recent event wins.
            _currentModifiers = e.KeyModifiers;
        }


        // --- Public Convenience Methods ---
        public static bool IsCtrlPressed => Modifiers.HasFlag(KeyModifiers.Control);
        public static bool IsShiftPressed => Modifiers.HasFlag(KeyModifiers.Shift);
        public static bool IsAltPressed => Modifiers.HasFlag(KeyModifiers.Alt);
        public static bool IsMetaPressed => Modifiers.HasFlag(KeyModifiers.Meta); // Win/Cmd key

        /// <summary>
        /// Needs both the left button down and Ctrl held according to the last key event seen.
        /// </summary>
        public static bool IsCtrlClick(PointerPressedEventArgs e) => e.GetCurrentPoint(null).Properties.IsLeftButtonPressed && IsCtrlPressed;
        public static bool IsShiftClick(PointerPressedEventArgs e) => e.GetCurrentPoint(null).Properties.IsLeftButtonPressed && IsShiftPressed;
        public static bool IsAltClick(PointerPressedEventArgs e) => e.GetCurrentPoint(null).Properties.IsLeftButtonPressed && IsAltPressed;

    }
}
