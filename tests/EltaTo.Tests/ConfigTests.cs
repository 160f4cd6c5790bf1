using System.IO;
using System.Linq;
using Alvotor.Logging;
using EltaTo.Config;
using Xunit;

namespace EltaTo.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void RobustFileLoadsBackEqualAndFallsBackToOld()
        {
            using (TempFolder temp = new TempFolder())
            {
                // Like the programs, every call gets a fresh FileInfo.
                string file = Path.Combine(temp.Directory.FullName, "Config", "Test.xml");
                ConfigurationBase first = new ConfigurationBase { LogFilter = LogLevel.Error, SnebsLogFilter = LogLevel.Warning };
                ConfigurationTool<ConfigurationBase>.SaveToRobustFile(new FileInfo(file), first);
                ConfigurationBase second = new ConfigurationBase { LogFilter = LogLevel.Critical, SnebsLogFilter = LogLevel.Info };
                ConfigurationTool<ConfigurationBase>.SaveToRobustFile(new FileInfo(file), second);

                ConfigurationBase loaded = ConfigurationTool<ConfigurationBase>.LoadFromRobustFile(new FileInfo(file));
                Assert.Equal(LogLevel.Critical, loaded.LogFilter);
                Assert.Equal(LogLevel.Info, loaded.SnebsLogFilter);
                Assert.False(File.Exists(file + ".new"));

                // The file is lost: the copy kept from the save before is loaded.
                File.Delete(file);
                loaded = ConfigurationTool<ConfigurationBase>.LoadFromRobustFile(new FileInfo(file));
                Assert.Equal(LogLevel.Error, loaded.LogFilter);
                Assert.Equal(LogLevel.Warning, loaded.SnebsLogFilter);
            }
        }

        [Fact]
        public void BackupListsTheConfigurationFilesThatExist()
        {
            using (TempFolder temp = new TempFolder())
            {
                DataLocations.Root = Path.Combine(temp.Directory.FullName, "common");
                DataLocations.UserRoot = Path.Combine(temp.Directory.FullName, "user");
                DataLocations.Common(DataLocations.AKEMI).Create();
                File.WriteAllText(DataLocations.Common(DataLocations.AKEMI).FullName + "AMSServerConfig.xml", "<x/>");
                DataLocations.UserSpecific(DataLocations.LANDAREX).Create();
                File.WriteAllText(DataLocations.UserSpecific(DataLocations.LANDAREX).FullName + "Wallpaper.jpg", "");

                var existing = ConfigurationBackupRestoreTool.Files(true);
                Assert.Equal(new[] { "AMSServerConfig.xml", "Wallpaper.jpg" }, existing.Keys.OrderBy(k => k).ToArray());
                Assert.Equal(DataLocations.Common(DataLocations.AKEMI).FullName.TrimEnd(Path.DirectorySeparatorChar), existing["AMSServerConfig.xml"].FullName.TrimEnd(Path.DirectorySeparatorChar));

                var all = ConfigurationBackupRestoreTool.Files(false);
                Assert.Equal(8, all.Count);
                Assert.Equal(DataLocations.Common(DataLocations.LOGSERVER).FullName.TrimEnd(Path.DirectorySeparatorChar), all["ElderaLogServerConfig.xml"].FullName.TrimEnd(Path.DirectorySeparatorChar));
            }
        }
    }
}
