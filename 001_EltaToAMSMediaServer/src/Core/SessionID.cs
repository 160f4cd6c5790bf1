using System;
using System.Runtime.Serialization;

namespace EltaTo.AMS.MediaServer.Core
{
	/// <summary>
	/// A client's own identification of its session; its string form keys the session.
	/// </summary>
	[DataContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
	public class SessionID
	{
		[DataMember]
		public Guid Id { get; set; }

		public SessionID()
		{
		}

		public SessionID( Guid id )
		{
			Id = id;
		}

		public bool IsValid()
		{
			return Id != Guid.Empty;
		}

		public override string ToString()
		{
			return Id.ToString();
		}
	}
}
