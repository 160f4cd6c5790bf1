/*
 * Runs sign-in, password change and sign-out calls against a WCF sign-in service on a
 * BackgroundWorker, one request at a time. Each public call rebuilds the proxy, packs its inputs
 * into RequestParameters and starts the worker. _worker_DoWork makes the service call and leaves a
 * Result only for sign-in. _worker_RunWorkerCompleted unpacks that Result into the OnComplete
 * event. Cancellation works by aborting the shared proxy, and the proxy is closed or aborted after
 * each request, so it has to be rebuilt before the next one.
 */
using System;

using System.ComponentModel;
using System.ServiceModel;

using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.ClientTools.IWSLicenseServerSvc;


namespace EltaTo.IWS.ClientTools.Agent {
   public class SignInAgent {
      #region Nested types

      /// <summary>
      /// Handlers get a null user and an empty token whenever no Result reaches the completion
      /// handler: after ChangePassword or SignOut, on cancellation, or when the service call threw,
      /// in which case error carries that exception.
      /// </summary>
      public delegate void CompleteDelegate(object sender, UserRecord user, string token, bool cancelled, Exception error);

      private enum Operation {
         SignIn,
         ChangePassword,
         SignOut
      }

      private class RequestParameters {
         private Operation _operation;
         private string _userId = "";
         private string _password = "";
         private string _token = "";


         public RequestParameters(Operation operation, string userId, string password, string token) {
            Operation = operation;
            UserId = userId;
            Password = password;
            Token = token;
         }

         public Operation Operation {
            get { return _operation; }
            private set { _operation = value; }
         }

         public string UserId {
            get { return _userId; }
            private set { _userId = value; }
         }

         public string Password {
            get { return _password; }
            private set { _password = value; }
         }

         public string Token {
            get { return _token; }
            private set { _token = value; }
         }
      }


      private class Result {
         private UserRecord _user;
         private string _token = "";

         public Result(UserRecord user, string token) {
            User = user;
            Token = token;
         }

         public UserRecord User {
            get { return _user; }
            private set { _user = value; }
         }
         public EmployeeRecord Employee {
            get { return _user as EmployeeRecord; }
         }
         public CustomerRecord Customer {
            get { return _user as CustomerRecord; }
         }
         public string Token {
            get { return _token; }
            private set { _token = value; }
         }
      }
      #endregion


      private IWSServerAddress _serverAddress;
      private AgentTarget _target;
      protected SignInContractClient _proxy;
      protected BackgroundWorker _worker = new BackgroundWorker();
      protected CompleteDelegate _onComplete;
      /// <summary>
      /// Guards _onComplete so add, remove and the copy taken in NotifyOnComplete never interleave
      /// across threads.
      /// </summary>
      protected object _eventLocker = new object();


      public event CompleteDelegate OnComplete {
         add {
            lock (_eventLocker) { _onComplete += value; }
         }
         remove {
            lock (_eventLocker) {
               // Removing null clears every handler at once instead of being ignored.
               if (value == null) {
                  _onComplete = null;
               } else {
                  _onComplete -= value;
               }
            }
         }
      }

      public IWSServerAddress ServerAddress {
         get { return _serverAddress; }
         protected set { _serverAddress = value; }
      }



