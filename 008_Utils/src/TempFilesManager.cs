/*
 * Deletes stale files from the application's temporary directories, either on demand or once from
 * a background thread after a five-minute delay. StartClear checks _isClearing, so a second call
 * while the thread waits or runs does nothing; the flag is reset when the pass ends. Each
 * directory is walked recursively, and only files are removed; subdirectories stay in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using norlenex.Util;

namespace Utils
{
    public class TempFilesManager
    {
        private bool _isClearing;
        private Thread _thread;

        public void StartClear()
        {
            if (_isClearing)
            {
                return;
            }

            _isClearing = true;
            _thread = new Thread(Run);
            // A background thread does not keep the process alive, so exiting during the delay
            // skips the pass.
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void Run()
        {
            Thread.Sleep(5*60*1000);

            ClearTimeOutFiles(7);
            _isClearing = false;
        }

        public void ClearTimeOutFiles(int timeOutDays = 7)
        {
            List<string> directorys = new List<string>();
            directorys.Add(EnvironmentUtil.GetAppTempDir(false));
            directorys.Add(EnvironmentUtil.GetDocTempDir(true));

            directorys.ForEach(d =>
            {
                ClearTimeOutFiles(d, timeOutDays);
            });
        }

        public void ClearTimeOutFiles(string tempDirectory, int timeOutDays = 7)
        {
            // A missing directory is skipped without error.
            if (!Directory.Exists(tempDirectory))
            {
                return;
            }

            // The cutoff is now minus the given days. With 7, a file last written 8 days ago is
            // deleted and one written 6 days ago is kept; 0 removes every file written before now.
            DateTime timeOut = DateTime.Now.AddDays(-1 * timeOutDays);

            ClearTimeOutFiles(new DirectoryInfo(tempDirectory), timeOut);
        }

        private void ClearTimeOutFiles(DirectoryInfo directory, DateTime time)
        {
            foreach (var fileInfo in directory.GetFiles())
            {
                if (IsTimeOut(fileInfo, time))
                {
                    TryDelete(fileInfo);
                }
            }

            foreach (var item in directory.GetDirectories())
            {
                ClearTimeOutFiles(item, time);
            }
        }

        private bool IsTimeOut(FileInfo fileInfo, DateTime time)
        {
            return fileInfo.LastWriteTime < time;
        }

        private void TryDelete(FileInfo fileInfo)
        {
            try
            {
                // Resetting the attributes first lets read-only files be deleted. Any failure,
                // such as a file in use, leaves the file in place and is ignored.
                File.SetAttributes(fileInfo.FullName, FileAttributes.Normal);
                File.Delete(fileInfo.FullName);
            }
            catch
            { }
        }
    }
}
