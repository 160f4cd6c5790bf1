/*
 * Declares the player's media modes and the choice of Blu-ray playback handler.
 */
namespace EltaTo.AMS.Landarex.Core
{
    public enum PlayerModes
    {
        None,
        Video,
        Audio,
        Image,
        PlexMC
    }

    public enum BlurayPlayerPreference
    {
        Prompt,
        Native,
        Arcsoft,
    }
}
