using Alvotor.Bluray.Elements;
using Xunit;

namespace Alvotor.Bluray.Elements.Tests
{
    public partial class ReaderTests
    {
        [Fact]
        public void PlaylistFile_ReadsATwoAnglePlayItemAndTheItemAfterIt()
        {
            var f = new Bytes();
            f.Str("MPLS").Str("0200").U32(58).U32(0).U32(0).Zero(20);
            f.U32(14).U8(0).U8(1).U16(0).Zero(8).U8(0x40).U8(0);
            f.U32(6 + 62 + 50).Zero(2).U16(2).U16(0);
            // Multi-angle item: 2 angles (one entry after the item's own clip), seamless bit only, empty STN table
            f.U16(60).Str("00001").Str("M2TS").U8(0).U8(0x10).U8(0).U32(0).U32(45000).Zero(8).U8(0).U8(0).U16(0);
            f.U8(2).U8(0x01).Str("00002").Str("M2TS").U8(0).U16(14).Zero(14);
            f.U16(48).Str("00003").Str("M2TS").U8(0).U8(1).U8(0).U32(0).U32(45000).Zero(8).U8(0).U8(0).U16(0).U16(14).Zero(14);

            MoviePlayListFile mpls = Reader.PlaylistFile(f.Save(System.IO.Path.Combine(_dir, "00801.mpls")));

            Assert.Equal(2, mpls.PlayList.PlayItems.Count);
            Assert.True(mpls.PlayList.PlayItems[0].IsSeamlessAngleChange);
            Assert.Equal(0, mpls.PlayList.PlayItems[0].IsDifferentAudios);
            Assert.Equal("00003", mpls.PlayList.PlayItems[1].ClipInformationFileName);
        }
    }
}
