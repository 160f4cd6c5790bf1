using System.Runtime.Serialization;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft {
	/// <summary>
	/// Disc information of a DVD as Windows' DVD identification knows it; passed on to the IWS
	/// identify service with a fabricate or re-identify request.
	/// </summary>
	[DataContract(Name = "MicrosoftDVDDisc", Namespace = "http://www.alvotor.com/ams/2012")]
	public class MicrosoftDVDDisc {
	}
}
