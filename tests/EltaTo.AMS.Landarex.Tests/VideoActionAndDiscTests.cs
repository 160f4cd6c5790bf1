using System;
using System.IO;
using EltaTo.AMS.Landarex.Core.OpticalDrive;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.Media.Video.Bookmarks;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// The program action dialog's Play (and the lists' Play) start a program at its start
    /// bookmark; the disc dialog's Play hands the player the disc's index file.
    /// </summary>
    public class VideoActionAndDiscTests
    {
        [Fact]
        public void Play_StartsAtTheProgramsStartBookmark()
        {
            Guid program = Guid.NewGuid();
            var start = new VBookmark { Type = VBookmarkType.DvdGeneric, Title = 3, Position = 4500, Audio = 1, Subpic = 2 };

            StartParameters sp = StartParameters.FromBookmark("SW-1", program, start);
            Assert.Equal(program, sp.ProgramGuid);
            Assert.Equal(3, sp.StartBookmark.Title);
            Assert.Equal(4500L, sp.StartBookmark.Position);
            Assert.Equal(2, sp.StartBookmark.Subpic);
            Assert.True(sp.TryToPlayMovie);

            start = new VBookmark { Type = VBookmarkType.MsDvd, MSDvdBookmark = "AAEC" };
            Assert.Equal("AAEC", StartParameters.FromBookmark("SW-1", program, start).StartBookmark.MSDvdBookmark);

            // Without a start bookmark the program plays from its beginning.
            Assert.Null(StartParameters.FromBookmark("SW-1", program, null).StartBookmark);
        }

        [Fact]
        public void DiscPlay_OpensTheBlurayIndexElseTheDvdIfo()
        {
            var root = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "disc-" + Guid.NewGuid().ToString("N")));
            try
            {
                root.Create();
                Assert.Null(OpticalDiscInfo.FindIndexFile(root));

                Directory.CreateDirectory(Path.Combine(root.FullName, "VIDEO_TS"));
                File.WriteAllText(Path.Combine(root.FullName, "VIDEO_TS", "VIDEO_TS.IFO"), "");
                Assert.Equal(".IFO", OpticalDiscInfo.FindIndexFile(root).Extension);

                Directory.CreateDirectory(Path.Combine(root.FullName, "BDMV"));
                File.WriteAllText(Path.Combine(root.FullName, "BDMV", "index.bdmv"), "");
                Assert.Equal(".bdmv", OpticalDiscInfo.FindIndexFile(root).Extension);
            }
            finally
            {
                root.Delete(true);
            }
        }
    }
}
