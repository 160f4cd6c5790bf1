using System;
using System.IO;
using Alvotor.Utilities.INI;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class INIFileTests
    {
        [Fact]
        public void INIFile_ReadsChangesAndWritesBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var file = new FileInfo(Path.Combine(dir, "PlayDVD.ini"));
                File.WriteAllText(file.FullName, "; player settings\r\n[General]\r\nAudioMode=2\r\nName = Theatre\r\n\r\n[Other]\r\nX=1\r\n");

                var ini = new INIFile(file);
                Assert.True(ini.HasSection("general"));
                Assert.Equal(2, ini.ReadInt("General", "AudioMode"));
                Assert.Equal("Theatre", ini.ReadString("General", "Name"));
                Assert.False(ini.HasKey("General", "Missing"));
                Assert.Equal(0, ini.ReadInt("General", "Missing"));

                ini.WriteInt("General", "AudioMode", 5);
                ini.WriteBool("General", "AVSync", true);
                ini.WriteString(@"Filters\Audio", "DRC", "0");
                ini.Save();

                var again = new INIFile(file);
                Assert.Equal(5, again.ReadInt("General", "AudioMode"));
                Assert.True(again.ReadBool("General", "AVSync"));
                Assert.False(again.ReadBool(@"Filters\Audio", "DRC"));
                Assert.Equal(1, again.ReadInt("Other", "X"));
                string text = File.ReadAllText(file.FullName);
                Assert.StartsWith("; player settings", text);
                Assert.True(text.IndexOf("AVSync=1") < text.IndexOf("[Other]"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
