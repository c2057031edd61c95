/*
 * Checks that WaitForResume blocks while Pause is set and returns once another thread clears it.
 */
using System.Threading;
using Common.Util;
using Xunit;

namespace SecureEraseDropAgent.Tests
{
    public class PauseObjectTests
    {
        [Fact]
        public void WaitForResumeReturnsOnlyOnceAnotherThreadClearsPause()
        {
            var pause = new PauseObject { Pause = true };
            var waiting = new Thread(pause.WaitForResume);
            waiting.Start();

            // Still blocked after 200 ms, which shows the wait holds while paused.
            Assert.False(waiting.Join(200));
            pause.Pause = false;
            Assert.True(waiting.Join(5000));
        }
    }
}
