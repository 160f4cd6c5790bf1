using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvotor.Bluray;
using Alvotor.Bluray.Elements;
using Xunit;

namespace Alvotor.Bluray.Elements.Tests
{
    public partial class ReaderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bdmv-" + Guid.NewGuid().ToString("N"));

        public ReaderTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>Big-endian byte builder.</summary>
        private class Bytes
        {
            public readonly List<byte> B = new List<byte>();
            public Bytes U8(int v) { B.Add((byte)v); return this; }
            public Bytes U16(int v) { return U8(v >> 8).U8(v); }
            public Bytes U32(long v) { return U16((int)(v >> 16) & 0xFFFF).U16((int)v & 0xFFFF); }
            public Bytes Str(string s) { B.AddRange(Encoding.ASCII.GetBytes(s)); return this; }
            public Bytes Zero(int n) { for (int i = 0; i < n; i++) B.Add(0); return this; }
            public FileInfo Save(string path) { File.WriteAllBytes(path, B.ToArray()); return new FileInfo(path); }
        }

        [Fact]
        public void PlaylistFile_ParsesPlayItemsAndStreams()
        {
            var f = new Bytes();
            f.Str("MPLS").Str("0200").U32(58).U32(0).U32(0).Zero(20);
            // AppInfoPlayList: length 14, reserved, playback type, count, UO mask, flags, reserved
            f.U32(14).U8(0).U8(1).U16(0).Zero(8).U8(0x40).U8(0);
            // PlayList: length, reserved, 1 play item, 0 subpaths
            f.U32(2 + 2 + 2 + 2 + 32 + 2 + 14 + 3 * 16).Zero(2).U16(1).U16(0);
            // PlayItem: length, clip "00001" "M2TS", reserved, not multi-angle, STC id, in/out time, UO, flags, still mode/time
            f.U16(32 + 2 + 14 + 3 * 16).Str("00001").Str("M2TS").U8(0).U8(1).U8(0).U32(45000 * 10).U32(45000 * 70).Zero(8).U8(0).U8(0).U16(0);
            // STNTable: length, reserved, 1 video, 1 audio, 1 PG, no other streams, reserved
            f.U16(14 + 3 * 16).Zero(2).U8(1).U8(1).U8(1).U8(0).U8(0).U8(0).U8(0).Zero(5);
            // Each stream: entry (length 9, from the play item, PID) and attributes (length 5)
            f.U8(9).U8(1).U16(0x1011).Zero(6).U8(5).U8(0x1b).U8(0x62).Zero(3);
            f.U8(9).U8(1).U16(0x1100).Zero(6).U8(5).U8(0x83).U8(0x61).Str("eng");
            f.U8(9).U8(1).U16(0x1200).Zero(6).U8(5).U8(0x90).Str("deu").Zero(1);

            MoviePlayListFile mpls = Reader.PlaylistFile(f.Save(Path.Combine(_dir, "00800.mpls")));

            Assert.Equal("0200", mpls.Version);
            Assert.True(mpls.AppInfoPlayList.AudioMixFlag);
            PlayItem item = Assert.Single(mpls.PlayList.PlayItems);
            Assert.Equal("00001", item.ClipInformationFileName);
            Assert.Equal(TimeSpan.FromSeconds(60), item.Duration);
            StreamAttributes video = Assert.Single(item.STNTable.PrimaryVideoStreams).Attributes;
            Assert.Equal(VideoFormat._1080p, video.VideoFormat);
            StreamEntryAndAttributes audio = Assert.Single(item.STNTable.PrimaryAudioStreams);
            Assert.Equal(0x1100, audio.Entry.RefToStreamPID);
            Assert.Equal(StreamCodingType.Audio_Primary_Dolby_TrueHD, audio.Attributes.StreamCodingType);
            Assert.Equal(AudioFormat.MultiChannel, audio.Attributes.AudioFormat);
            Assert.Equal("eng", audio.Attributes.Language);
            Assert.Equal("deu", Assert.Single(item.STNTable.PrimaryPGStreams).Attributes.Language);
        }

        [Fact]
        public void IndexFile_ParsesAppInfoAndTitles()
        {
            var f = new Bytes();
            f.Str("INDX").Str("0200").U32(78).U32(0).Zero(24);
            // AppInfoBDMV: length 34, start in 3D with stereoscopic content, 1080p at 24 fps, user data
            f.U32(34).U8(0x60).U8(0x62).Str("MY DISC".PadRight(32));
            // Indexes: length, FirstPlayback and TopMenu (HDMV movie objects 0 and 1), one title
            f.U32(4 + 12 + 12 + 2 + 12);
            f.U8(0x40).Zero(3).U8(0x00).U8(0).U16(0).Zero(4);
            f.U8(0x40).Zero(3).U8(0x40).U8(0).U16(1).Zero(4);
            f.U16(1).U8(0x40).Zero(3).U8(0x00).U8(0).U16(5).Zero(4);

            IndexFile index = Reader.IndexFile(f.Save(Path.Combine(_dir, "index.bdmv")));

            Assert.Equal(OutputMode._3D, index.AppInfo.InitialOutputModePreference);
            Assert.True(index.AppInfo.StereoscopicContentExists);
            Assert.Equal(VideoFormat._1080p, index.AppInfo.VideoFormat);
            Assert.Equal(FrameRate._24, index.AppInfo.FrameRate);
            Assert.Equal("MY DISC", index.AppInfo.UserData.Trim());
            Assert.Equal(PlaybackType.HDMV_Interactive, index.TopMenu.PlaybackType);
            Title title = Assert.Single(index.Titles);
            Assert.Equal(ObjectType.HDMV, title.ObjectType);
            Assert.Equal(5, title.MovieObjectID);
        }
    }
}
