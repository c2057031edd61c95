using System;
using System.Runtime.InteropServices;

namespace CleanMyPCSystemInterop.SystemInput
{
    /// <summary>
    /// Sends key strokes to the program in front, as if typed.
    /// </summary>
    public static class InputSender
    {
        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Presses the modifier, presses and releases the key, then releases the modifier. Both are
        /// virtual-key codes.
        /// </summary>
        public static void SendModifiedKeyStroke(int modifierKey, int key)
        {
            keybd_event((byte)modifierKey, 0, 0, UIntPtr.Zero);
            keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            keybd_event((byte)key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event((byte)modifierKey, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);
    }
}
