// Stand-in for the licence state of the main application, which is not part of this program.
// The program is not activated: nothing in it sets IsActivated; only a test's own call may.

namespace CleanMyPC
{
    public static class ActivationApp
    {
        public static bool IsActivated { get; set; }
    }
}
