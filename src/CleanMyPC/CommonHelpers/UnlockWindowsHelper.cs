using System.IO;
using Common.Util;

namespace CleanMyPC.CommonHelpers
{
    /// <summary>
    /// The trial check: counts the erasures made without activation in a file in the program's data
    /// folder and allows them while the count is below a fixed allowance.
    /// </summary>
    public class UnlockWindowsHelper
    {
        /// <summary>
        /// How many erasures the trial allows.
        /// </summary>
        public const int TrialErasures = 5;

        public static readonly UnlockWindowsHelper Current = new UnlockWindowsHelper();

        private readonly object countLock = new object();

        private static string CountFile
        {
            get { return Path.Combine(FileIOHelper.AppDataFolder, "erasures.count"); }
        }

        /// <summary>
        /// Adds n to the count of erasures made.
        /// </summary>
        public void ShredderUpdateValue(int n)
        {
            lock (countLock)
            {
                int count = ReadCount() + n;
                Directory.CreateDirectory(FileIOHelper.AppDataFolder);
                File.WriteAllText(CountFile, count.ToString());
            }
        }

        public bool CanCleanShredder()
        {
            lock (countLock)
            {
                return ReadCount() < TrialErasures;
            }
        }

        // A count file that cannot be read as a number counts as the allowance used up.
        private static int ReadCount()
        {
            if (!File.Exists(CountFile))
            {
                return 0;
            }

            int count;
            return int.TryParse(File.ReadAllText(CountFile), out count) && count >= 0 ? count : TrialErasures;
        }
    }
}
