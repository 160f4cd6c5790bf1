namespace EltaTo.SNEBS
{
    /// <summary>
    /// The events sent over the bus.
    /// </summary>
    public static class SNEBSURI
    {
        /// <summary>Format of the SYSTEM_TIME_SET body (no culture dependent separators).</summary>
        public const string SYSTEM_TIME_FORMAT = "yyyyMMddHHmmss";

        public const string SERVER_SHUTDOWN_NOW = "/server/shutdown/now";
        public const string SERVER_REBOOT_NOW = "/server/reboot/now";
        public const string SYSTEM_SHUTDOWN_NOW = "/system/shutdown/now";
        public const string SYSTEM_REBOOT_NOW = "/system/reboot/now";
        public const string SYSTEM_TIME_SET = "/system/time/set";
        public const string PLAYER_SHUTDOWN_NOW = "/player/shutdown/now";
        public const string PLAYER_REBOOT_NOW = "/player/reboot/now";

        public const string PLAYER_MODE_CHANGED = "/player/mode/changed";
        public const string PLAYER_VIEW_CHANGED = "/player/view/changed";
        public const string PLAYER_ENGINE_PROGRAM_CHANGED = "/player/engine/program/changed";
        public const string PLAYER_ENGINE_MEDIUM_CHANGED = "/player/engine/medium/changed";

        public const string LICENSEAGENT_LICENSE_AVAILABLE = "/licenseagent/license/available";
        public const string LICENSEAGENT_LICENSE_UPDATED = "/licenseagent/license/updated";
        public const string LICENSEAGENT_MACADDRESS_REQUEST = "/licenseagent/macaddress/request";
        public const string LICENSEAGENT_MACADDRESS_RESPONSE = "/licenseagent/macaddress/response";

        public const string STORAGE_LOCATION_REMOVED = "/storage/location/removed";
        public const string STORAGE_SCAN_COMPLETE = "/storage/scan/complete";

        public const string VIDEO_MEDIUM_ADDED = "/video/medium/added";
        public const string VIDEO_MEDIUM_EDITED = "/video/medium/edited";
        public const string VIDEO_MEDIUM_REMOVED = "/video/medium/removed";
        public const string VIDEO_PROGRAM_ADDED = "/video/program/added";
        public const string VIDEO_PROGRAM_EDITED = "/video/program/edited";
        public const string VIDEO_PROGRAM_REMOVED = "/video/program/removed";
        public const string VIDEO_SERIES_ADDED = "/video/series/added";
        public const string VIDEO_SERIES_EDITED = "/video/series/edited";
        public const string VIDEO_SERIES_REMOVED = "/video/series/removed";

        public const string CATEGORY_ADDED = "/category/added";
        public const string CATEGORY_EDITED = "/category/edited";
        public const string CATEGORY_REMOVED = "/category/removed";
        public const string GENRE_ADDED = "/genre/added";
        public const string GENRE_EDITED = "/genre/edited";
        public const string GENRE_REMOVED = "/genre/removed";
        public const string PARTICIPANT_ADDED = "/participant/added";
        public const string PARTICIPANT_EDITED = "/participant/edited";
        public const string PARTICIPANT_REMOVED = "/participant/removed";
    }
}
