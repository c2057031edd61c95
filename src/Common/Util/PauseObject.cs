using System.Threading;

namespace Common.Util
{
    /// <summary>
    /// A flag that other threads can wait on until it is cleared. It waits on its own event, never on
    /// a lock taken on the object itself.
    /// </summary>
    public class PauseObject
    {
        private readonly ManualResetEventSlim resumed = new ManualResetEventSlim(true);

        public bool Pause
        {
            get { return !resumed.IsSet; }
            set
            {
                if (value)
                    resumed.Reset();
                else
                    resumed.Set();
            }
        }

        /// <summary>
        /// Blocks until Pause is set back to false.
        /// </summary>
        public void WaitForResume()
        {
            resumed.Wait();
        }
    }
}
