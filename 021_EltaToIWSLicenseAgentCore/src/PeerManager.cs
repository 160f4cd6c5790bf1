/*
 * Keeps a registry of peers for the whole process, keyed by a normalized software serial number
 * and persisted as an XML file in a data directory. The constructor is private, so GetInstance is
 * the only way in: the first call loads the file from the given directory or, if loading throws,
 * starts empty, and later calls return the cached instance and ignore their argument. AddUpdate
 * and Clear change the dictionary and then rewrite the whole file through Save. Lookups go either
 * by key or by a linear scan over hardware serial numbers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EltaTo.Config;
using System.IO;
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.Extensions;

namespace EltaTo.IWS.LicenseAgent.Core
{
	[RobustConfigurationContract( Name="PeerList", Namespace="http://www.alvotor.com/ams/2012" ), DataContract( Name="PeerList", Namespace="http://www.alvotor.com/ams/2012" )]
	public class PeerManager
	{

		private static PeerManager _singleton;
		private DirectoryInfo _dataLocation;

		/// <summary>
		/// Only this field is marked for serialization, so the data location is not in the file and
		/// GetInstance sets it after loading.
		/// </summary>
		[RobustConfigurationMember, DataMember()]
		private Dictionary<string, Peer> _list = new Dictionary<string, Peer>();

		public static PeerManager GetInstance( DirectoryInfo dataLocation = null )
		{
			if( _singleton == null )
			{
				try
				{
					// Any exception from loading falls through to the catch, which builds an empty
					// registry for the same directory.
					_singleton = PeerManager.LoadFromFile( dataLocation.GetFileInfo( @"\IWSLicenseAgentPeers.xml" ) );
					_singleton.DataLocation = dataLocation;
				}
				catch
				{
					_singleton = new PeerManager();
					_singleton.DataLocation = dataLocation;
				}
			}
			return _singleton;
		}

		public DirectoryInfo DataLocation
		{
			get { return _dataLocation; }
			// Creates the directory if needed and refreshes the cached state of the DirectoryInfo;
			// a null value leaves Save with nothing to write to.
			protected set
			{
				if( value != null )
				{
					Directory.CreateDirectory( value.FullName );
					value.Refresh();
				}
				_dataLocation = value;
			}
		}

		protected Dictionary<string, Peer> List
		{
			get
			{
				if( _list == null )
				{
					_list = new Dictionary<string, Peer>();
				}
				return _list;
			}
		}

		public List<Peer> Peers
		{
			// Returns a new list, so callers cannot change the registry's membership, though they
			// share the Peer objects.
			get { return new List<Peer>( List.Values ); }
		}

		private string GetKey( string swSerialNo )
		{
			if( string.IsNullOrEmpty( swSerialNo ) )
			{
				throw new ArgumentNullException( "swSerialNo" );
			}
			// Keys ignore case and surrounding spaces, e.g. " ab12 " and "AB12" both map to
			// "AB12"; null or empty input throws.
			return swSerialNo.Trim().ToUpper();
		}

		public void AddUpdate( string swSerialNo, string ipAddress, string hwSerialNo, string niceName, string[] macAddresses )
		{
			string key = GetKey( swSerialNo );
			// Serial numbers with this prefix are never stored or updated.
			if( key.StartsWith( "WRnd_SwSN-", StringComparison.OrdinalIgnoreCase ) )
			{
				// skip it.
				return;
			}

			if( List.ContainsKey( key ) )
			{
				// Update peer
				Peer peer = (Peer)List[key];
				// A null entry is neither updated nor saved.
				if( peer != null )
				{
					peer.IpAddress = ipAddress;
					peer.HwSerialNo = hwSerialNo;
					peer.NiceName = niceName;
					// A null array keeps the existing MAC list, while an empty array clears it.
					if( macAddresses != null )
					{
						peer.MacAddresses.Clear();
						foreach( string macAddress in macAddresses )
						{
							peer.MacAddresses.Add( macAddress );
						}
					}
					Save();
				}
			}
			else
			{
				// Add peer
				List.Add( key, new Peer( swSerialNo, ipAddress, hwSerialNo, niceName, macAddresses ) );
				Save();
			}
		}

		public void Clear()
		{
			List.Clear();
			Save();
		}

		public Peer Find( string swSerialNo )
		{
			string key = GetKey( swSerialNo );
			if( List.ContainsKey( key ) )
			{
				return (Peer)List[key];
			}
			return null;
		}

		public Peer FindByHwSN( string hwSerialNo )
		{
			foreach( string key in List.Keys )
			{
				// The first match in dictionary enumeration order wins, and the comparison ignores
				// case.
				if( List[key].HwSerialNo.Equals( hwSerialNo, StringComparison.OrdinalIgnoreCase ) )
				{
					return (Peer)List[key];
				}
			}
			return null;
		}

		public int Count()
		{
			if( List == null ) return 0;
			return List.Count;
		}

		private PeerManager()
			: base()
		{

		}

		#region Serialization

		private void Save()
		{
			if( DataLocation == null ) return;

			try
			{
				// The lock is taken on the shared instance, which is the one written to the file.
				lock( _singleton )
				{
					PeerManager.SaveToFile( DataLocation.GetFileInfo( @"\IWSLicenseAgentPeers.xml" ), _singleton );
				}
			}
			catch { }
		}

		public void SaveToFile( FileInfo fileInfo )
		{
			SaveToFile( fileInfo, this );
		}

		public static void SaveToFile( FileInfo fileInfo, PeerManager item )
		{
			ConfigurationTool<PeerManager>.SaveToRobustFile( fileInfo, item );
		}

		public static PeerManager LoadFromFile( FileInfo fileInfo )
		{
			return (PeerManager)ConfigurationTool<PeerManager>.LoadFromRobustFile( fileInfo );
		}
		#endregion Serialization
	}
}
