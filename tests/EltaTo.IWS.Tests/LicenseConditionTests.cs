using System;
using System.IO;
using System.Linq;
using EltaTo.Config;
using EltaTo.IWS.Licensing;
using Xunit;

namespace EltaTo.IWS.Tests
{
    /// <summary>
    /// License.DetermineCondition_AtAgent on License.xml files as the agent loads them. No test
    /// builds a licence that passes.
    /// </summary>
    public class LicenseConditionTests : IDisposable
    {
        private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iws-lic-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            _dir.Delete(true);
        }

        // A licence as the server would word it for another machine, with the server's sum, written
        // to License.xml and read back the way the agent reads it.
        private License SaveAndLoad(Action<License> beforeSum, Action<License> afterSum)
        {
            License license = new License() { ModelId = "AX", HwSerialNo = "HW-1", SwSerialNo = "AX01-T", Created = DateTime.Now.AddDays(-10), Enabled = true };
            license.AddMACAddress("00-11-22-33-44-55");
            license.Feature_HasMode_Video = true;
            beforeSum(license);
            license.Md5Sum = License.GenerateMD5Sum(license);
            afterSum(license);
            FileInfo file = new FileInfo(Path.Combine(_dir.FullName, "License.xml"));
            ConfigurationTool<License>.SaveToRobustFile(file, license);
            return ConfigurationTool<License>.LoadFromRobustFile(new FileInfo(file.FullName));
        }

        [Fact]
        public void EditedLicenseFile_IsTampered_AndStaysSo()
        {
            // The file edited to this machine's MAC and a larger storage cap, the sum left as it was.
            License loaded = SaveAndLoad(l => { }, l => { l.MACAddresses.Clear(); l.AddMACAddress(License.ListLocalMacAddresses().First().ToString()); l.Feature_StorageLimit_GB = 5000; });
            Assert.Equal(LicenseCondition.Tampered, License.DetermineCondition_AtAgent(loaded));

            // The agent stores the verdict with a fresh sum; the file must not pass on the next load
            // (with the other machine's MAC, so that only the stored verdict gives Tampered).
            loaded.Condition = LicenseCondition.Tampered;
            loaded.MACAddresses.Clear();
            loaded.AddMACAddress("00-11-22-33-44-55");
            loaded.Md5Sum = License.GenerateMD5Sum(loaded);
            Assert.Equal(LicenseCondition.Tampered, License.DetermineCondition_AtAgent(loaded));
        }

        [Fact]
        public void LicenseOfOtherMachine_IsWrongHardware()
        {
            License loaded = SaveAndLoad(l => { }, l => { });
            Assert.Equal(LicenseCondition.WrongHardware, License.DetermineCondition_AtAgent(loaded));
        }

        [Fact]
        public void LeaseOver_IsExpired()
        {
            License loaded = SaveAndLoad(l => { l.Created = DateTime.Now.AddDays(-40); l.ExpiresDays = 30; }, l => { });
            Assert.Equal(LicenseCondition.Expired, License.DetermineCondition_AtAgent(loaded));
        }

        [Fact]
        public void DisabledLicense_IsDisabled()
        {
            License loaded = SaveAndLoad(l => l.Enabled = false, l => { });
            Assert.Equal(LicenseCondition.Disabled, License.DetermineCondition_AtAgent(loaded));
        }
    }
}
