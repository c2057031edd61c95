/*
 * Checks that the trial allows TrialErasures erasures and then refuses. It also shows that the
 * count is kept per data folder: a fresh folder allows again, and returning to the used one
 * refuses again.
 */
using System.IO;
using CleanMyPC.CommonHelpers;
using Common.Util;
using Xunit;

namespace SecureEraseDropAgent.Tests
{
    public class UnlockWindowsHelperTests
    {
        [Fact]
        public void TrialRefusesOnceTheAllowanceIsUsedAndKeepsTheCountInItsFile()
        {
            string used = Directory.CreateTempSubdirectory("trial-used").FullName;
            string fresh = Directory.CreateTempSubdirectory("trial-fresh").FullName;
            var trial = UnlockWindowsHelper.Current;
            FileIOHelper.AppDataFolder = used;

            for (int i = 0; i < UnlockWindowsHelper.TrialErasures; i++)
            {
                // Each pass reports 0, checks that erasing is still allowed, then reports 1.
                trial.ShredderUpdateValue(0);
                Assert.True(trial.CanCleanShredder());
                trial.ShredderUpdateValue(1);
            }
            Assert.False(trial.CanCleanShredder());

            FileIOHelper.AppDataFolder = fresh;
            Assert.True(trial.CanCleanShredder());
            FileIOHelper.AppDataFolder = used;
            // Still refused after switching back, so the count is read from the used folder's
            // files rather than held only in memory.
            Assert.False(trial.CanCleanShredder());

            Directory.Delete(used, true);
            Directory.Delete(fresh, true);
        }
    }
}