      /// <summary>
      /// The proxy is built here so that Cancel has a client to abort even before the first
      /// request. The worker handlers are wired once and reused by every request.
      /// </summary>
      public SignInAgent(IWSServerAddress serverAddress, AgentTarget target) {
         if (serverAddress == null) throw new ArgumentNullException("serverAddress");

         ServerAddress = serverAddress;
         _target = target;
         CreateProxy();

         _worker.DoWork += _worker_DoWork;
         _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
         _worker.WorkerSupportsCancellation = true;
      }
      private void CreateProxy() {
         // A VideoMetadata target uses that service's sign-in endpoint; any other target uses the
         // general one, with the same binding.
         if (_target == AgentTarget.VideoMetadata) {
            _proxy = new SignInContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_SignIn());
         } else {
            _proxy = new SignInContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_SignIn());
         }
      }
      protected virtual void NotifyOnComplete(UserRecord user, string token, bool cancelled, Exception error) {
         CompleteDelegate handler;

         // The handler list is copied under the lock and invoked outside it, so a concurrent
         // removal cannot null it between the check and the call.
         lock (_eventLocker) { handler = _onComplete; }

         if (handler != null) { handler(this, user, token, cancelled, error); }
      }


      /// <summary>
      /// CancelAsync only raises CancellationPending, which DoWork never reads. The abort below
      /// makes an in-flight call fail with CommunicationObjectAbortedException, and DoWork reports
      /// that as cancelled.
      /// </summary>
      public void Cancel() {
         _worker.CancelAsync();

         // Close all the connections so the server gets the message
         _proxy.Abort();
      }

      /// <summary>
      /// A second call while the worker is busy throws. A new proxy is made per request because
      /// DoWork closes or aborts the old one, and a closed WCF client cannot be reopened.
      /// </summary>
      public void SignIn(string userId, string password) {
         if (_worker.IsBusy) throw new Exception("Already working!");

         CreateProxy();
         _worker.RunWorkerAsync(new RequestParameters(Operation.SignIn, userId, password, null));
      }
      public void SignIn() {
         // Signs in with the credentials stored on the server address.
         SignIn(ServerAddress.UserName, ServerAddress.Password);
      }
      public void ChangePassword(string newPassword) {
         if (_worker.IsBusy) throw new Exception("Already working!");

         CreateProxy();
         // The new password travels in the Password slot, with the stored user name and the
         // current authentication token.
         _worker.RunWorkerAsync(new RequestParameters(Operation.ChangePassword, ServerAddress.UserName, newPassword, ServerAddress.AuthenticationToken));
      }
      public void SignOut() {
         if (_worker.IsBusy) throw new Exception("Already working!");

         CreateProxy();
         _worker.RunWorkerAsync(new RequestParameters(Operation.SignOut, null, null, ServerAddress.AuthenticationToken));
      }


      private void _worker_DoWork(object sender, DoWorkEventArgs e) {
         var p = e.Argument as RequestParameters;
         if (p == null) return;

         e.Result = null;
         try {

            switch (p.Operation) {
               case Operation.SignIn:
               // Sign-in is challenge based. A fresh token from the server is hashed with the user
               // id and password, and only the hash goes to SignIn. The same token is handed back
               // to handlers.
               var token = _proxy.GetAuthorizationToken();
               var hash = UserRecord.AuthenticationHash(p.UserId, p.Password, token);

               EmployeeRecord employee = null;
               CustomerRecord customer = null;
               UserRecord user = null;
               var success = _proxy.SignIn(out employee, out customer, p.UserId, token, hash);
               if (success) {
                  // If the server fills both records, the employee wins because it is assigned
                  // last. On failure the user stays null, but the token is still returned.
                  if (customer != null) user = customer;
                  if (employee != null) user = employee;
               }

               e.Result = new Result(user, token);
               break;

               case Operation.ChangePassword:
               _proxy.ChangePassword(p.Token, p.UserId, p.Password);
               break;
               
               case Operation.SignOut:
               _proxy.SignOut(p.Token);
               break;

            }

         } catch (Exception ex) {
            // An abort from Cancel becomes a cancelled result. Any other exception is rethrown, so
            // the worker reports it through e.Error.
            if (ex is CommunicationObjectAbortedException) {
               e.Cancel = true;
            } else {
               throw ex;
            }
         } finally {
            // A faulted channel is aborted, because Close on it would throw; otherwise Close ends
            // the session normally.
            if (_proxy.State == CommunicationState.Faulted) {
               _proxy.Abort();
            } else {
               _proxy.Close();
            }
         }
      }
      private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

         Result result = null;
         // Reading e.Result raises an exception when Cancelled or Error is set, so it is read
         // inside an empty catch and handlers are notified in every case.
         try { result = (Result)e.Result; } catch { };

         if (result == null) {
            NotifyOnComplete(null, "", e.Cancelled, e.Error);
         } else {
            NotifyOnComplete(result.User, result.Token, e.Cancelled, e.Error);
         }
      }
   }
}
