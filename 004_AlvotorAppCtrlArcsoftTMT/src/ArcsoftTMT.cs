/*
 * Declares enumerations for the player version choice, audio output modes, keys and playback
 * commands, each member given an explicit integer so its numeric value stays fixed whatever the
 * declaration order.
 */
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.Extensions;
using Alvotor.AppCtrl.ArcsoftTMT.Settings;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
    public enum ArcsoftTMTVersion
    {
        TestNotepad = 0,

        Auto = 1,

        TMT30 = 2,

        TMT50 = 3,

        TMT53 = 4
    }

    public enum ArcsoftTMTAudioMode
    {
        Headphones                  = 0,
        Stereo_TwoPointZero         = 1,
        Surround_FivePointOne       = 2,
        Surround_SevenPointOne      = 3,
        SPDIF_Original              = 4,
        SPDIF_DTS                   = 5,
        SPDIF_DolbyDigital          = 6,
        HDMI_Original               = 7,
        HDMI_DTS                    = 8,
        HDMI_DolbyDigital           = 9,
        HDMI_Smart                  = 10,
        HDMI_MixToPCMUncompressed   = 11
    }

    /// <summary>
    /// Members are not in numeric order; the explicit values decide each integer, so (Key)13 is
    /// Enter and (int)Key.Left is 37.
    /// </summary>
    public enum Key
    {
        Up      = 38,
        Down    = 40,
        Left    = 37,
        Right   = 39,
        Enter   = 13,
        Audio   = 65,
        Subpic  = 83
    }

    /// <summary>
    /// Values run 0 to 14 with no gaps, matching declaration order.
    /// </summary>
    public enum Command
    {
        Play        = 0,
        Pause       = 1,
        Stop        = 2,
        Forward     = 3,
        Backward    = 4,
        Prev        = 5,
        Next        = 6,
        Resume      = 7,
        Menu        = 8,
        Popup       = 9,
        Info        = 10,
        Chapter     = 11,
        Audio       = 12,
        Subtitle    = 13,
        Title       = 14
    }
}
