/*
 * Asks the video metadata server, on a BackgroundWorker, whether an item identified by ASIN, EAN
 * or UPC has already been requested for import, or files a new import request.
 * CheckAlreadyRequested and MakeRequest build RequestParameters through one of two constructors,
 * which fixes the operation. _worker_DoWork calls ToImport_Find or ToImport_Add through the shared
 * WCF proxy and wraps the returned record in a Result. _worker_RunWorkerCompleted hands that
 * record to OnComplete handlers. The proxy is closed or aborted after each request and replaced
 * before the next.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.ServiceModel;

using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.IWS.VideoMetadata.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc;


namespace EltaTo.IWS.ClientTools.Agent {
   public class ToImportAgent {
      #region Nested types

      /// <summary>
      /// toImport is null when the work was cancelled or failed; otherwise it is the record the
      /// server returned.
      /// </summary>
      public delegate void CompleteDelegate(object sender, ToImportRecord toImport, bool cancelled, Exception error);

      private enum Operation {
         AlreadyRequested,
         RequestNew
      }

      /// <summary>
      /// The constructor used decides the operation. Fields the chosen operation does not need keep
      /// their defaults.
      /// </summary>
      private class RequestParameters {
         private Operation _operation;
         private string _token = "";
         private MediumKind _kind;
         private List<BaseIDRecord> _ids;
         private ToImportRecord _toImport;


         public RequestParameters(string token, MediumKind kind, List<BaseIDRecord> ids) {
            Operation = Operation.AlreadyRequested;
            Token = token;
            Kind = kind;
            IDs = ids;
         }
         public RequestParameters(string token, ToImportRecord toImport) {
            Operation = Operation.RequestNew;
            Token = token;
            ToImport = toImport;
         }

         public Operation Operation {
            get { return _operation; }
            private set { _operation = value; }
         }
         public string Token {
            get { return _token; }
            private set { _token = value; }
         }
         public MediumKind Kind {
            get { return _kind; }
            private set { _kind = value; }
         }
         public List<BaseIDRecord> IDs {
            get { return _ids; }
            private set { _ids = value; }
         }
         public ToImportRecord ToImport {
            get { return _toImport; }
            private set { _toImport = value; }
         }
      }


      /// <summary>
      /// Carries the server address and the operation with the record, but only ToImport is
      /// forwarded to handlers.
      /// </summary>
      private class Result {
         private IWSServerAddress _serverAddress;
         private Operation _operation;
         private ToImportRecord _toImport;


         public Result(IWSServerAddress serverAddress, Operation operation, ToImportRecord toImport) {
            ServerAddress = serverAddress;
            Operation = operation;
            ToImport = toImport;
         }


         public IWSServerAddress ServerAddress {
            get { return _serverAddress; }
            private set { _serverAddress = value; }
         }
         public Operation Operation {
            get { return _operation; }
            private set { _operation = value; }
         }
         public ToImportRecord ToImport {
            get { return _toImport; }
            private set { _toImport = value; }
         }
      }
      #endregion


      private IWSServerAddress _serverAddress;
      protected ToImportContractClient _proxy;
      protected BackgroundWorker _worker = new BackgroundWorker();
      protected CompleteDelegate _onComplete;
      protected object _eventLocker = new object();



      public IWSServerAddress ServerAddress {
         get { return _serverAddress; }
         protected set { _serverAddress = value; }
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



      /// <summary>
      /// One proxy is created up front so Cancel always has a client to abort. Later requests
      /// replace it once it has been used.
      /// </summary>
      public ToImportAgent(IWSServerAddress serverAddress) {
         if (serverAddress == null) throw new ArgumentNullException("serverAddress");

         ServerAddress = serverAddress;

         _proxy = new ToImportContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_ToImport());

         _worker.DoWork += _worker_DoWork;
         _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
         _worker.WorkerSupportsCancellation = true;
      }
      protected virtual void NotifyOnComplete(ToImportRecord toImport, bool cancelled, Exception error) {
         CompleteDelegate handler;

         // The handler list is copied under the lock and called outside it, so a concurrent
         // removal cannot null it between the check and the call.
         lock (_eventLocker) { handler = _onComplete; }

         if (handler != null) { handler(this, toImport, cancelled, error); }
      }


      
      public void Cancel() {
         // Aborting the proxy makes an in-flight call throw CommunicationObjectAbortedException,
         // which DoWork reports as cancelled.
         _worker.CancelAsync();

         // Close all the connections so the server gets the message
         _proxy.Abort();
      }

      public void CheckAlreadyRequested(string token, MediumKind kind, List<BaseIDRecord> ids) {
         if (_worker.IsBusy) throw new Exception("Already working!");

         // Any proxy that has left the Created state has been used, closed or aborted, for example
         // by an earlier request or by Cancel, so a fresh one is built.
         if (_proxy.State != CommunicationState.Created) _proxy = new ToImportContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_ToImport());
         _worker.RunWorkerAsync(new RequestParameters(token, kind, ids));
      }

      public void MakeRequest(string token, ToImportRecord toImport) {
         // Only one request runs at a time; the proxy is renewed the same way as in
         // CheckAlreadyRequested.
         if (_worker.IsBusy) throw new Exception("Already working!");

         if (_proxy.State != CommunicationState.Created) _proxy = new ToImportContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_ToImport());
         _worker.RunWorkerAsync(new RequestParameters(token, toImport));
      }


      private void _worker_DoWork(object sender, DoWorkEventArgs e) {
         var p = e.Argument as RequestParameters;
         if (p == null) return;

         e.Result = null;
         try {

            switch (p.Operation) {
               
               case Operation.AlreadyRequested:
               var asin = "";
               var gtin = "";
               var upc = "";
               // Each ID kind keeps its last matching entry, and absent kinds are sent as empty
               // strings, with EAN going in the gtin slot. For example, ASIN A1, UPC U1 and UPC U2
               // send asin A1, empty gtin and upc U2. A null IDs list fails here and reaches
               // handlers as the error.
               foreach (var id in p.IDs) {
                  if (id.Kind == DiscIDKind.ASIN) asin = id.Identifier;
                  if (id.Kind == DiscIDKind.EAN) gtin = id.Identifier;
                  if (id.Kind == DiscIDKind.UPC) upc = id.Identifier;
               }
               var toImport = _proxy.ToImport_Find(p.Token, p.Kind, asin, gtin, upc);

               e.Result = new Result(ServerAddress, p.Operation, toImport);
               break;


               case Operation.RequestNew:
               // Handlers get the record returned by the server, not the one passed in.
               var newToImport = _proxy.ToImport_Add(p.Token, p.ToImport);

               e.Result = new Result(ServerAddress, p.Operation, newToImport);
               break;

            }

         } catch (Exception ex) {
            // An abort from Cancel becomes a cancelled result. Other exceptions are rethrown, so
            // the worker reports them through e.Error.
            if (ex is CommunicationObjectAbortedException) {
               e.Cancel = true;
            } else {
               throw ex;
            }
         } finally {
            // A faulted channel can only be aborted, since Close would throw on it.
            if (_proxy.State == CommunicationState.Faulted) {
               _proxy.Abort();
            } else {
               _proxy.Close();
            }
         }
      }
      private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

         Result result = null;
         // e.Result raises an exception when Cancelled or Error is set, so it is read inside an
         // empty catch and handlers are still called.
         try { result = (Result)e.Result; } catch { };

         if (result == null) {
            NotifyOnComplete(null, e.Cancelled, e.Error);
         } else {
            NotifyOnComplete(result.ToImport, e.Cancelled, e.Error);
         }
      }
   }
}
