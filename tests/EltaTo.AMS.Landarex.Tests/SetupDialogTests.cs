using System.Net;
using System.Windows.Input;
using Alvotor.Sockets.IP;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// The static address of the network setup: keys typed into the address boxes go through the
    /// IP filter, and Apply takes the text only when it is a whole address.
    /// </summary>
    public class SetupDialogTests
    {
        private static string Type(string text, params Key[] keys)
        {
            foreach (Key key in keys)
                text = UIDETextEditFilterIPAddress.ProcessKeypress(new ActionRequestMessage(key, false, PlayerActionSource.Keyboard), text);
            return text;
        }

        [Fact]
        public void StaticAddress_TypedDigitsBecomeAnAddressApplyAccepts()
        {
            string text = Type("", Key.D1, Key.D9, Key.D2, Key.D1, Key.D6, Key.D8, Key.OemPeriod, Key.D1, Key.Decimal, Key.NumPad1, Key.D0);
            Assert.Equal("192.168.1.10", text);

            IPAddress address;
            Assert.True(IPAddressTool.IsValid(text, out address));
            Assert.Equal(IPAddress.Parse("192.168.1.10"), address);
        }

        [Fact]
        public void StaticAddress_DigitsOrDotsThatCannotLeadToAnAddressAreRefused()
        {
            // 256 is too large for a group, so the 6 starts the next group.
            Assert.Equal("25.6", Type("25", Key.D6));
            Assert.Equal("192.", Type("192.", Key.OemPeriod));
            Assert.Equal("1.2.3.4", Type("1.2.3.4", Key.OemPeriod));
            Assert.Equal("1.2.3", Type("1.2.3.", Key.Back));

            IPAddress address;
            Assert.False(IPAddressTool.IsValid("1.2.3", out address));
            Assert.Null(address);
        }
    }
}
