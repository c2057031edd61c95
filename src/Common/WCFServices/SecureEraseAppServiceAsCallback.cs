using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Common.IPC;
using Common.Util;

namespace Common.WCFServices
{
    /// <summary>
    /// The erase service: stores the paths to erase, then overwrites every file with random bytes
    /// and deletes it. Its work runs in order on one worker thread, and every callback is called
    /// from that thread, never from the caller's.
    /// </summary>
    public class SecureEraseAppServiceAsCallback
    {
        public const int StartDemoCommand = 10;
        private const int BufferSize = 1 << 20;

        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        private volatile bool cancelErase;

        public Action<string[], FilesRejectedReason> AddingPathsRejected { get; set; }
        public Action<long> AddingFilesFinished { get; set; }
        public Action<double> CleaningProgressChanged { get; set; }
        public Action<long, int, bool, bool> CleaningFinished { get; set; }
        public Action<int> CustomCommandReceived { get; set; }

        public object addingToPathesCollectionLockObj = new object();

        /// <summary>
        /// The paths stored so far. Changed only under addingToPathesCollectionLockObj, and then
        /// replaced whole, so a reader never sees a list that is being changed.
        /// </summary>
        public List<string> StoredPaths { get; private set; } = new List<string>();

        /// <summary>
        /// Starts the worker thread and returns whether it runs.
        /// </summary>
        public bool SendCreateEraseNTService()
        {
            var worker = new Thread(() =>
                                    {
                                        foreach (var job in work.GetConsumingEnumerable())
                                        {
                                            job();
                                        }
                                    }) { IsBackground = true };
            worker.Start();
            return worker.IsAlive;
        }

        /// <summary>
        /// Ends the worker once the work already sent is done.
        /// </summary>
        public void SendCloseEraseNTService()
        {
            work.CompleteAdding();
        }

        /// <summary>
        /// Registers the window for the callbacks. On the first start, marked in the data folder,
        /// the window is sent the command that starts the demo.
        /// </summary>
        public void SendRegisterWindow()
        {
            string mark = Path.Combine(FileIOHelper.AppDataFolder, "first-start.done");
            if (File.Exists(mark))
            {
                return;
            }

            Directory.CreateDirectory(FileIOHelper.AppDataFolder);
            File.WriteAllText(mark, "");
            work.Add(() => CustomCommandReceived(StartDemoCommand));
        }

        public List<string> GetNotStoredPaths(string[] paths)
        {
            var stored = StoredPaths;
            return paths.Where(path => !stored.Contains(path, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public void AddPathes(string[] paths)
        {
            work.Add(() =>
                     {
                         lock (addingToPathesCollectionLockObj)
                         {
                             var stored = new List<string>(StoredPaths);
                             var notFound = new List<string>();
                             var denied = new List<string>();
                             foreach (var path in paths)
                             {
                                 if (!File.Exists(path) && !Directory.Exists(path))
                                     notFound.Add(path);
                                 else if (File.Exists(path) && !CanOpenForWriting(path))
                                     denied.Add(path);
                                 else
                                     stored.Add(path);
                             }
                             StoredPaths = stored;

                             if (notFound.Count > 0)
                                 AddingPathsRejected(notFound.ToArray(), FilesRejectedReason.NotFound);
                             if (denied.Count > 0)
                                 AddingPathsRejected(denied.ToArray(), FilesRejectedReason.AccessDenied);

                             var files = new List<string>();
                             foreach (var path in stored)
                             {
                                 Collect(path, files, new List<string>());
                             }
                             AddingFilesFinished(files.Sum(file => LengthOf(file)));
                         }
                     });
        }

        /// <summary>
        /// Overwrites and deletes every stored file and the files inside stored folders, then the
        /// emptied folders, reporting progress as percent of the bytes done.
        /// </summary>
        public void SendStartErase()
        {
            cancelErase = false;
            work.Add(() =>
                     {
                         var files = new List<string>();
                         var folders = new List<string>();
                         foreach (var path in StoredPaths)
                         {
                             Collect(path, files, folders);
                         }

                         var lengths = files.Select(LengthOf).ToList();
                         long total = lengths.Sum();
                         long done = 0;
                         long cleanedSize = 0;
                         int cleanedItems = 0;
                         bool securityDenied = false;
                         for (int i = 0; i < files.Count && !cancelErase; i++)
                         {
                             try
                             {
                                 EraseFile(files[i], done, total);
                                 cleanedSize += lengths[i];
                                 cleanedItems++;
                             }
                             catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                             {
                                 // A file that is still there refused access; one that is gone
                                 // was removed by someone else.
                                 securityDenied |= File.Exists(files[i]);
                             }
                             done += lengths[i];
                             ReportProgress(done, total);
                         }

                         foreach (var folder in folders)
                         {
                             try
                             {
                                 Directory.Delete(folder);
                             }
                             catch (IOException)
                             {
                                 // Not empty: something in it was not erased.
                             }
                             catch (UnauthorizedAccessException)
                             {
                                 securityDenied = true;
                             }
                         }

                         lock (addingToPathesCollectionLockObj)
                         {
                             StoredPaths = new List<string>();
                         }
                         CleaningFinished(cleanedSize, cleanedItems, false, securityDenied);
                     });
        }

        /// <summary>
        /// A running erase stops before its next file.
        /// </summary>
        public void SendCancelErase()
        {
            cancelErase = true;
        }

        public void SendCleanState()
        {
            work.Add(() =>
                     {
                         lock (addingToPathesCollectionLockObj)
                         {
                             StoredPaths = new List<string>();
                         }
                     });
        }

        private void EraseFile(string file, long done, long total)
        {
            var attributes = File.GetAttributes(file);
            if ((attributes & FileAttributes.ReparsePoint) != 0)
            {
                // A link is removed, not followed: what it points to is not part of the erase.
                if ((attributes & FileAttributes.Directory) != 0)
                    Directory.Delete(file);
                else
                    File.Delete(file);
                return;
            }

            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[BufferSize];
                long left = stream.Length;
                while (left > 0)
                {
                    int count = (int)Math.Min(left, buffer.Length);
                    random.GetBytes(buffer);
                    stream.Write(buffer, 0, count);
                    left -= count;
                    done += count;
                    ReportProgress(done, total);
                }
                stream.Flush(true);
            }
            File.Delete(file);
        }

        private void ReportProgress(long done, long total)
        {
            CleaningProgressChanged(total == 0 ? 100.0 : done * 100.0 / total);
        }

        /// <summary>
        /// Lists the files under a path, and its folders after all they hold. Links are listed as
        /// files and not followed.
        /// </summary>
        private static void Collect(string path, List<string> files, List<string> folders)
        {
            if (!Directory.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            {
                files.Add(path);
                return;
            }

            try
            {
                foreach (var entry in Directory.GetFileSystemEntries(path))
                {
                    Collect(entry, files, folders);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An unreadable folder stays, and its delete fails as denied.
            }
            folders.Add(path);
        }

        private static long LengthOf(string file)
        {
            var info = new FileInfo(file);
            return info.Exists && (info.Attributes & FileAttributes.ReparsePoint) == 0 ? info.Length : 0;
        }

        private static bool CanOpenForWriting(string file)
        {
            try
            {
                using (new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
                return false;
            }
        }
    }
}
