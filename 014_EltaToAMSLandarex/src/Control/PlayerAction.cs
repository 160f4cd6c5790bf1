/*
 * Defines the numbered player actions that requests carry, helpers that turn text or integers into
 * them, and the enums for key direction, Guid-based actions and request sources. The actions are
 * grouped in numbered blocks with gaps between groups. Several members are chained from the one
 * before, so inserting a member inside a chain shifts every later value in that chain. Both parse
 * helpers fall back to Noop instead of throwing.
 */
using System;

namespace EltaTo.AMS.Landarex.Control
{
    public static class PlayerActionHelper
    {
        /// <summary>
        /// Compares names case-insensitively, so "transport_play" gives Transport_Play. It then
        /// parses the canonical name it found, so Enum.Parse never sees the caller's casing. Null
        /// or unknown text gives Noop.
        /// </summary>
        public static PlayerAction Parse(string playerAction)
        {
            foreach (string name in Enum.GetNames(typeof(PlayerAction)))
            {
                if (name.Equals(playerAction, StringComparison.OrdinalIgnoreCase))
                {
                    return (PlayerAction)Enum.Parse(typeof(PlayerAction), name);
                }
            }

            return PlayerAction.Noop;
        }

        /// <summary>
        /// Only defined values are accepted. For example, 102 falls in the gap after
        /// Transport_Pause and returns Noop, while 103 gives Transport_Stop.
        /// </summary>
        public static PlayerAction Parse(int playerAction)
        {
            if (Enum.IsDefined(typeof(PlayerAction), playerAction))
                return (PlayerAction)playerAction;

            return PlayerAction.Noop;
        }
    }

    public enum PlayerAction
    {
        Noop = 0,
        KeyPress = 1,

        Window_Fullscreen = 10,
        Window_Windowed = 11,
        Window_FullscreenWindowedToggle = 12,

        ScreenResolution_Reset = 20,

        /// <summary>
        /// The chained members after Mode_Next run from 31 to 34.
        /// </summary>
        Mode_Next = 30,
        Mode_Video = Mode_Next + 1,
        Mode_Audio = Mode_Video + 1,
        Mode_Image = Mode_Audio + 1,
        Mode_PlexMC = Mode_Image + 1,

        Mode_Setup = 40,

        Cursor_Scroll_Up = 50,
        Cursor_Scroll_Down = Cursor_Scroll_Up + 1,
        Cursor_Scroll_Left = Cursor_Scroll_Down + 1,
        Cursor_Scroll_Right = Cursor_Scroll_Left + 1,
        Cursor_Page_Up = Cursor_Scroll_Right + 1,
        Cursor_Page_Down = Cursor_Page_Up + 1,
        Cursor_Home = Cursor_Page_Down + 1,
        Cursor_End = Cursor_Home + 1,

        Enter = 70,
        Cancel = Enter + 1,

        Menu = 80,

        Transport_Play = 100,
        Transport_Pause = Transport_Play + 1,

        /// <summary>
        /// Adds two, so Transport_Stop is 103 and Transport_Record is 104; 102 is unused.
        /// </summary>
        Transport_Stop = Transport_Pause + 2,
        Transport_Record = Transport_Stop + 1,

        Transport_Prev = 110,
        Transport_Next = Transport_Prev + 1,

        Transport_Rewind = 120,
        Transport_FastForward = Transport_Rewind + 1,

        Stream_Audio_Next = 150,
        Stream_Subpic_Next = Stream_Audio_Next + 1,
        Stream_Subpic_ToggleOnOff = Stream_Subpic_Next + 1,

        Detail_Show = 200,
        Filter_Show = Detail_Show + 1,
        Sort_Show = Filter_Show + 1,
        Disc_Show = Sort_Show + 1,
        Disc_Show_Automatic = Disc_Show + 1,
        LetterJump_Show = Disc_Show_Automatic + 1,
        Reconfigure_Audio = LetterJump_Show + 1,

        Title_Required = 220,

        Video_Medium = 250,
        Video_Series = Video_Medium + 1,
        Video_Program = Video_Series + 1,

        Power_Off = 300,
        Power_Restart = Power_Off + 1,

        // Actions named by the front end for which no member above means the same; numbered
        // above the existing ones so the existing numbers stay as they are.
        Blindfold = 400,
        ShowDesktop = 401,

        VolumeUp = 410,
        VolumeDown = 411,
        MuteOn = 412,
        SeekForward = 414,
        SeekBackward = 415,

        Optical_Disc_Import = 440,
        Opt_Attach = 441,

        USER_DATA = 526,
        USER_SETTING_AND_VALUE_0 = 527,
        USER_SETTING_AND_VALUE_1 = 528,
        BROWSER_ZOOM_IN = 529,
        BROWSER_ZOOM_OUT = 530,

        PLAYIOW_CAMERA_VIEW_NEXT = 600,
        PLAYIOW_CAMERA_VIEW_PREVIOUS = 601,
        PLAYIOW_RUN_RIGHTVIEW_ON_OFF = 609,
    }

    /// <summary>
    /// Up is 0, so default(PlayerActionDirection) is Up, whereas ActionRequestMessage starts its
    /// direction at Down.
    /// </summary>
    public enum PlayerActionDirection
    {
        Up,
        Down
    }

    public enum PlayerActionGuidAction
    {
        Select,
        Open,
        Play1,
        Play2
    }

    public enum PlayerActionSource
    {
        Keyboard,
        UDP,
        HTTP,
        MCERemote,
        StreamzapRemote,
        UserInterface,
        HID
    }
}
