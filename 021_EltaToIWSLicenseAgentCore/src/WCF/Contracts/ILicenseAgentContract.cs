/*
 * Declares the WCF service contract through which clients read and change the agent's settings:
 * HTTP port, IWS server endpoint, hardware serial number, nice name, clock and reboot schedule. It
 * also covers fetching, refreshing and generating the license, shutdown and reboot, the peer list
 * and upgrade details. Each method is a separate operation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;

using EltaTo.IWS.Licensing;

namespace EltaTo.IWS.LicenseAgent.Core.WCF.Contracts
{
	[ServiceContract(Namespace="http://www.alvotor.com/ams/2012/08")]
	interface ILicenseAgentContract
	{
		[OperationContract]
		int GetHttpPort();

		[OperationContract]
		string GetIWSServerAddress();

		[OperationContract]
		int GetIWSServerPort();

		[OperationContract]
		void SetIWSServer(string address, int port, bool refreshLicense);

		[OperationContract]
		string GetHwSerialNo();

		[OperationContract]
		void SetHwSerialNo(string hwSerialNo, bool refreshLicense);

		/// <summary>
		/// Values returned here, such as License, RebootSchedule, Peer and DirectoryInfo, cross the
		/// service boundary, so WCF must be able to serialize them.
		/// </summary>
		[OperationContract]
		License GetLicense();

		[OperationContract]
		void RefreshLicense();

		[OperationContract]
		void GenerateLicense(string iwsServerAddress, int iwsServerPort, string userName, string password, License license);

		[OperationContract]
		string GetNiceName();

		[OperationContract]
		void SetNiceName(string niceName);

		[OperationContract]
		DateTime GetDateTime();

		[OperationContract]
		void SetDateTime(DateTime dateTime, bool systemWide);

		[OperationContract]
		List<string> GetMacAddresses();

		[OperationContract]
		RebootSchedule GetRebootSettings();

		[OperationContract]
		void SetRebootSettings(RebootSchedule schedule);

		[OperationContract]
		void Shutdown(bool systemWide);

		[OperationContract]
		void Reboot(bool systemWide);

		[OperationContract]
		List<Peer> GetPeers();

		[OperationContract]
		DirectoryInfo GetUpgradeStage();

		[OperationContract]
		string GetUpgradeCurrentVersion();
	}
}
