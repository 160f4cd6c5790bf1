/*
 * Enumerates the HTTP pages; Unknown is zero, the default for unset values.
 */
namespace EltaTo.IWS.LicenseAgent.Core.Http
{
	public enum HttpPageIdentifier {
		Unknown = 0,

		Home,
		About,
		SNEBS,
		License,

		Settings_DateTime,
		Settings_Basic,
		Settings_HwSerialNo,
		Settings_IWS,
		Settings_Ports,

		Power
	}
}
