using System;
using System.IO;
using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.AppCtrl.ArcsoftTMT.Settings;
using Xunit;

namespace Alvotor.AppCtrl.ArcsoftTMT.Tests
{
    public class ArcsoftTMTTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tmt-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ArcsoftTMTTests()
        {
            // The application data folder the player's settings live in (Mono reads XDG_CONFIG_HOME).
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_root, true);
        }

        private string WriteIni(string folder, string name, string text)
        {
            string dir = Path.Combine(_root, "ArcSoft", folder);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void Settings_ReadChangeAndSaveTheTMT53File()
        {
            string file = WriteIni(Path.Combine("Arcsoft TotalMedia Theatre 5(Media Center)", "5.3"), "MCEPlayDVD.ini",
                "[General]\r\nAudioMode=5\r\nAudioMixingMode=2\r\n2DTo3D=0\r\nLayout=769\r\nDepthOffset=20\r\nPureReadMode=2\r\n");

            var settings = new ArcsoftTMTSettings(ArcsoftTMTVersion.TMT53);
            Assert.True(settings.Exists);
            Assert.Equal(ArcsoftTMTAudioMode.SPDIF_DolbyDigital, settings.Audio);
            ArcsoftTMT3DSettings threeD = settings.ThreeD;
            Assert.Equal(ArcsoftTMT3DSourceFileLayout.Anaglyph, threeD.SourceFileLayout);
            Assert.False(threeD.AutodetectSourceFileLayout);
            Assert.Equal(30, threeD.DepthPerception);
            Assert.Equal(ArcsoftTMT3DTVConfiguration.LCD_Micropolarized, threeD.TvConfiguration);

            settings.Audio = ArcsoftTMTAudioMode.HDMI_Smart;
            threeD.AutodetectSourceFileLayout = true;
            threeD.SwapLeftRightForEyeStrain = true;
            settings.ThreeD = threeD;
            settings.Save();

            var reread = new ArcsoftTMTSettings(ArcsoftTMTVersion.TMT53);
            Assert.Equal(ArcsoftTMTAudioMode.HDMI_Smart, reread.Audio);
            Assert.True(reread.ThreeD.AutodetectSourceFileLayout);
            Assert.True(reread.ThreeD.SwapLeftRightForEyeStrain);
            string text = File.ReadAllText(file);
            Assert.Contains("Layout=4080", text);
            Assert.Contains("3DFlag=1", text);
        }

        [Fact]
        public void Settings_TMT30HasItsOwnAudioCodesAndNo3D()
        {
            // A missing file is reported, not thrown.
            Assert.False(new ArcsoftTMTSettings(ArcsoftTMTVersion.TMT30).Exists);

            string file = WriteIni(Path.Combine("Arcsoft TotalMedia Theatre 3(Vista Media Center)", "3.0"), "PlayDVD.ini",
                "[General]\r\nAudioMode=7\r\n");

            var settings = new ArcsoftTMTSettings(ArcsoftTMTVersion.TMT30);
            Assert.Equal(ArcsoftTMTAudioMode.Headphones, settings.Audio);
            settings.Audio = ArcsoftTMTAudioMode.Surround_FivePointOne;
            settings.ThreeD = new ArcsoftTMT3DSettings();
            settings.Save();

            string text = File.ReadAllText(file);
            Assert.Contains("AudioMode=4", text);
            Assert.DoesNotContain("Layout", text);
        }

        [Fact]
        public void Helpers_3DTextsAndCommandSwitches()
        {
            Assert.Equal(ArcsoftTMT3DSourceFileLayout.Left_Right, ArcsoftTMT3DSourceFileLayoutHelper.Parse("line left"));
            Assert.Equal(ArcsoftTMT3DSourceFileLayout.Checkerboard,
                ArcsoftTMT3DSourceFileLayoutHelper.Parse(ArcsoftTMT3DSourceFileLayoutHelper.ToPrettyString(ArcsoftTMT3DSourceFileLayout.Checkerboard)));
            Assert.Equal(ArcsoftTMT3DSourceFileLayout.TwoD, ArcsoftTMT3DSourceFileLayoutHelper.Parse("nonsense"));
            Assert.Equal(ArcsoftTMT3DTVConfiguration.Other, ArcsoftTMT3DTVConfigurationHelper.Next(ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV));
            Assert.Equal(ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV, ArcsoftTMT3DTVConfigurationHelper.Prev(ArcsoftTMT3DTVConfiguration.Other));
            Assert.Equal(ArcsoftTMT3DTVConfiguration.AMD_HD3D, ArcsoftTMT3DTVConfigurationHelper.Parse("amd hd3d"));
            Assert.Equal("-chapter 1", CommandHelper.ToParameters(Command.Chapter, -4));
        }
    }
}
