namespace EltaTo.SNEBS
{
    /// <summary>
    /// Service classes and service IDs announced on the bus.
    /// </summary>
    public static class SNEBSConstants
    {
        public const string SNEBS_SERVICE_CLASS_MEDIASERVER = "MediaServer";
        public const string SNEBS_SERVICE_CLASS_LICENSING = "Licensing";
        public const string SNEBS_SERVICE_CLASS_VIDEORENDERER = "VideoRenderer";

        public const string SNEBS_SERVICE_ID_AKEMISERVER = "AkemiServer";
        public const string SNEBS_SERVICE_ID_LICENSEAGENT = "LicenseAgent";
        public const string SNEBS_SERVICE_ID_AYANEVIDEORENDERER = "AyaneVideoRenderer";
        public const string SNEBS_SERVICE_ID_AYANEVIDEOENGINE = "AyaneVideoEngine";
    }
}
