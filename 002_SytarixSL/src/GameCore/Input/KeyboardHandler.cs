/*
 * Tracks which keys are held down by listening to key events on the application's root visual and
 * storing them in a flag array that IsKeyPressed reads; losing focus clears every flag so no key
 * stays stuck down.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Sytarix.SL.GameCore.Input
{
    public class KeyboardHandler
    {
        /// <summary>
        /// Runs on first use of the type and reads RootVisual then, so the root visual must already
        /// be assigned.
        /// </summary>
        static KeyboardHandler()
        {
            _instance = new KeyboardHandler(Application.Current.RootVisual);
        }

        /// <summary>
        /// Indexed by the Key value cast to int; an entry is true between a KeyDown and the
        /// matching KeyUp.
        /// </summary>
        private bool[] _keyState = new bool[256];
        private UIElement _targetElement;
        private static KeyboardHandler _instance;

        public static KeyboardHandler Instance
        {
            get
            {
                return _instance;
            }
        }

        private KeyboardHandler(UIElement targetElement)
        {
            _targetElement = targetElement;

            targetElement.KeyDown += targetElement_KeyDown;
            targetElement.KeyUp += targetElement_KeyUp;
            targetElement.LostFocus += targetElement_LostFocus;
        }

        void targetElement_LostFocus(object sender, RoutedEventArgs e)
        {
            ClearKeyPresses();
        }

        void targetElement_KeyUp(object sender, KeyEventArgs e)
        {
            _keyState[(int)e.Key] = false;
        }

        void targetElement_KeyDown(object sender, KeyEventArgs e)
        {
            _keyState[(int)e.Key] = true;
        }

        public void ClearKeyPresses()
        {
            Array.Clear(_keyState, 0, _keyState.Length);
        }

        public bool IsKeyPressed(Key key)
        {
            return _keyState[(int)key];
        }
    }
}
