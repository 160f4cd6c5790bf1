/*
 * Declares the WCF service contracts the media server exposes: a one-call test service, plus
 * contracts for triggering video re-identification, reading server capabilities, signing in and
 * out, choosing and cleaning storage, browsing and editing the video catalogue, and keeping player
 * resume bookmarks. Each contract is an attribute-marked interface, so a service class implements
 * it and a WCF host or client channel builds its messages from these signatures. The interfaces
 * hold no state and set no call order of their own. They all share one XML namespace, which
 * becomes part of the wire format, so changing it breaks compatibility with existing clients.
 */
namespace EltaTo.AMS.MediaServer.Core
{
	using System;
	using System.ServiceModel;

	/// <summary>
	/// SessionMode.Allowed lets this contract run over bindings with or without sessions; the other
	/// contracts leave SessionMode at its default, which is also Allowed.
	/// </summary>
	[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08", SessionMode = SessionMode.Allowed )]
	public interface IWCFTestService
	{
		[OperationContract]
		string SimpleTest1( string inStr );
	}

	namespace WCF.Contracts
	{
		using System.Collections.Generic;
		using IWS.ClientTools;
		using Media.Video;
		using Media.Generic;
		using Media.Video.Bookmarks;
		using EltaTo.Storage;

		/// <summary>
		/// Interfaces declared here without an access modifier are internal, so only this assembly
		/// can implement or reference them; the browse, edit and misc-data contracts below are
		/// public.
		/// </summary>
		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		interface IIdentifyContract
		{
			[OperationContract]
			IWSServerAddress GetVideoIdentificationCredentials();

			/// <summary>
			/// WCF requires operation names within a contract to be unique, so single and list
			/// variants carry distinct names such as _OfMedium and _OfMediums rather than being C#
			/// overloads; any new overload needs its own OperationContract Name.
			/// </summary>
			[OperationContract]
			void UpdateVideoMetadata_OfMedium( Guid mediumGuid, bool forceReidentification );

			[OperationContract]
			void UpdateVideoMetadata_OfMediums( List<Guid> mediumGuids, bool forceReidentification );

			[OperationContract]
			void UpdateVideoMetadata_OfMediumViaProgram( Guid programGuid, bool forceReidentification );

			[OperationContract]
			void UpdateVideoMetadata_OfMediumsViaProgram( List<Guid> programGuids, bool forceReidentification );
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		interface IManagementContract
		{
			[OperationContract]
			ServerCapabilities GetCapabilities();
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		interface IMgrSignInContract
		{
			/// <summary>
			/// SignIn returns void, so over WCF a failed sign-in can reach the caller only as a
			/// fault.
			/// </summary>
			[OperationContract]
			void SignIn( SessionID clientId, string userName, string password );

			[OperationContract]
			void SignOut( SessionID clientId );
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		interface IMgrStorageContract
		{
			[OperationContract]
			StorageLocationReport GetStorageReport();

			/// <summary>
			/// Both selectors take the same media kind and size; the ulong size type rules out
			/// negative values.
			/// </summary>
			[OperationContract]
			StorageLocation SelectStorageLocation( MediaKind mediaType, ulong mediaSizeInBytes );

			[OperationContract]
			List<StorageLocation> SelectStorageLocations( MediaKind mediaType, ulong mediaSizeInBytes );

			[OperationContract]
			void CleanAllStorage();
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		public interface IMgrVBrowseContract
		{
			/// <summary>
			/// These parameter defaults are C# compile-time values that the caller's compiler fills
			/// in. WCF metadata does not carry them, so clients generated from the service
			/// description must pass every argument. visible is a bool?, so a caller can send null
			/// as a third value besides true and false.
			/// </summary>
			[OperationContract]
			List<string> ListVCategories( int start, int count, out int total, string[] searchTerms,
			                              AudienceRating userAudienceRatingFilter = AudienceRating.NotRated,
			                              bool? visible = true, bool sortAscending = true );

			[OperationContract]
			int TotalVCategories();

			[OperationContract]
			List<string> ListVGenres( int start, int count, out int total, string[] searchTerms,
			                          AudienceRating userAudienceRatingFilter = AudienceRating.NotRated,
			                          bool? visible = true, bool sortAscending = true );

			[OperationContract]
			int TotalVGenres();

			[OperationContract]
			List<string> ListVParticipants( int start, int count, out int total, string[] searchTerms,
			                                ParticipantKind kind = ParticipantKind.Any,
			                                AudienceRating userAudienceRatingFilter = AudienceRating.NotRated,
			                                bool? visible = true, bool sortAscending = true );

			/// <summary>
			/// Unlike ListVParticipants, kind has no default here, so every caller must name one,
			/// ParticipantKind.Any included.
			/// </summary>
			[OperationContract]
			int TotalVParticipants( ParticipantKind kind );

			// VProgram
			[OperationContract]
			VProgram GetVProgram( Guid guid );

			/// <summary>
			/// Out parameters such as total travel back in the reply message next to the list, so
			/// one call returns both a page and a count. sortBy is a free string rather than an
			/// enum, so the contract does not fix which values are accepted.
			/// </summary>
			[OperationContract]
			List<VProgram> ListVPrograms( int start, int count, out int total,
			                              string category, string genre, Participation[] participants,
			                              string[] searchTerms, Guid seriesGuid,
			                              AudienceRating userAudienceRatingFilter, bool? visible,
			                              string sortBy, bool sortAscending );

			[OperationContract]
			List<VProgram> ListVProgramsInMedium( int start, int count, out int total,
			                                      string[] searchTerms, Guid mediumGuid,
			                                      AudienceRating userAudienceRatingFilter, bool? visible,
			                                      string sortBy, bool sortAscending );

			/// <summary>
			/// This operation is keyed by a program Guid, while ListVProgramsInMedium is keyed by a
			/// medium Guid; the paging, filter and sort parameters are the same in both.
			/// </summary>
			[OperationContract]
			List<VProgram> ListVProgramsInSameMedium( int start, int count, out int total,
			                                          string[] searchTerms, Guid programGuid,
			                                          AudienceRating userAudienceRatingFilter, bool? visible,
			                                          string sortBy, bool sortAscending );

			[OperationContract]
			int TotalVPrograms();

			[OperationContract]
			int TotalVProgramsInSeries( Guid seriesGuid );

			// VSeries
			[OperationContract]
			VSeries GetVSeries( Guid guid );

			[OperationContract]
			List<VSeries> ListVSeries( int start, int count, out int total,
			                           string category, string genre, Participation[] participants,
			                           string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible,
			                           string sortBy, bool sortAscending );

			[OperationContract]
			List<VSeries> ListAllVSeries( int start, int count, out int total, string sortBy, bool sortAscending );

			[OperationContract]
			int TotalVSeries();

			// VMedium
			[OperationContract]
			VMedium GetVMedium( Guid guid );

			[OperationContract]
			VMedium GetVMediumFromProgram( Guid programGuid );

			[OperationContract]
			List<VMedium> ListVMediums( int start, int count, out int total,
			                            string category, string genre, Participation[] participants,
			                            string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible,
			                            string sortBy, bool sortAscending );

			[OperationContract]
			int TotalVMediums();
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		public interface IMgrVEditContract
		{
			[OperationContract]
			void EditVCategory( string oldName, string newName );

			[OperationContract]
			void DeleteVCategory( string name );

			[OperationContract]
			void EditVGenre( string oldName, string newName );

			[OperationContract]
			void DeleteVGenre( string name );

			[OperationContract]
			void EditVParticipant( string oldName, string newName );

			[OperationContract]
			void DeleteVParticipant( string name );

			// VSeries
			[OperationContract]
			VSeries AddVSeries( string artmd5, bool allowDelete, bool allowRefresh, long vdbid,
			                    string title, string titleDisplay,
			                    string description, string descriptionSource );

			/// <summary>
			/// Unlike AddVSeries, which takes non-nullable values for one series and returns it,
			/// this takes a list of Guids and nullable flags and ids, so a caller can send null for
			/// any of these fields.
			/// </summary>
			[OperationContract]
			void EditVSeries( List<Guid> guids, string artmd5, bool? allowDelete, bool? allowRefresh, long? vdbid,
			                  string title, string titleDisplay,
			                  string description, string descriptionSource );

			[OperationContract]
			void DeleteVSeries( Guid guid );

			[OperationContract]
			void ExpandSeries( Guid guid, bool moviesOnly );

			// VProgram
			[OperationContract]
			Guid AddVProgram( Guid mediumGuid, string artmd5, bool visible, bool allowDelete, bool allowRefresh,
			                  DateTime expires, long vdbid,
			                  string titleSort, string titleDisplay, string titleCutName,
			                  AspectRatio discAspectRatio, AspectRatio videoAspectRatio,
			                  AudienceRating audienceRating, AudienceRating audienceRatingUser,
			                  ReleaseDate releaseDate, int runningTime, bool threeD, double season, double episode,
			                  int starRating, string studio, string plot, string plotSummary, string plotSummarySource,
			                  string review, bool bonus,
			                  ZoomMode zoomMode, int zoomLevel,
			                  VBookmarkSet bookmarks,
			                  List<CategoryInSomething> categories, List<GenreInSomething> genres,
			                  List<ParticipantInSomething> participants,
			                  Guid seriesGuid );

			/// <summary>
			/// AddVProgram takes required values and returns the new program's Guid. EditVPrograms
			/// instead takes a Guid list and nullable value types, so any of those can be sent as
			/// null. It also carries lastPlayedOn, which AddVProgram has no parameter for.
			/// </summary>
			[OperationContract]
			void EditVPrograms( List<Guid> guids, string artmd5, DateTime? expires, bool? visible,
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
			                    Guid? seriesGuid );

			[OperationContract]
			void DeleteVProgram( Guid guid );

			[OperationContract]
			void ExpandProgramsToSeries( List<Guid> guids );

			// VProgram VBookmarks
			[OperationContract]
			void AddVProgramBookmark( Guid guid, VBookmark bookmark, bool start );

			[OperationContract]
			void RemoveVProgramBookmark( Guid guid, Guid bookmarkId );

			[OperationContract]
			void ClearVProgramBookmarks( Guid guid );

			// VMedium
			[OperationContract]
			void ImportVMedium( Guid storageLocation, string relativeLocation );

			[OperationContract]
			void EditVMediums( List<Guid> guids, string artmd5, bool? allowDelete, bool? allowRefresh, long? vdbid,
			                   string title, string titleDisplay, MediumKind? kind, string regionIDs,
			                   int? discNumber, string discSide, int? discCount );

			[OperationContract]
			void DeleteVMedium( Guid guid );
		}

		[ServiceContract( Namespace = "http://www.mediasystem.example/ams/2012/08" )]
		public interface IMiscDataContract
		{
			[OperationContract]
			List<VBookmarkResume> Player_VBookmarkResume_List( Guid mediumGuid );

			[OperationContract]
			void Player_VBookmarkResume_Save( VBookmarkResume bookmark );

			/// <summary>
			/// Removal is keyed by a player serial string and a medium Guid, while Save takes a
			/// whole VBookmarkResume.
			/// </summary>
			[OperationContract]
			void Player_VBookmarkResume_Remove( string playerSwSerialNo, Guid MediumGuid );

			[OperationContract]
			VMediumEnvelope GetVMediumEnvelopeFromProgram( Guid programGuid );
		}
	}
	
	namespace SampleData
	{
		/// <summary>
		/// MediumParserState's first member, Unknown, has the value 0, so
		/// default(MediumParserState) and any unset field of this type read as Unknown; reordering
		/// the members changes their underlying numbers.
		/// </summary>
		internal enum MediumParserState
		{
			Unknown,
			Medium,
			Program,
			ProgramSummary,
			Series,
			SeriesDescription
		};
	}
}
