using Alvotor.IRControl.MCERemote;
using Alvotor.IRControl.StreamzapRemote;
using Xunit;

namespace Alvotor.IRControl.Tests
{
    /// <summary>
    /// Raw input reports of the two receivers decoded to their remotes' buttons.
    /// </summary>
    public class RemoteButtonDecodingTests
    {
        [Fact]
        public void StreamzapReport_GivesItsButton()
        {
            StreamzapRemoteButtons button;
            Assert.True(StreamzapRemoteListener.TryDecode(new byte[] { 0x01, 0x07 }, out button));
            Assert.Equal(StreamzapRemoteButtons.Transport_Pause, button);
            Assert.False(StreamzapRemoteListener.TryDecode(new byte[] { 0x01, 0x23 }, out button));
        }

        [Fact]
        public void MceReports_GiveHelpGoToAndAdvButtons_OnlyFromTheMceReceiversPages()
        {
            Assert.Equal(MCERemoteButtons.Help, MCERemoteListener_Base.DecodeReport(0x0C, new byte[] { 0x01, 0x95, 0x00 }));
            Assert.Equal(MCERemoteButtons.GoTo, MCERemoteListener_Base.DecodeReport(0x0C, new byte[] { 0x01, 0x22, 0x02 }));
            Assert.Equal(MCERemoteButtons.AdvRecorded, MCERemoteListener_Base.DecodeReport(0xFFBC, new byte[] { 0x01, 0x48 }));
            Assert.Equal(MCERemoteButtons.Unknown, MCERemoteListener_Base.DecodeReport(0xFF00, new byte[] { 0x01, 0x48 }));
        }
    }
}
