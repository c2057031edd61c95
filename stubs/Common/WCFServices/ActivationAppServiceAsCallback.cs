// Stand-in for the activation service of the main application, which is not part of this program.
// It always refuses: ActivationApp.IsActivated stays false. It then reports that the attempt ended.

namespace Common.WCFServices
{
    public static class ActivationAppServiceAsCallback
    {
        /// <summary>
        /// Raised when an activation attempt has ended, whatever its result.
        /// </summary>
        public static event Action ActivationAttemptEnded;

        public static void StartActivation()
        {
            // The attempt is refused here: no activation is made.
            ActivationAttemptEnded?.Invoke();
        }
    }
}
