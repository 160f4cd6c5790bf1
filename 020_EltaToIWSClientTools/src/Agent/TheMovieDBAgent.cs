/*
 * Looks up a movie title on The Movie DB on a BackgroundWorker and turns each hit into a
 * VMediumBundle plus one cover-art image. Identify starts the worker. _worker_DoWork searches, and
 * ReadMovieDetails then calls Convert for each hit. This collects bundles in one list and image
 * streams in a dictionary keyed by MD5 hash, which the bundles reference through ArtMD5.
 * _worker_RunWorkerCompleted passes both collections to OnComplete handlers, or nulls on
 * cancellation or failure. Only one lookup can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.ComponentModel;

using Alvotor.Utilities.Cryptography;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;


namespace EltaTo.IWS.ClientTools.Agent {
   public class TheMovieDBAgent {
      #region Nested types

      /// <summary>
      /// coverArts maps the MD5 hash of each image stream to that stream, matching the ArtMD5
      /// values set on the bundles. Both collections are null when the lookup was cancelled or
      /// failed.
      /// </summary>
      public delegate void CompleteDelegate(object sender, List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts, bool cancelled, Exception error);

      private enum Operation {
         Search
      }

      private class RequestParameters {
         private Operation _operation;
         private string _title = "";


         public RequestParameters(Operation operation, string title) {
            Operation = operation;
            Title = title;
         }

         public Operation Operation {
            get { return _operation; }
            private set { _operation = value; }
         }

         public string Title {
            get { return _title; }
            private set { _title = value; }
         }
      }

      private class Result {
         private List<VMediumBundle> _mediums;
         private Dictionary<string, Stream> _coverArts = new Dictionary<string, Stream>();

         public Result(List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts) {
            Mediums = mediums;
            CoverArts = coverArts;
         }

         public List<VMediumBundle> Mediums {
            get { return _mediums; }
            private set { _mediums = value; }
         }
         public Dictionary<string, Stream> CoverArts {
            get { return _coverArts; }
            private set { _coverArts = value; }
         }
      }
      #endregion


      protected CompleteDelegate _onComplete;
      protected BackgroundWorker _worker = new BackgroundWorker();
      private TmdbConnection _tmdbConnection = new TmdbConnection();
      protected object _eventLocker = new object();



      /// <summary>
      /// Read by the worker thread. Assigning null is repaired on the next read with a new
      /// connection, so TmdbAPI never receives null.
      /// </summary>
      public TmdbConnection TmdbConnection {
         get {
            if (_tmdbConnection == null) { _tmdbConnection = new TmdbConnection(); }
            return _tmdbConnection;
         }
         set { _tmdbConnection = value; }
      }

      public event CompleteDelegate OnComplete {
         add {
            lock (_eventLocker) { _onComplete += value; }
         }
         remove {
            lock (_eventLocker) {
               if (value == null) {
                  _onComplete = null;
               } else {
                  _onComplete -= value;
               }
            }
         }
      }


      public TheMovieDBAgent() {
         _worker.DoWork += _worker_DoWork;
         _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
         _worker.WorkerSupportsCancellation = true;
      }
      protected virtual void NotifyOnComplete(List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts, bool cancelled, Exception error) {
         CompleteDelegate handler;

         // The handler list is copied under the lock and called outside it, so a concurrent
         // removal cannot null it between the check and the call.
         lock (_eventLocker) { handler = _onComplete; }

         if (handler != null) { handler(this, mediums, coverArts, cancelled, error); }
      }
      

      /// <summary>
      /// This only raises CancellationPending. ReadMovieDetails checks it before the first movie
      /// and after each one, so the search request and the movie being converted still run to the
      /// end.
      /// </summary>
      public void Cancel() {
         _worker.CancelAsync();
      }

      /// <summary>
      /// A second call while a lookup is running throws; unlike the WCF agents there is no proxy to
      /// rebuild.
      /// </summary>
      public void Identify(string title) {
         if (_worker.IsBusy) throw new Exception("Already working!");

         _worker.RunWorkerAsync(new RequestParameters(Operation.Search, title));
      }


      private void _worker_DoWork(object sender, DoWorkEventArgs e) {
         var worker = sender as BackgroundWorker;

         var p = e.Argument as RequestParameters;
         if (p == null) return;

         e.Result = null;
         var mediums = new List<VMediumBundle>();
         var coverArts = new Dictionary<string, Stream>();

         // Any failure in the search or detail reading is passed on, so handlers get null
         // results and the error.
         if (p.Operation == Operation.Search) {
            var api = new TmdbAPI(TmdbConnection);
            var movies = api.Search(p.Title);
            // A true return marks the work cancelled. BackgroundWorker then discards e.Result, so
            // a partly filled list never reaches handlers.
            e.Cancel = ReadMovieDetails(api, worker, movies, mediums, coverArts);
         }
         e.Result = new Result(mediums, coverArts);
      }
      /// <summary>
      /// Converts each search hit, appending to mediums and filling coverArts, and returns true as
      /// soon as cancellation is seen. Errors for single movies are held back, and the first one is
      /// thrown only if nothing converted. For example, three hits with one failure yield two
      /// bundles and no error, while an empty search returns false with an empty list.
      /// </summary>
      private bool ReadMovieDetails(TmdbAPI api, BackgroundWorker worker, List<TmdbMovie> tmdbMovies, List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts) {
         if (api == null) throw new ArgumentNullException("api");
         if (worker == null) throw new ArgumentNullException("worker");

         // Cancellation is checked before the list arguments, so a pending cancel returns true
         // even if they are null.
         if (worker.CancellationPending) return true;

         if (tmdbMovies == null) throw new ArgumentNullException("movies");
         if (mediums == null) throw new ArgumentNullException("mediums");
         if (coverArts == null) throw new ArgumentNullException("coverArts");


         Exception MediumException = null;
         foreach (var tm in tmdbMovies) {
            try {
               mediums.Add(Convert(api, tm.Id, coverArts));
            } catch (Exception ex) {
               if (MediumException == null) MediumException = ex;
            }
         
            if (worker.CancellationPending) return true;
         }

         if (mediums.Count <= 0 && MediumException != null) throw MediumException;
         return false;
      }
      private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

         Result result = null;
         // e.Result throws when the work was cancelled or failed; the catch leaves result null.
         try { result = (Result)e.Result; } catch { };

         if (result == null) {
            NotifyOnComplete(null, null, e.Cancelled, e.Error);
         } else {
            NotifyOnComplete(result.Mediums, result.CoverArts, e.Cancelled, e.Error);
         }
      }

      /// <summary>
      /// Fetches full details for one movie id and builds a medium, a program and a series, linked
      /// by new Guids and sharing one cover-art hash. Throws when details cannot be read, when the
      /// movie has no posters, or when every poster fails.
      /// </summary>
      private static VMediumBundle Convert(TmdbAPI api, Int32 tmdbMovieID, Dictionary<string, Stream> coverArts) {
         if (api == null) throw new ArgumentNullException("api");

         var tm = api.GetInfo(tmdbMovieID);
         if (tm == null) throw new Exception("Movie retrieval failed.");

         var bundle = new VMediumBundle();

         // Largest poster first; smaller ones are tried only if an earlier download or hash fails,
         // and the loop stops at the first hash obtained.
         var posters = tm.Posters.OrderByDescending(a => a.PixelCount).ToList();
         if (posters.Count <= 0) throw new Exception("No art available");

         var artMD5 = "";
         Exception ArtException = null;
         foreach (var poster in posters) {
            try {
               var stream = api.GetJpeg(poster.Url);
               // The position is reset before hashing and again after, so the stored stream is
               // read from its start by whoever uses coverArts.
               stream.Position = 0;
               artMD5 = HashMD5.Sum(stream);
               stream.Position = 0;
               // If an earlier movie already stored the same image, Add throws, but artMD5 is
               // already set. The loop then stops and this bundle shares the stream stored
               // earlier.
               coverArts.Add(artMD5, stream);
            } catch (Exception ex) {
               if (ArtException == null) ArtException = ex;
            }
            if (!String.IsNullOrEmpty(artMD5)) break;
         }

         // Only when no poster produced a hash is the first poster error thrown.
         if (String.IsNullOrEmpty(artMD5) && ArtException != null) throw ArtException;

         var series = new VSeries("", "");
         series.Guid = Guid.NewGuid();
         series.ArtMD5 = artMD5;
         // Title holds the sort form from TitlingTool, while TitleDisplay keeps the name as
         // received.
         series.Title = TitlingTool.StrU_ForSortingPurposes(tm.Name);
         series.TitleDisplay = tm.Name;
         series.Description = tm.Overview;
         series.DescriptionSource = "The Movie DB";

         var program = new VProgram();
         program.Guid = Guid.NewGuid();
         program.ArtMD5 = artMD5;
         program.TitleDisplay = tm.Name;
         program.TitleSort = TitlingTool.StrU_ForSortingPurposes(tm.Name);
         program.AudienceRating = AudienceRatingHelper.Parse(tm.MPAARating);
         program.ReleaseDate = new ReleaseDate(tm.Released);
         program.RunningTime = tm.RunningTime;
         // Only the first studio and, below, the first director are kept, while every genre and
         // actor is added.
         if (tm.Studios != null && tm.Studios.Count > 0) program.Studio = tm.Studios[0].Name;
         foreach (var cat in tm.Genres) {
            program.GenreAdd(cat.Name, 0);
         }
         if (tm.Directors.Count > 0) {
            program.ParticipantAdd(tm.Directors[0].Name, ParticipantKind.Director, 0);
         }
         foreach (TmdbPerson actor in tm.Actors) {
            program.ParticipantAdd(actor.Name, ParticipantKind.Actor, 0);
         }
         program.PlotSummary = tm.Overview;
         program.PlotSummarySource = "The Movie DB";
         // The program points to its series by Guid, and the medium lists the program's Guid. The
         // bundle carries all three objects.
         program.Series = series.Guid;

         var medium = new VMedium("", "");
         medium.Guid = Guid.NewGuid();
         medium.ArtMD5 = artMD5;
         medium.Title = TitlingTool.StrU_ForSortingPurposes(tm.Name);
         medium.TitleDisplay = tm.Name;
         medium.Programs.Add(program.Guid);

         bundle.Medium = medium;
         bundle.Programs.Add(program);
         bundle.Series.Add(series);


         return bundle;
      }
   }
}
