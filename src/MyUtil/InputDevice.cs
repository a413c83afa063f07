using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace MyUtil
{
    /// <summary>
    /// The keyboard through DirectInput. GetState keeps the previous snapshot, so IsPush tells a
    /// key that went down since the last poll from one that is held.
    /// </summary>
    public class InputDevice
    {
        private Device keyboard;
        private KeyboardState state;
        private KeyboardState prevState;

        // A failure here is a DirectXException, which the caller reports.
        public void Init(Form form)
        {
            keyboard = new Device(SystemGuid.Keyboard);
            keyboard.SetCooperativeLevel(form, CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Foreground);
            keyboard.Acquire();
        }

        public void GetState()
        {
            prevState = state;
            state = keyboard.GetCurrentKeyboardState();
        }

        public bool IsPress(Key key)
        {
            return state != null && state[key];
        }

        public bool IsPush(Key key)
        {
            return IsPress(key) && !(prevState != null && prevState[key]);
        }
    }
}
