using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Alvotor.AppCtrl
{
    /// <summary>
    /// Downloads a program's installer and runs it silently on a background thread; the AnyDVD and
    /// Passkey install agents build on it. The events are raised on the synchronization context of
    /// the caller of Start (the UI thread), or on the background thread when there is none.
    /// </summary>
    public abstract class InstallAgent
    {
        public delegate void StartedDelegate(object sender);
        public delegate void StatusUpdateDelegate(object sender, string statusMessage);
        public delegate void CompletedDelegate(object sender, bool rebootRecommended, Exception error);

        public event StartedDelegate OnStarted;
        public event StatusUpdateDelegate OnStatusUpdate;
        public event CompletedDelegate OnCompleted;

        private TimeSpan _delayBetweenSteps = TimeSpan.Zero;
        private SynchronizationContext _context;

        /// <summary>
        /// Pause after each status message, so that it can be read.
        /// </summary>
        public TimeSpan DelayBetweenSteps
        {
            get { return _delayBetweenSteps; }
            set { _delayBetweenSteps = value; }
        }

        /// <summary>
        /// Downloads the installer from url to setupFile in the temporary folder, runs it with /S,
        /// then runs afterInstall (may be null) on the background thread.
        /// </summary>
        protected void Start(string url, string setupFile, Action afterInstall)
        {
            _context = SynchronizationContext.Current;
            Thread thread = new Thread(() => Run(url, Path.Combine(Path.GetTempPath(), setupFile), afterInstall));
            thread.IsBackground = true;
            thread.Name = setupFile;
            thread.Start();
        }

        private void Run(string url, string setup, Action afterInstall)
        {
            StartedDelegate started = OnStarted;
            if (started != null) Raise(() => started(this));

            Exception error = null;
            try
            {
                Status("Downloading...");
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, setup);
                }

                Status("Installing...");
                RunAndWait(setup, "/S");

                if (afterInstall != null) afterInstall();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                try { File.Delete(setup); } catch { }
            }
            Completed(error == null, error);
        }

        /// <summary>
        /// Runs a program without a window and waits for it; a non-zero exit code throws.
        /// </summary>
        internal static void RunAndWait(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(Path.GetFileName(fileName) + " failed with exit code " + process.ExitCode);
            }
        }

        protected void Status(string message)
        {
            StatusUpdateDelegate statusUpdate = OnStatusUpdate;
            if (statusUpdate != null) Raise(() => statusUpdate(this, message));
            if (_delayBetweenSteps > TimeSpan.Zero) Thread.Sleep(_delayBetweenSteps);
        }

        private void Completed(bool rebootRecommended, Exception error)
        {
            CompletedDelegate completed = OnCompleted;
            if (completed != null) Raise(() => completed(this, rebootRecommended, error));
        }

        private void Raise(Action action)
        {
            if (_context != null) _context.Send(delegate { action(); }, null);
            else action();
        }
    }
}
