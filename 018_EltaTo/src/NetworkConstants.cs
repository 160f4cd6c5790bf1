namespace EltaTo
{
	/// <summary>
	/// Default ports and addresses of the AMS and IWS services.
	/// The addresses of the outside IWS servers can be set (application settings
	/// "EltaTo.NetworkConstants.IwsLicenseServer" / "...IwsVideoMetadataServer" or the environment
	/// variables AMS_IWS_LICENSE_SERVER / AMS_IWS_VIDEOMETADATA_SERVER), e.g. to 127.0.0.1 for a stand-in.
	/// </summary>
	public static class NetworkConstants
	{
		public const int NETPORT_IWS_LICENSE_AGENT_WCF = 5110;
		/// <summary>The licence agent's web pages: always WCF port + 1.</summary>
		public const int NETPORT_IWS_LICENSE_AGENT_HTTP = NETPORT_IWS_LICENSE_AGENT_WCF + 1;

		public const int NETPORT_LANDAREX_PLAYER_HTTP = 5121;

		public const int NETPORT_AKEMI_SERVER_WCF = 5150;
		public const int NETPORT_AKEMI_SERVER_HTTP = 5151;
		public const int NETPORT_AKEMI_SERVER_TCP = 5152;

		public const int NETPORT_IWS_LICENSE_SERVER_WCF = 5520;
		public const int NETPORT_IWS_VIDEOMETADATA_SERVER_WCF = 5530;

		public static readonly string DNSADDRESS_IWS_LICENSE_SERVER =
			DataLocations.Setting("EltaTo.NetworkConstants.IwsLicenseServer", "AMS_IWS_LICENSE_SERVER", "license.iws.example");
		public static readonly string DNSADDRESS_IWS_VIDEOMETADATA_SERVER =
			DataLocations.Setting("EltaTo.NetworkConstants.IwsVideoMetadataServer", "AMS_IWS_VIDEOMETADATA_SERVER", "videometadata.iws.example");
	}
}
