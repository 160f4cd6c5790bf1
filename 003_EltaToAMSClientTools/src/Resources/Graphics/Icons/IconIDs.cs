namespace EltaTo.AMS.ClientTools.Resources.Graphics.Icons
{
/// <summary>
/// Resource paths of the icons built into this assembly (for ResourceTool.GetURI).
/// </summary>
public static class IconIDs
{
    public const string ICON_256_AGT_ACTION_FAIL = "/Resources/Graphics/Icons/ICON_256_AGT_ACTION_FAIL.png";
    public const string ICON_256_AGT_ACTION_FAIL_DISABLED = "/Resources/Graphics/Icons/ICON_256_AGT_ACTION_FAIL_DISABLED.png";
    public const string ICON_256_AGT_RELOAD = "/Resources/Graphics/Icons/ICON_256_AGT_RELOAD.png";
    public const string ICON_256_AGT_RELOAD_DISABLED = "/Resources/Graphics/Icons/ICON_256_AGT_RELOAD_DISABLED.png";
    public const string ICON_256_AGT_STOP = "/Resources/Graphics/Icons/ICON_256_AGT_STOP.png";
    public const string ICON_256_AGT_WEB = "/Resources/Graphics/Icons/ICON_256_AGT_WEB.png";
    public const string ICON_256_AGT_WEB_DISABLED = "/Resources/Graphics/Icons/ICON_256_AGT_WEB_DISABLED.png";
    public const string ICON_256_ANYDVD = "/Resources/Graphics/Icons/ICON_256_ANYDVD.png";
    public const string ICON_256_ANYDVD_FAIL = "/Resources/Graphics/Icons/ICON_256_ANYDVD_FAIL.png";
    public const string ICON_256_APPLY = "/Resources/Graphics/Icons/ICON_256_APPLY.png";
    public const string ICON_256_APPLY_DISABLED = "/Resources/Graphics/Icons/ICON_256_APPLY_DISABLED.png";
    public const string ICON_256_ARROWDOWN_BLUE = "/Resources/Graphics/Icons/ICON_256_ARROWDOWN_BLUE.png";
    public const string ICON_256_ARROWDOWN_BLUE_DISABLED = "/Resources/Graphics/Icons/ICON_256_ARROWDOWN_BLUE_DISABLED.png";
    public const string ICON_256_ARROWLEFT_BLUE = "/Resources/Graphics/Icons/ICON_256_ARROWLEFT_BLUE.png";
    public const string ICON_256_ARROWLEFT_BLUE_DISABLED = "/Resources/Graphics/Icons/ICON_256_ARROWLEFT_BLUE_DISABLED.png";
    public const string ICON_256_ARROWRIGHT_BLUE = "/Resources/Graphics/Icons/ICON_256_ARROWRIGHT_BLUE.png";
    public const string ICON_256_ARROWRIGHT_BLUE_DISABLED = "/Resources/Graphics/Icons/ICON_256_ARROWRIGHT_BLUE_DISABLED.png";
    public const string ICON_256_ARROWUP_BLUE = "/Resources/Graphics/Icons/ICON_256_ARROWUP_BLUE.png";
    public const string ICON_256_ARROWUP_BLUE_DISABLED = "/Resources/Graphics/Icons/ICON_256_ARROWUP_BLUE_DISABLED.png";
    public const string ICON_256_CANCEL = "/Resources/Graphics/Icons/ICON_256_CANCEL.png";
    public const string ICON_256_CANCEL_DISABLED = "/Resources/Graphics/Icons/ICON_256_CANCEL_DISABLED.png";
    public const string ICON_256_CONFIGURE = "/Resources/Graphics/Icons/ICON_256_CONFIGURE.png";
    public const string ICON_256_CONFIGURE_DISABLED = "/Resources/Graphics/Icons/ICON_256_CONFIGURE_DISABLED.png";
    public const string ICON_256_DEMO = "/Resources/Graphics/Icons/ICON_256_DEMO.png";
    public const string ICON_256_DEMO_DISABLED = "/Resources/Graphics/Icons/ICON_256_DEMO_DISABLED.png";
    public const string ICON_256_EXIT = "/Resources/Graphics/Icons/ICON_256_EXIT.png";
    public const string ICON_256_EXIT_DISABLED = "/Resources/Graphics/Icons/ICON_256_EXIT_DISABLED.png";
    public const string ICON_256_FILTER = "/Resources/Graphics/Icons/ICON_256_FILTER.png";
    public const string ICON_256_FILTER_DISABLED = "/Resources/Graphics/Icons/ICON_256_FILTER_DISABLED.png";
    public const string ICON_256_FOLDER_VIOLET = "/Resources/Graphics/Icons/ICON_256_FOLDER_VIOLET.png";
    public const string ICON_256_GAMES_KIDS = "/Resources/Graphics/Icons/ICON_256_GAMES_KIDS.png";
    public const string ICON_256_GAMES_KIDS_DISABLED = "/Resources/Graphics/Icons/ICON_256_GAMES_KIDS_DISABLED.png";
    public const string ICON_256_KATOMIC = "/Resources/Graphics/Icons/ICON_256_KATOMIC.png";
    public const string ICON_256_KATOMIC_DISABLED = "/Resources/Graphics/Icons/ICON_256_KATOMIC_DISABLED.png";
    public const string ICON_256_MESSAGEBOX_WARNING = "/Resources/Graphics/Icons/ICON_256_MESSAGEBOX_WARNING.png";
    public const string ICON_256_PASSKEY = "/Resources/Graphics/Icons/ICON_256_PASSKEY.png";
    public const string ICON_256_PASSKEY_FAIL = "/Resources/Graphics/Icons/ICON_256_PASSKEY_FAIL.png";
    public const string ICON_256_PLAYER_TIME = "/Resources/Graphics/Icons/ICON_256_PLAYER_TIME.png";
    public const string ICON_256_PLAYER_TIME_DISABLED = "/Resources/Graphics/Icons/ICON_256_PLAYER_TIME_DISABLED.png";
    public const string ICON_256_RATINGS_UNLOCK = "/Resources/Graphics/Icons/ICON_256_RATINGS_UNLOCK.png";
    public const string ICON_256_SERVICE_MANAGER = "/Resources/Graphics/Icons/ICON_256_SERVICE_MANAGER.png";
    public const string ICON_256_SERVICE_MANAGER_DISABLED = "/Resources/Graphics/Icons/ICON_256_SERVICE_MANAGER_DISABLED.png";
    public const string ICON_256_SORT = "/Resources/Graphics/Icons/ICON_256_SORT.png";
    public const string ICON_256_SORT_DISABLED = "/Resources/Graphics/Icons/ICON_256_SORT_DISABLED.png";
    public const string ICON_COVERART_AUDIO_ORANGE = "/Resources/Graphics/Icons/ICON_COVERART_AUDIO_ORANGE.png";
    public const string ICON_COVERART_IMAGE_ORANGE = "/Resources/Graphics/Icons/ICON_COVERART_IMAGE_ORANGE.png";
    public const string ICON_COVERART_VIDEO_INGOBLUE = "/Resources/Graphics/Icons/ICON_COVERART_VIDEO_INGOBLUE.png";
    public const string ICON_DISC_BLURAY = "/Resources/Graphics/Icons/ICON_DISC_BLURAY.png";
    public const string ICON_DISC_DVD = "/Resources/Graphics/Icons/ICON_DISC_DVD.png";
    public const string ICON_DISC_FILE = "/Resources/Graphics/Icons/ICON_DISC_FILE.png";
    public const string ICON_DISC_GOLD = "/Resources/Graphics/Icons/ICON_DISC_GOLD.png";
    public const string ICON_DISC_SILVER = "/Resources/Graphics/Icons/ICON_DISC_SILVER.png";
    public const string ICON_GLYPH_SCROLL_DOWN_AVAILABLE = "/Resources/Graphics/Icons/ICON_GLYPH_SCROLL_DOWN_AVAILABLE.png";
    public const string ICON_GLYPH_SCROLL_UP_AVAILABLE = "/Resources/Graphics/Icons/ICON_GLYPH_SCROLL_UP_AVAILABLE.png";
    public const string ICON_MODE_AUDIO = "/Resources/Graphics/Icons/ICON_MODE_AUDIO.png";
    public const string ICON_MODE_AUDIO2 = "/Resources/Graphics/Icons/ICON_MODE_AUDIO2.png";
    public const string ICON_MODE_AUDIO_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_AUDIO_DISABLED.png";
    public const string ICON_MODE_BOXEE = "/Resources/Graphics/Icons/ICON_MODE_BOXEE.png";
    public const string ICON_MODE_IMAGE = "/Resources/Graphics/Icons/ICON_MODE_IMAGE.png";
    public const string ICON_MODE_IMAGE2 = "/Resources/Graphics/Icons/ICON_MODE_IMAGE2.png";
    public const string ICON_MODE_IMAGE_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_IMAGE_DISABLED.png";
    public const string ICON_MODE_PLEXMC = "/Resources/Graphics/Icons/ICON_MODE_PLEXMC.png";
    public const string ICON_MODE_PLEXMCM = "/Resources/Graphics/Icons/ICON_MODE_PLEXMCM.png";
    public const string ICON_MODE_PLEXMCM_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_PLEXMCM_DISABLED.png";
    public const string ICON_MODE_PLEXMC_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_PLEXMC_DISABLED.png";
    public const string ICON_MODE_SETUP = "/Resources/Graphics/Icons/ICON_MODE_SETUP.png";
    public const string ICON_MODE_SETUP_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_SETUP_DISABLED.png";
    public const string ICON_MODE_VIDEO = "/Resources/Graphics/Icons/ICON_MODE_VIDEO.png";
    public const string ICON_MODE_VIDEO3 = "/Resources/Graphics/Icons/ICON_MODE_VIDEO3.png";
    public const string ICON_MODE_VIDEO_DISABLED = "/Resources/Graphics/Icons/ICON_MODE_VIDEO_DISABLED.png";
    public const string ICON_RATING_G = "/Resources/Graphics/Icons/ICON_RATING_G.png";
    public const string ICON_RATING_NC17 = "/Resources/Graphics/Icons/ICON_RATING_NC17.png";
    public const string ICON_RATING_PG = "/Resources/Graphics/Icons/ICON_RATING_PG.png";
    public const string ICON_RATING_PG13 = "/Resources/Graphics/Icons/ICON_RATING_PG13.png";
    public const string ICON_RATING_R = "/Resources/Graphics/Icons/ICON_RATING_R.png";
    public const string ICON_RATING_TV14 = "/Resources/Graphics/Icons/ICON_RATING_TV14.png";
    public const string ICON_RATING_TVMA = "/Resources/Graphics/Icons/ICON_RATING_TVMA.png";
    public const string ICON_RATING_TVY = "/Resources/Graphics/Icons/ICON_RATING_TVY.png";
    public const string ICON_RATING_TVY7 = "/Resources/Graphics/Icons/ICON_RATING_TVY7.png";
    public const string ICON_RATING_UR = "/Resources/Graphics/Icons/ICON_RATING_UR.png";
    public const string ICON_RATING_X = "/Resources/Graphics/Icons/ICON_RATING_X.png";
    public const string ICON_SCREENSAVER_PNG = "/Resources/Graphics/Icons/ICON_SCREENSAVER.png";
    public const string ICON_TRANSPORT_RESTART = "/Resources/Graphics/Icons/ICON_TRANSPORT_RESTART.png";
    public const string ICON_TRANSPORT_RESTART_DISABLED = "/Resources/Graphics/Icons/ICON_TRANSPORT_RESTART_DISABLED.png";
    public const string ICON_TRANSPORT_VPPAUSE = "/Resources/Graphics/Icons/ICON_TRANSPORT_VPPAUSE.png";
    public const string ICON_TRANSPORT_VPPLAY = "/Resources/Graphics/Icons/ICON_TRANSPORT_VPPLAY.png";
    public const string ICON_TRANSPORT_VPSTOP = "/Resources/Graphics/Icons/ICON_TRANSPORT_VPSTOP.png";
}
}
