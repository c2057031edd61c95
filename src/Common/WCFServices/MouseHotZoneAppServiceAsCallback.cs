/*
 * Polls the cursor every 50 ms on a timer thread. It calls MouseEnteredHotZone or MouseLeftHotZone
 * only when the cursor crosses the edge of HotZoneRect, passing whether the left button is down.
 * SendRegisterWindow creates the timer and SendUnregisterWindow disposes it, so registering has to
 * come first. ChangeTargetHotZone takes the same lock as a poll, so the rectangle never changes
 * during a tick. Both callbacks run on the timer's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Common.WCFServices
{
    /// <summary>
    /// Watches the cursor and tells when it enters or leaves a screen rectangle, in physical pixels,
    /// and whether the left mouse button is held at that moment.
    /// </summary>
    public class MouseHotZoneAppServiceAsCallback
    {
        private const int VK_LBUTTON = 0x01;
        private const int PollMilliseconds = 50;

        private readonly object pollLock = new object();
        private Timer timer;
        /// <summary>
        /// Starts false, so a cursor already in the zone at the first tick reports an entry.
        /// </summary>
        private bool inside;

        public Int32Rect HotZoneRect { get; set; }
        public Action<bool> MouseEnteredHotZone { get; set; }
        public Action<bool> MouseLeftHotZone { get; set; }

        public void SendRegisterWindow()
        {
            timer = new Timer(state => Poll(), null, 0, PollMilliseconds);
        }

        public void SendUnregisterWindow()
        {
            timer.Dispose();
        }

        /// <summary>
        /// Leaves inside as it is, so the next tick reports a crossing only if the cursor's in or
        /// out state differs under the new rectangle.
        /// </summary>
        public void ChangeTargetHotZone(Int32Rect rect)
        {
            lock (pollLock)
            {
                HotZoneRect = rect;
            }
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
                POINT cursor;
                // When the position can't be read, the tick ends with the state unchanged.
                if (!GetCursorPos(out cursor))
                {
                    return;
                }

                var zone = HotZoneRect;
                // Half-open bounds: with X 0 and Width 10, columns 0 to 9 are inside and 10 is
                // not.
                bool nowInside = cursor.X >= zone.X && cursor.X < zone.X + zone.Width &&
                                 cursor.Y >= zone.Y && cursor.Y < zone.Y + zone.Height;
                if (nowInside == inside)
                {
                    return;
                }

                inside = nowInside;
                // The button is read when the crossing is noticed, up to one poll period after the
                // move, and the high bit 0x8000 means down at that moment.
                bool leftButtonPressed = (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
                if (inside)
                    MouseEnteredHotZone(leftButtonPressed);
                else
                    MouseLeftHotZone(leftButtonPressed);
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);
    }
}
