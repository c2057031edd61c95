/*
 * Tests the erase service end to end by creating temporary files, adding their paths, erasing them
 * and checking the callbacks and the disk. Each test gets a fresh instance, which makes its own
 * temporary folder, points the static FileIOHelper.AppDataFolder into it and creates the service
 * in the constructor; Dispose closes the service and deletes the folder. Callbacks that mark a
 * stage push a string into a blocking queue, so a test waits on NextEvent instead of polling for
 * work the service finishes elsewhere.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common.IPC;
using Common.Util;
using Common.WCFServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecureEraseDropAgent.Tests
{
    /// <summary>
    /// Drives the erase service as the window does: its callbacks set, the service created, then
    /// paths added and erased.
    /// </summary>
    public class EraseServiceTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("erase-tests").FullName;
        private readonly SecureEraseAppServiceAsCallback service = new SecureEraseAppServiceAsCallback();
        /// <summary>
        /// Blocking, so NextEvent can wait for callbacks that arrive on another thread.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly List<double> progress = new List<double>();
        private readonly List<(string[] Paths, FilesRejectedReason Reason)> rejected = new List<(string[], FilesRejectedReason)>();
        private long addedBytes;
        private long cleanedSize;
        private int cleanedItems;

        public EraseServiceTests()
        {
            FileIOHelper.AppDataFolder = Path.Combine(folder, "appdata");
            service.AddingPathsRejected = (paths, reason) => rejected.Add((paths, reason));
            // The reported size is stored before the event is queued, so it is already set when
            // NextEvent returns.
            service.AddingFilesFinished = size => { addedBytes = size; events.Add("added"); };
            service.CleaningProgressChanged = percent => progress.Add(percent);
            service.CleaningFinished = (size, items, limitationDenied, securityDenied) =>
            {
                cleanedSize = size;
                cleanedItems = items;
                events.Add("cleaned");
            };
            service.CustomCommandReceived = command => events.Add("command " + command);
            // The callbacks are set before the service is created so that no early callback is
            // missed.
            Assert.True(service.SendCreateEraseNTService());
        }

        public void Dispose()
        {
            service.SendCloseEraseNTService();
            Directory.Delete(folder, true);
        }

        private string NextEvent()
        {
            // Waits at most 10000 ms; a missing callback fails the test instead of hanging it.
            Assert.True(events.TryTake(out var next, 10000), "no callback came");
            return next;
        }

        private string WriteFile(string name, int length)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Enumerable.Repeat((byte)'a', length).ToArray());
            return path;
        }

        [Fact]
        public void AddedPathsAreSizedThenErasedFromDisk()
        {
            string first = WriteFile("first.txt", 100);
            string second = WriteFile("second.txt", 2000);
            WriteFile("inner/held.bin", 30);
            string inner = Path.Combine(folder, "inner");
            string missing = Path.Combine(folder, "missing.txt");

            // The missing path is rejected with NotFound, and the rest are sized: 100 + 2000 + 30
            // bytes in the folder gives 2130.
            service.AddPathes(new[] { first, second, inner, missing });
            Assert.Equal("added", NextEvent());

            var (paths, reason) = Assert.Single(rejected);
            Assert.Equal(new[] { missing }, paths);
            Assert.Equal(FilesRejectedReason.NotFound, reason);
            Assert.Equal(2130, addedBytes);
            string other = Path.Combine(folder, "other.txt");
            // first is stored in different case and inner is stored, so only other is expected
            // back; the stored-path check therefore ignores case.
            Assert.Equal(new[] { other }, service.GetNotStoredPaths(new[] { first.ToUpperInvariant(), inner, other }));

            service.SendStartErase();
            Assert.Equal("cleaned", NextEvent());

            Assert.Equal(100, progress.Last());
            Assert.Equal(2130, cleanedSize);
            // Three items are erased from the three added paths that exist.
            Assert.Equal(3, cleanedItems);
            Assert.False(File.Exists(first) || File.Exists(second) || Directory.Exists(inner));
            Assert.Empty(service.StoredPaths);
        }

        [Fact]
        public void EraseOverwritesTheContentBeforeDeleting()
        {
            string file = WriteFile("secret.txt", 4096);
            string link = Path.Combine(folder, "link.txt");
            // A hard link shares the file's data, so after the file is deleted its bytes can still
            // be read through the link.
            Process.Start("ln", new[] { file, link }).WaitForExit();

            service.AddPathes(new[] { file });
            Assert.Equal("added", NextEvent());
            service.SendStartErase();
            Assert.Equal("cleaned", NextEvent());

            Assert.False(File.Exists(file));
            byte[] left = File.ReadAllBytes(link);
            Assert.Equal(4096, left.Length);
            // Fewer than 100 of the 4096 original 'a' bytes remain, so the content was overwritten
            // before the file was deleted.
            Assert.True(left.Count(b => b == 'a') < 100);
        }

        [Fact]
        public void CancelStopsTheEraseBeforeTheNextFile()
        {
            string first = WriteFile("a.txt", 10);
            string second = WriteFile("b.txt", 10);
            // Cancels on the first progress report, so the second file is never reached.
            service.CleaningProgressChanged = percent => service.SendCancelErase();

            service.AddPathes(new[] { first, second });
            Assert.Equal("added", NextEvent());
            service.SendStartErase();
            Assert.Equal("cleaned", NextEvent());

            Assert.Equal(1, cleanedItems);
            // Only one of the two files is left, though which one is not fixed.
            Assert.Equal(1, new[] { first, second }.Count(File.Exists));
            Assert.Empty(service.StoredPaths);
        }

        [Fact]
        public void CleanStateDropsTheStoredPaths()
        {
            service.AddPathes(new[] { WriteFile("kept.txt", 10) });
            Assert.Equal("added", NextEvent());
            Assert.Single(service.StoredPaths);

            service.SendCleanState();
            // An empty add still raises AddingFilesFinished, which shows that the cleared state
            // reports 0 bytes.
            service.AddPathes(new string[0]);
            Assert.Equal("added", NextEvent());

            Assert.Empty(service.StoredPaths);
            Assert.Equal(0, addedBytes);
        }

        [Fact]
        public void OnlyTheFirstRegistrationInADataFolderStartsTheDemo()
        {
            service.SendRegisterWindow();
            // The first window registered in this data folder receives command 10.
            Assert.Equal("command 10", NextEvent());

            // This second service shares the same data folder and the same event queue.
            var second = new SecureEraseAppServiceAsCallback
                         {
                             CustomCommandReceived = command => events.Add("second command " + command),
                             AddingFilesFinished = size => events.Add("second added")
                         };
            second.SendCreateEraseNTService();
            second.SendRegisterWindow();
            second.AddPathes(new string[0]);
            // If the second registration had raised a command, it would have been queued first, so
            // getting "second added" next shows that none came.
            Assert.Equal("second added", NextEvent());
            second.SendCloseEraseNTService();
        }
    }
}
