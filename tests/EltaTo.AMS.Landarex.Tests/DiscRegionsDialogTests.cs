using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// The regions dialog of Setup > Disc > AnyDVD / Passkey: each press of a region button steps
    /// its choice, wrapping round. (Configuration itself needs WPF and does not load here.)
    /// </summary>
    public class DiscRegionsDialogTests
    {
        [Fact]
        public void RegionButtons_StepTheChoiceAndWrapRound()
        {
            var anyDvd = new DiscRegionChoice(false, 8, "Off");
            anyDvd.NextDvdRegion();
            anyDvd.NextBdRegion();
            Assert.Equal("1 Auto", anyDvd.DvdRegion + " " + anyDvd.BdRegion);
            anyDvd.NextBdRegion();
            Assert.Equal("Off", anyDvd.BdRegion);

            var passkey = new DiscRegionChoice(true, 2, "C");
            passkey.NextBdRegion();
            Assert.Equal("2 A", passkey.DvdRegion + " " + passkey.BdRegion);
        }
    }
}
