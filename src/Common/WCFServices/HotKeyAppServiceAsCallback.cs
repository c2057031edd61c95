using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;

namespace Common.WCFServices
{
    /// <summary>
    /// Watches a key chord: it is down when every group of HotKey has one of its keys down. Tells
    /// when the chord goes down and when it comes up.
    /// </summary>
    public class HotKeyAppServiceAsCallback
    {
        private const int PollMilliseconds = 50;

        private readonly object pollLock = new object();
        private Timer timer;
        private bool pressed;

        public Key[][] HotKey { get; set; }
        public Action HotKeyStatePressed { get; set; }
        public Action HotKeyStateReleased { get; set; }

        public void SendRegisterWindow()
        {
            timer = new Timer(state => Poll(), null, 0, PollMilliseconds);
        }

        private void Poll()
        {
            // A tick that comes while the previous one still runs is skipped.
            if (!Monitor.TryEnter(pollLock))
            {
                return;
            }

            try
            {
                bool down = HotKey.All(group => group.Any(key => (GetAsyncKeyState(KeyInterop.VirtualKeyFromKey(key)) & 0x8000) != 0));
                if (down == pressed)
                {
                    return;
                }

                pressed = down;
                if (pressed)
                    HotKeyStatePressed();
                else
                    HotKeyStateReleased();
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);
    }
}
