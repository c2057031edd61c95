using System.Diagnostics;

namespace Common
{
    /// <summary>
    /// Writes the program's log lines through Trace unless logging is switched off.
    /// </summary>
    public static class Logger
    {
        public static bool DontDoLogging;

        public static void Write(string line)
        {
            if (!DontDoLogging)
            {
                Trace.WriteLine(line);
            }
        }
    }
}
