using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using Alvotor.AppCtrl.Passkey.Management;

namespace Alvotor.AppCtrl.Passkey.Agent
{
    /// <summary>
    /// Downloads and silently installs Passkey on a background thread, then stores the
    /// registration keys and regions. The events are raised on the synchronization context of
    /// the caller of Install (the UI thread), or on the background thread when there is none.
    /// </summary>
    public class InstallUpdateAgent
    {
        private const string SETTINGS_KEY = "SOFTWARE\\DVDFab\\Passkey";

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

        public void Install(string url, DVDRegionMode dvdRegion, BDRegionMode bdRegion, string keyBD, string keyDVD)
        {
            _context = SynchronizationContext.Current;
            Thread thread = new Thread(() => Run(url, dvdRegion, bdRegion, keyBD, keyDVD));
            thread.IsBackground = true;
            thread.Name = "Passkey Install";
            thread.Start();
        }

        private void Run(string url, DVDRegionMode dvdRegion, BDRegionMode bdRegion, string keyBD, string keyDVD)
        {
            StartedDelegate started = OnStarted;
            if (started != null) Raise(() => started(this));

            string setup = Path.Combine(Path.GetTempPath(), "PasskeySetup.exe");
            Exception error = null;
            try
            {
                Status("Downloading...");
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, setup);
                }

                Status("Installing...");
                using (Process process = Process.Start(new ProcessStartInfo(setup, "/S") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new InvalidOperationException("Installer failed with exit code " + process.ExitCode);
                }

                Status("Registering...");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
                {
                    key.SetValue("DVDKey", keyDVD ?? "");
                    key.SetValue("BDKey", keyBD ?? "");
                    key.SetValue("DVDRegion", (int)dvdRegion);
                    key.SetValue("BDRegion", bdRegion.ToString());
                }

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

        private void Status(string message)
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
