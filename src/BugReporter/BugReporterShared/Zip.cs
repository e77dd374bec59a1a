/*
 * Zips a directory into a file on a BackgroundWorker, so callers poll IsDone instead of blocking.
 * ZipDirectory prepares the target path synchronously and returns false when the folder cannot be
 * created or an old archive cannot be deleted. The worker, lock and flag are static and shared by
 * all callers, so only the most recent job is tracked.
 */
using System;
using System.ComponentModel;
using System.IO;
using Ionic.Zip;

namespace BugReporter.BugReporterShared
{
    public class Zip
    {
        private static object     zipLocker = new object();
        private static bool       isDone;
        private static BackgroundWorker zipper;
        
        public static bool ZipDirectory(string zipFilePath, string directoryPath)
        {
            // Reset first so that IsDone reports false for this job even if an earlier job had
            // finished.
            isDone = false;

            var path = Path.GetDirectoryName(zipFilePath);

            if (path.Length > 0 && !Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    return false;
                }
            }

            if (File.Exists(zipFilePath))
            {
                try
                {
                    File.Delete(zipFilePath);
                }
                catch
                {
                    return false;
                }
            }

            if (zipper != null)
            {
                // Detaching the old handler stops a previous job's completion from marking this
                // job done.
                zipper.RunWorkerCompleted -= OnWorkComplete;
                if (zipper.IsBusy)
                {
                    zipper.CancelAsync();
                    zipper.Dispose();
                }
            }

            zipper = new BackgroundWorker();
            zipper.WorkerSupportsCancellation = true;
            zipper.RunWorkerCompleted += OnWorkComplete;
            // Runs on a worker thread; BackgroundWorker still raises RunWorkerCompleted if this
            // throws, so IsDone turns true whether or not the save succeeded.
            zipper.DoWork += delegate
            {
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(directoryPath);
                    zip.Save(zipFilePath);
                }
            };

            zipper.RunWorkerAsync();

            // True only means the job started, not that the archive exists yet.
            return true;
        }

        static void OnWorkComplete(object o, EventArgs args)
        {
            // The lock pairs with IsDone because the completion handler and the poller can run on
            // different threads.
            lock (zipLocker)
            {
                isDone = true;
            }
        }

        public static bool IsDone()
        {
            lock (zipLocker)
            {
                return isDone;
            }
        }
    }
}
