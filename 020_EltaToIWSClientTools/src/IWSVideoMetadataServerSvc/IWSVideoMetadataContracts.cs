using System;
using System.ServiceModel;

using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.Common.Database.FilterParameters;
using EltaTo.IWS.VideoMetadata.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using Alvotor.Utilities.MediaIDServices.DVD.Microsoft;

namespace EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc
{
    /// <summary>
    /// Sign-in of the video metadata server (/iws/metadata/video/signin/); same wire contract as
    /// the licence server's.
    /// </summary>
    [ServiceContract(Name = "ISignInContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface ISignInContract
    {
        [OperationContract]
        string GetAuthorizationToken();

        [OperationContract]
        bool SignIn(out EmployeeRecord employee, out CustomerRecord customer, string userId, string token, string hash);

        [OperationContract]
        void ChangePassword(string token, string userId, string password);

        [OperationContract]
        void SignOut(string token);
    }

    [ServiceContract(Name = "IChangeLogContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface IChangeLogContract
    {
        [OperationContract]
        ChangeLogRecord ChangeLog_Fetch(string token, long id);

        [OperationContract]
        ChangeLogRecord[] ChangeLog_List(out int total, string token, int index, int count, ChangeLogFilterParameters filterParams);

        [OperationContract]
        void ChangeLog_Delete(string token, DateTime startDate, DateTime endDate);
    }

    /// <summary>
    /// Identification of discs, ISOs and files against the video metadata database
    /// (/iws/metadata/video/identify/).
    /// </summary>
    [ServiceContract(Name = "IIdentifyContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface IIdentifyContract
    {
        [OperationContract]
        VMediumBundle[] Identify_L2_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle[] Identify_L1_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle Fabricate_L1_Disc_Basic(string token, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle[] Fabricate_L1_Disc_Advanced(string token, int limit, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle Fabricate_Disc_Accepted(string token, VMediumBundle bundle, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle[] Identify_L2_ISO(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle[] Identify_L2_File(string token, int limit, string[] matchEveryTitle, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle[] Identify_L1_ISOFile(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries);

        [OperationContract]
        VMediumBundle Reidentify_Medium(string token, IdentifyStrategy[] strategy, long vdbID, BaseIDRecord[] ids, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, bool movieGetsItsOwnSeries);
    }

    /// <summary>
    /// Import requests for titles the server lacks (/iws/metadata/video/toimport/).
    /// </summary>
    [ServiceContract(Name = "IToImportContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface IToImportContract
    {
        [OperationContract]
        ToImportRecord ToImport_Find(string token, MediumKind kind, string asin, string gtin, string upc);

        [OperationContract]
        ToImportRecord ToImport_Add(string token, ToImportRecord toImport);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class IdentifyContractClient : ClientBase<IIdentifyContract>, IIdentifyContract
    {
        public IdentifyContractClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public VMediumBundle[] Identify_L2_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Identify_L2_Disc(token, limit, ids, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Identify_L1_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Identify_L1_Disc(token, limit, ids, movieGetsItsOwnSeries);
        }

        public VMediumBundle Fabricate_L1_Disc_Basic(string token, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Fabricate_L1_Disc_Basic(token, volumeLabel, kind, regionIds, suggestedTitle, amazonDataSource, msDisc, ids, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Fabricate_L1_Disc_Advanced(string token, int limit, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Fabricate_L1_Disc_Advanced(token, limit, volumeLabel, kind, regionIds, suggestedTitle, amazonDataSource, msDisc, ids, movieGetsItsOwnSeries);
        }

        public VMediumBundle Fabricate_Disc_Accepted(string token, VMediumBundle bundle, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Fabricate_Disc_Accepted(token, bundle, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Identify_L2_ISO(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Identify_L2_ISO(token, limit, matchEveryTitle, kind, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Identify_L2_File(string token, int limit, string[] matchEveryTitle, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Identify_L2_File(token, limit, matchEveryTitle, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Identify_L1_ISOFile(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Identify_L1_ISOFile(token, limit, matchEveryTitle, kind, movieGetsItsOwnSeries);
        }

        public VMediumBundle Reidentify_Medium(string token, IdentifyStrategy[] strategy, long vdbID, BaseIDRecord[] ids, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, bool movieGetsItsOwnSeries)
        {
            return base.Channel.Reidentify_Medium(token, strategy, vdbID, ids, volumeLabel, kind, regionIds, suggestedTitle, amazonDataSource, msDisc, movieGetsItsOwnSeries);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ToImportContractClient : ClientBase<IToImportContract>, IToImportContract
    {
        public ToImportContractClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public ToImportRecord ToImport_Find(string token, MediumKind kind, string asin, string gtin, string upc)
        {
            return base.Channel.ToImport_Find(token, kind, asin, gtin, upc);
        }

        public ToImportRecord ToImport_Add(string token, ToImportRecord toImport)
        {
            return base.Channel.ToImport_Add(token, toImport);
        }
    }
}
