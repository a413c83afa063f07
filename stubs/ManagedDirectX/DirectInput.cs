// Stand-in for Managed DirectX 1.1 DirectInput: the keyboard device takes its key states from the
// window's KeyDown and KeyUp events. Only the keys the game names are mapped: those named alike
// in Windows Forms by their name, the others (Return, the arrows, shift) by the table below.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum Key
    {
        Escape = 1, Return, Space, Delete, RightShift,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, H, P, S, T, V, W, X, Z,
        F2, F5
    }

    [Flags] public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

    public static class SystemGuid
    {
        public static readonly Guid Keyboard = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000");
    }

    public class KeyboardState
    {
        private bool[] down;

        internal KeyboardState(bool[] down)
        {
            this.down = (bool[])down.Clone();
        }

        public bool this[Key key]
        {
            get { return (int)key >= 0 && (int)key < down.Length && down[(int)key]; }
        }
    }

    public class Device
    {
        private bool[] down = new bool[256];
        private bool acquired;

        private static readonly Dictionary<Keys, Key> named = new Dictionary<Keys, Key>
        {
            { Keys.Enter, Key.Return }, { Keys.ShiftKey, Key.RightShift },
            { Keys.LShiftKey, Key.RightShift }, { Keys.RShiftKey, Key.RightShift },
            { Keys.Left, Key.LeftArrow }, { Keys.Right, Key.RightArrow },
            { Keys.Up, Key.UpArrow }, { Keys.Down, Key.DownArrow },
        };

        public Device(Guid deviceGuid) { }

        public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
        {
            Form form = parent.FindForm();
            if (form != null) form.KeyPreview = true;
            parent.KeyDown += delegate(object sender, KeyEventArgs e) { set(e.KeyCode, true); };
            parent.KeyUp += delegate(object sender, KeyEventArgs e) { set(e.KeyCode, false); };
            // A foreground device loses the keyboard with the focus: no key stays held.
            parent.LostFocus += delegate { Array.Clear(down, 0, down.Length); };
        }

        private void set(Keys code, bool isDown)
        {
            Key key;
            if (named.TryGetValue(code, out key) || Enum.TryParse(code.ToString(), out key))
            {
                down[(int)key] = isDown;
            }
        }

        public void Acquire()
        {
            acquired = true;
        }

        public KeyboardState GetCurrentKeyboardState()
        {
            if (!acquired) throw new DirectXException("The device is not acquired.");
            return new KeyboardState(down);
        }
    }
}
