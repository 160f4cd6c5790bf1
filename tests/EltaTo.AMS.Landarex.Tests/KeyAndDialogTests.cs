using System.Windows.Input;
using Alvotor.WPF;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    public class KeyAndDialogTests
    {
        private static ActionRequestMessage Press(Key key, bool shifted = false)
        {
            return new ActionRequestMessage(key, shifted, PlayerActionSource.Keyboard);
        }

        [Fact]
        public void KeyUtilities_UsLayoutBothWays()
        {
            Assert.Equal("%", KeyUtilities.KeyToString(Key.D5, true));
            Assert.Equal(":", KeyUtilities.KeyToString(Key.Oem1, true));
            Assert.Equal("q", KeyUtilities.KeyToString(Key.Q, false));
            Assert.Equal(7, KeyUtilities.KeyToNumber(Key.NumPad7));
            Assert.Equal(-1, KeyUtilities.KeyToNumber(Key.Enter));
            Assert.False(KeyUtilities.IsKeyPrintable(Key.Enter));

            bool shifted;
            Assert.Equal(Key.D1, KeyUtilities.StringToKey("!", out shifted, Key.Escape));
            Assert.True(shifted);
            Assert.Equal(Key.PageDown, KeyUtilities.StringToKey("pagedown", out shifted, Key.Escape));
            Assert.False(shifted);
            Assert.Equal(Key.Escape, KeyUtilities.StringToKey("no-such-key", out shifted, Key.Escape));
        }

        [Fact]
        public void NiceNameFilter_TakesLettersDigitsSpaceUpTo15()
        {
            Assert.Equal("abC", UIDETextEditFilterNiceName.ProcessKeypress(Press(Key.C, true), "ab"));
            Assert.Equal("ab", UIDETextEditFilterNiceName.ProcessKeypress(Press(Key.OemComma), "ab"));
            Assert.Equal("a", UIDETextEditFilterNiceName.ProcessKeypress(Press(Key.Back), "ab"));
            Assert.Equal("123456789012345", UIDETextEditFilterNiceName.ProcessKeypress(Press(Key.D6), "1234567890123456"));
        }

        [Fact]
        public void UrlAndBookmarkFilters_TakeTheirOwnCharacters()
        {
            string url = "";
            foreach (var press in new[] { Press(Key.H), Press(Key.T), Press(Key.T), Press(Key.P), Press(Key.Oem1, true), Press(Key.Oem2),
                                          Press(Key.Oem5), Press(Key.A), Press(Key.OemPeriod), Press(Key.D1, true), Press(Key.OemMinus, true) })
                url = UIDETextEditFilterUrl.ProcessKeypress(press, url);
            Assert.Equal("http://a.1_", url);

            Assert.Equal("Scene #", EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList.UIDETextEditFilterBookmarkDescription.ProcessKeypress(Press(Key.D3, true), "Scene "));
            Assert.Equal(new string('x', 25), EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList.UIDETextEditFilterBookmarkDescription.ProcessKeypress(Press(Key.Y), new string('x', 26)));
        }

        [Fact]
        public void PlayerActionHelper_ParsesNamesAndWireNumbers()
        {
            Assert.Equal(PlayerAction.Transport_Play, PlayerActionHelper.Parse("transport_play"));
            Assert.Equal(PlayerAction.Enter, PlayerActionHelper.Parse(70));
            Assert.Equal(PlayerAction.Noop, PlayerActionHelper.Parse(9999));
        }
    }
}
