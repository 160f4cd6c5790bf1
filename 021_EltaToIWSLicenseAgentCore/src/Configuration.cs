/*
 * Holds the license agent's settings as properties that raise change notifications through the
 * base class: its own WCF and HTTP ports, the license server address and port, a hardware serial
 * number, the last refresh time, a reboot schedule and upgrade staging data. Most setters trim
 * strings before storing them and then notify by property name. RequestLicenseRefresh raises a
 * notification without changing any field. The whole object is saved to and loaded from a file
 * through the generic configuration tool, and every property is marked for both the robust
 * serializer and data contract serialization.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EltaTo;
using EltaTo.Config;
using System.Runtime.Serialization;
using Alvotor.Utilities;
using Alvotor.Utilities.ConfigurationSerializer;

namespace EltaTo.IWS.LicenseAgent.Core
{
	[RobustConfigurationContract( Name="Configuration", Namespace="http://www.alvotor.com/ams/2012" ), DataContract( Name="Configuration", Namespace="http://www.alvotor.com/ams/2012" )]
	public class Configuration : ConfigurationBase
	{

		/// <summary>
		/// The port and server defaults come from shared network constants rather than literals in
		/// this class.
		/// </summary>
		private string _niceName = "";
		private int _wcfPort = NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF;
		private int _httpPort = NetworkConstants.NETPORT_IWS_LICENSE_AGENT_HTTP;
		private string _iwsServerAddress = NetworkConstants.DNSADDRESS_IWS_LICENSE_SERVER;
		private int _iwsServerPort = NetworkConstants.NETPORT_IWS_LICENSE_SERVER_WCF;
		private string _hwSerialNo = "";
		private DateTime _refreshed = DateTime.MinValue;
		private RebootSchedule _rebootSchedule = new RebootSchedule();
		private string _upgradeCurrentVersion = "";
		private DirectoryInfo _upgradeStage = null;

		[RobustConfigurationMember, DataMember()]
		public string NiceName
		{
			get { return _niceName; }
			set
			{
				// A null name is ignored: the old value stays and no notification is raised.
				if( value != null )
				{
					_niceName = value.Trim();
					NotifyOnPropertyChanged( "NiceName" );
				}
			}
		}

		[RobustConfigurationMember, DataMember()]
		public int WcfPort
		{
			get { return _wcfPort; }
			set
			{
				_wcfPort = value;
				NotifyOnPropertyChanged( "WcfPort" );
			}
		}
		
		[RobustConfigurationMember, DataMember()]
		public int HttpPort
		{
			get { return _httpPort; }
			set
			{
				_httpPort = value;
				NotifyOnPropertyChanged( "HttpPort" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public string IwsServerAddress
		{
			get { return _iwsServerAddress; }
			set
			{
				// Unlike NiceName, a null is stored as null, so readers must handle it; any other
				// value is trimmed, e.g. " host " becomes "host".
				if( value == null )
				{
					_iwsServerAddress = null;
				}
				else
				{
					_iwsServerAddress = value.Trim();
				}
				NotifyOnPropertyChanged( "IwsServerAddress" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public int IwsServerPort
		{
			get { return _iwsServerPort; }
			set
			{
				_iwsServerPort = value;
				NotifyOnPropertyChanged( "IwsServerPort" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public string HwSerialNo
		{
			get { return _hwSerialNo; }
			set
			{
				// A null is stored as is and still raises a notification; other values are
				// trimmed.
				if( value == null )
				{
					_hwSerialNo = null;
				}
				else
				{
					_hwSerialNo = value.Trim();

				}
				NotifyOnPropertyChanged( "HwSerialNo" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public DateTime Refreshed
		{
			get { return _refreshed; }
			set
			{
				_refreshed = value;
				NotifyOnPropertyChanged( "Refreshed" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public RebootSchedule RebootSchedule
		{
			get
			{
				// The getter never returns null, because a null field is replaced by a new default
				// schedule.
				if( _rebootSchedule == null )
				{
					_rebootSchedule = new RebootSchedule();
				}

				return _rebootSchedule;
			}
			set
			{
				// A null assignment is dropped silently, keeping the current schedule and raising
				// no notification.
				if( value == null )
				{
					return;
				}

				_rebootSchedule = value;
				NotifyOnPropertyChanged( "RebootSchedule" );
			}
		}

		[RobustConfigurationMember, DataMember()]
		public DirectoryInfo UpgradeStage
		{
			get
			{
				// Setting null is allowed, but the next read replaces it with this fixed path, so
				// the getter never returns null.
				if( _upgradeStage == null )
				{
					_upgradeStage = new DirectoryInfo( @"C:\AMS_Upgrade" );
				}

				return _upgradeStage;
			}
			set
			{
				_upgradeStage = value;

				NotifyOnPropertyChanged( "UpgradeStage" );
			}
		}



		[RobustConfigurationMember, DataMember()]
		public string UpgradeCurrentVersion
		{
			get {
				return _upgradeCurrentVersion;
			}
			set
			{
				// A null becomes an empty string, so this property never yields null.
				if( value == null )
				{
					_upgradeCurrentVersion = "";
				}
				else
				{
					_upgradeCurrentVersion = value.Trim();
				}

				NotifyOnPropertyChanged( "UpgradeCurrentVersion" );
			}
		}

		public Configuration()
			: base()
		{

		}

		/// <summary>
		/// Handlers receive "RefreshLicense" as a property change, although no property has that
		/// name and no field changes.
		/// </summary>
		public void RequestLicenseRefresh()
		{
			NotifyOnPropertyChanged( "RefreshLicense" );
		}

		#region Configuration

		public void SaveToFile( FileInfo fileInfo )
		{
			SaveToFile( fileInfo, this );
		}

		/// <summary>
		/// The instance overload passes itself here, so both paths write through the same generic
		/// tool.
		/// </summary>
		public static void SaveToFile( FileInfo fileInfo, Configuration item )
		{
			ConfigurationTool<Configuration>.SaveToRobustFile( fileInfo, item );
		}

		public static Configuration LoadFromFile( FileInfo fileInfo )
		{
			// The generic loader's result is cast back to Configuration.
			return (Configuration)ConfigurationTool<Configuration>.LoadFromRobustFile( fileInfo );
		}
		#endregion Configuration

	}
}
