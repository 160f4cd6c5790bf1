namespace EltaTo.AMS.ClientTools.AkemiServerMgmtSvc
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using EltaTo.Media.Generic;
    using EltaTo.Media.Video;
    using EltaTo.Media.Video.Bookmarks;

    // Client side of the media server's management endpoints (001 Core.cs WCF.Contracts): the same
    // contract names and namespace, with the operations the front end calls.

    [ServiceContract(Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IMgrVBrowseContract
    {
        [OperationContract]
        List<string> ListVCategories(int start, int count, out int total, string[] searchTerms,
                                     AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending);

        [OperationContract]
        List<string> ListVGenres(int start, int count, out int total, string[] searchTerms,
                                 AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending);

        [OperationContract]
        List<string> ListVParticipants(int start, int count, out int total, string[] searchTerms, ParticipantKind kind,
                                       AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending);

        [OperationContract]
        VProgram GetVProgram(Guid guid);

        [OperationContract]
        List<VProgram> ListVPrograms(int start, int count, out int total,
                                     string category, string genre, Participation[] participants,
                                     string[] searchTerms, Guid seriesGuid,
                                     AudienceRating userAudienceRatingFilter, bool? visible,
                                     string sortBy, bool sortAscending);

        [OperationContract]
        int TotalVPrograms();

        [OperationContract]
        int TotalVProgramsInSeries(Guid seriesGuid);

        [OperationContract]
        List<VSeries> ListVSeries(int start, int count, out int total,
                                  string category, string genre, Participation[] participants,
                                  string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible,
                                  string sortBy, bool sortAscending);

        [OperationContract]
        int TotalVSeries();

        [OperationContract]
        VMedium GetVMediumFromProgram(Guid programGuid);

        [OperationContract]
        List<VMedium> ListVMediums(int start, int count, out int total,
                                   string category, string genre, Participation[] participants,
                                   string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible,
                                   string sortBy, bool sortAscending);

        [OperationContract]
        int TotalVMediums();
    }

    [ServiceContract(Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IMgrVEditContract
    {
        [OperationContract]
        void EditVPrograms(List<Guid> guids, string artmd5, DateTime? expires, bool? visible,
                           bool? allowDelete, bool? allowRefresh, long? vdbid, string titleSort,
                           string titleDisplay, string titleCutName,
                           AspectRatio? discAspectRatio, AspectRatio? videoAspectRatio,
                           AudienceRating? audienceRating, AudienceRating? audienceRatingUser,
                           ReleaseDate releaseDate, int? runningTime, bool? threeD, double? season, double? episode,
                           int? starRating, DateTime? lastPlayedOn, string studio, string plot, string plotSummary,
                           string plotSummarySource, string review, bool? bonus,
                           ZoomMode? zoomMode, int? zoomLevel,
                           VBookmarkSet bookmarks, List<CategoryInSomething> categories,
                           List<GenreInSomething> genres, List<ParticipantInSomething> participants,
                           Guid? seriesGuid);

        [OperationContract]
        void DeleteVProgram(Guid guid);
    }

    [ServiceContract(Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IMiscDataContract
    {
        [OperationContract]
        List<VBookmarkResume> Player_VBookmarkResume_List(Guid mediumGuid);

        [OperationContract]
        void Player_VBookmarkResume_Save(VBookmarkResume bookmark);

        [OperationContract]
        void Player_VBookmarkResume_Remove(string playerSwSerialNo, Guid MediumGuid);

        [OperationContract]
        VMediumEnvelope GetVMediumEnvelopeFromProgram(Guid programGuid);
    }

    [ServiceContract(Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IIdentifyContract
    {
        [OperationContract]
        void UpdateVideoMetadata_OfMedium(Guid mediumGuid, bool forceReidentification);

        [OperationContract]
        void UpdateVideoMetadata_OfMediumViaProgram(Guid programGuid, bool forceReidentification);
    }

    public class MgrVBrowseContractClient : ClientBase<IMgrVBrowseContract>, IMgrVBrowseContract
    {
        public MgrVBrowseContractClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public List<string> ListVCategories(int start, int count, out int total, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
        { return Channel.ListVCategories(start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending); }

        public List<string> ListVGenres(int start, int count, out int total, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
        { return Channel.ListVGenres(start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending); }

        public List<string> ListVParticipants(int start, int count, out int total, string[] searchTerms, ParticipantKind kind, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
        { return Channel.ListVParticipants(start, count, out total, searchTerms, kind, userAudienceRatingFilter, visible, sortAscending); }

        public VProgram GetVProgram(Guid guid) { return Channel.GetVProgram(guid); }

        public List<VProgram> ListVPrograms(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, Guid seriesGuid, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        { return Channel.ListVPrograms(start, count, out total, category, genre, participants, searchTerms, seriesGuid, userAudienceRatingFilter, visible, sortBy, sortAscending); }

        public int TotalVPrograms() { return Channel.TotalVPrograms(); }
        public int TotalVProgramsInSeries(Guid seriesGuid) { return Channel.TotalVProgramsInSeries(seriesGuid); }

        public List<VSeries> ListVSeries(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        { return Channel.ListVSeries(start, count, out total, category, genre, participants, searchTerms, userAudienceRatingFilter, visible, sortBy, sortAscending); }

        public int TotalVSeries() { return Channel.TotalVSeries(); }
        public VMedium GetVMediumFromProgram(Guid programGuid) { return Channel.GetVMediumFromProgram(programGuid); }

        public List<VMedium> ListVMediums(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        { return Channel.ListVMediums(start, count, out total, category, genre, participants, searchTerms, userAudienceRatingFilter, visible, sortBy, sortAscending); }

        public int TotalVMediums() { return Channel.TotalVMediums(); }
    }

    public class MgrVEditContractClient : ClientBase<IMgrVEditContract>, IMgrVEditContract
    {
        public MgrVEditContractClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public void EditVPrograms(List<Guid> guids, string artmd5, DateTime? expires, bool? visible, bool? allowDelete, bool? allowRefresh, long? vdbid, string titleSort,
                                  string titleDisplay, string titleCutName, AspectRatio? discAspectRatio, AspectRatio? videoAspectRatio,
                                  AudienceRating? audienceRating, AudienceRating? audienceRatingUser, ReleaseDate releaseDate, int? runningTime, bool? threeD, double? season, double? episode,
                                  int? starRating, DateTime? lastPlayedOn, string studio, string plot, string plotSummary, string plotSummarySource, string review, bool? bonus,
                                  ZoomMode? zoomMode, int? zoomLevel, VBookmarkSet bookmarks, List<CategoryInSomething> categories,
                                  List<GenreInSomething> genres, List<ParticipantInSomething> participants, Guid? seriesGuid)
        {
            Channel.EditVPrograms(guids, artmd5, expires, visible, allowDelete, allowRefresh, vdbid, titleSort, titleDisplay, titleCutName,
                                  discAspectRatio, videoAspectRatio, audienceRating, audienceRatingUser, releaseDate, runningTime, threeD, season, episode,
                                  starRating, lastPlayedOn, studio, plot, plotSummary, plotSummarySource, review, bonus, zoomMode, zoomLevel,
                                  bookmarks, categories, genres, participants, seriesGuid);
        }

        public void DeleteVProgram(Guid guid) { Channel.DeleteVProgram(guid); }
    }

    public class MiscDataContractClient : ClientBase<IMiscDataContract>, IMiscDataContract
    {
        public MiscDataContractClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public List<VBookmarkResume> Player_VBookmarkResume_List(Guid mediumGuid) { return Channel.Player_VBookmarkResume_List(mediumGuid); }
        public void Player_VBookmarkResume_Save(VBookmarkResume bookmark) { Channel.Player_VBookmarkResume_Save(bookmark); }
        public void Player_VBookmarkResume_Remove(string playerSwSerialNo, Guid MediumGuid) { Channel.Player_VBookmarkResume_Remove(playerSwSerialNo, MediumGuid); }
        public VMediumEnvelope GetVMediumEnvelopeFromProgram(Guid programGuid) { return Channel.GetVMediumEnvelopeFromProgram(programGuid); }
    }

    public class IdentifyContractClient : ClientBase<IIdentifyContract>, IIdentifyContract
    {
        public IdentifyContractClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public void UpdateVideoMetadata_OfMedium(Guid mediumGuid, bool forceReidentification) { Channel.UpdateVideoMetadata_OfMedium(mediumGuid, forceReidentification); }
        public void UpdateVideoMetadata_OfMediumViaProgram(Guid programGuid, bool forceReidentification) { Channel.UpdateVideoMetadata_OfMediumViaProgram(programGuid, forceReidentification); }
    }
}
