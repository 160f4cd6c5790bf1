using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard;
using EltaTo.Config;
using EltaTo.SNEBS;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// What the rest of the system sends a running player: SNEBS events from another member on
    /// the loopback bus reach the player's listener, which PlayerCore joins to its list refresh,
    /// licence fetch and power handler. The power handler itself (Rebootski) is never called here.
    /// </summary>
    public class PlayerCoreEventsTests : IDisposable
    {
        private readonly SNEBSClient _sender;
        private readonly SNEBSClient _player;
        private readonly PlayerSnebsListener _listener;
        private readonly List<string> _heard = new List<string>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);

        public PlayerCoreEventsTests()
        {
            SNEBSClient.DefaultInterface = "127.0.0.1";
            SNEBSClient.DefaultPort = 25358;
            _sender = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER, SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER);
            _player = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, 0);
            _listener = new PlayerSnebsListener(_player);
            _listener.OnLibraryChanged += () => Heard("library");
            _listener.OnLicenseChanged += () => Heard("licence");
            _listener.OnPowerRequest += action => Heard(action.ToString());
            _player.Start();
            _sender.Start();
        }

        public void Dispose()
        {
            _sender.Stop();
            _player.Stop();
        }

        private void Heard(string what)
        {
            lock (_heard) _heard.Add(what);
            _signal.Set();
        }

        /// <summary>
        /// Sends the events and returns what the player heard once it heard the expected count.
        /// </summary>
        private List<string> Send(int expected, params string[] uris)
        {
            foreach (string uri in uris) _sender.SendEventMsg(uri, Guid.NewGuid().ToString());
            for (int i = 0; i < 50; i++)
            {
                lock (_heard) if (_heard.Count >= expected) break;
                _signal.WaitOne(100);
            }
            Thread.Sleep(200);
            lock (_heard) return new List<string>(_heard);
        }

        [Fact]
        public void ServerLibraryEvents_AskForAListRefresh()
        {
            List<string> heard = Send(3, SNEBSURI.PLAYER_MODE_CHANGED, SNEBSURI.VIDEO_PROGRAM_ADDED, SNEBSURI.CATEGORY_REMOVED, SNEBSURI.STORAGE_LOCATION_REMOVED);
            Assert.Equal(new[] { "library", "library", "library" }, heard);
        }

        [Fact]
        public void AllPlayersOffAndReboot_ReachThePowerHandlerAsPowerActions()
        {
            List<string> heard = Send(2, SNEBSURI.SYSTEM_SHUTDOWN_NOW, SNEBSURI.PLAYER_SHUTDOWN_NOW, SNEBSURI.PLAYER_REBOOT_NOW);
            Assert.Equal(new[] { PlayerAction.Power_Off.ToString(), PlayerAction.Power_Restart.ToString() }, heard);
        }

        [Fact]
        public void LicenceAgentEvents_AskForTheNewLicence()
        {
            List<string> heard = Send(1, SNEBSURI.LICENSEAGENT_LICENSE_UPDATED, SNEBSURI.LICENSEAGENT_MACADDRESS_REQUEST);
            Assert.Equal(new[] { "licence" }, heard);
        }
    }

    /// <summary>
    /// Landarex's configuration and audio presets, saved under the names the core uses, are what
    /// the setup's Backup and Reset (018 ConfigurationBackupRestoreTool) find.
    /// </summary>
    public class PlayerFileNamesTests
    {
        [Fact]
        public void SavedConfigurationAndPresets_AreInTheBackupList()
        {
            string root = Path.Combine(Path.GetTempPath(), "landarex-names-" + Guid.NewGuid().ToString("N"));
            string oldRoot = DataLocations.Root, oldUserRoot = DataLocations.UserRoot;
            try
            {
                DataLocations.Root = Path.Combine(root, "common");
                DataLocations.UserRoot = Path.Combine(root, "user");
                DirectoryInfo user = DataLocations.UserSpecific(DataLocations.LANDAREX);
                DirectoryInfo common = DataLocations.Common(DataLocations.LANDAREX);
                user.Create();
                common.Create();
                File.WriteAllText(Path.Combine(user.FullName, PlayerCore.CONFIG_FILE_NAME), "<Configuration />");
                var presets = new AudioWizardConfiguration();
                presets.Entries.Add(new AudioWizardConfigurationEntry { Name = "Receiver", Device = "HDMI" });
                presets.SaveToFile(new FileInfo(Path.Combine(common.FullName, PlayerCore.AUDIO_WIZARD_FILE_NAME)));

                Dictionary<string, DirectoryInfo> files = ConfigurationBackupRestoreTool.Files(true);
                Assert.Equal(user.FullName.TrimEnd(Path.DirectorySeparatorChar), files[PlayerCore.CONFIG_FILE_NAME].FullName.TrimEnd(Path.DirectorySeparatorChar));
                Assert.Equal(common.FullName.TrimEnd(Path.DirectorySeparatorChar), files[PlayerCore.AUDIO_WIZARD_FILE_NAME].FullName.TrimEnd(Path.DirectorySeparatorChar));
            }
            finally
            {
                DataLocations.Root = oldRoot;
                DataLocations.UserRoot = oldUserRoot;
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
