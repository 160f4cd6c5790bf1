// Stand-in for the IWS video metadata server, an outside server that 020's agents (sign-in,
// identify, to-import, cover art) call over WCF (BasicHttp) at http://<address>:<port>/iws/metadata/video/...
// and over plain HTTP at port+1 (/iws/metadata/video/art?md5=...).
// It works from the catalogue folder it is given:
//   catalogue.xml  - the known mediums (List<VMediumBundle>, DataContractSerializer)
//   users.txt      - one "userId:password" a line; sign-in checks the hash against them
//   <md5>.jpg      - cover art, served by the art URL
// Start: mono IWSVideoMetadataServer.exe <catalogue folder> [port]   (127.0.0.1, default port 5530)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

using Alvotor.Utilities.MediaIDServices.DVD.Microsoft;
using EltaTo.IWS.ClientTools;
using EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc;
using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace Stubs.IWSVideoMetadataServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class VideoMetadataServer : ISignInContract, IIdentifyContract, IToImportContract
    {
        private readonly object _locker = new object();
        private readonly DirectoryInfo _folder;
        private readonly List<VMediumBundle> _catalogue;
        private readonly Dictionary<string, string> _users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _issuedTokens = new HashSet<string>();
        private readonly HashSet<string> _signedIn = new HashSet<string>();
        private readonly List<ToImportRecord> _toImport = new List<ToImportRecord>();
        private long _nextId = 1;

        public VideoMetadataServer(DirectoryInfo folder)
        {
            _folder = folder;
            FileInfo catalogue = new FileInfo(Path.Combine(folder.FullName, "catalogue.xml"));
            _catalogue = new List<VMediumBundle>();
            if (catalogue.Exists)
            {
                using (FileStream fs = catalogue.OpenRead())
                    _catalogue = (List<VMediumBundle>)new DataContractSerializer(typeof(List<VMediumBundle>)).ReadObject(fs);
            }
            foreach (VMediumBundle b in _catalogue)
                if (b.Medium != null && b.Medium.VDBID >= _nextId) _nextId = b.Medium.VDBID + 1;

            FileInfo users = new FileInfo(Path.Combine(folder.FullName, "users.txt"));
            if (users.Exists)
            {
                foreach (string line in File.ReadAllLines(users.FullName))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) _users[line.Substring(0, colon).Trim()] = line.Substring(colon + 1);
                }
            }
        }

        public DirectoryInfo Folder { get { return _folder; } }

        #region Sign-in
        public string GetAuthorizationToken()
        {
            string token = Guid.NewGuid().ToString("N");
            lock (_locker) _issuedTokens.Add(token);
            return token;
        }

        public bool SignIn(out EmployeeRecord employee, out CustomerRecord customer, string userId, string token, string hash)
        {
            employee = null;
            customer = null;
            string password;
            lock (_locker)
            {
                if (userId == null || token == null || !_issuedTokens.Contains(token) || !_users.TryGetValue(userId, out password)) return false;
                if (!String.Equals(hash, UserRecord.AuthenticationHash(userId, password, token), StringComparison.OrdinalIgnoreCase)) return false;
                _signedIn.Add(token);
            }
            customer = new CustomerRecord() { UserId = userId, Name = userId };
            return true;
        }

        public void ChangePassword(string token, string userId, string password)
        {
            CheckToken(token);
            lock (_locker) _users[userId] = password;
        }

        public void SignOut(string token)
        {
            lock (_locker)
            {
                _signedIn.Remove(token ?? "");
                _issuedTokens.Remove(token ?? "");
            }
        }

        private void CheckToken(string token)
        {
            lock (_locker)
                if (token == null || !_signedIn.Contains(token)) throw new FaultException("Not signed in.");
        }
        #endregion

        #region Identify
        private static List<DiscIdentifier> ToDiscIds(BaseIDRecord[] ids)
        {
            List<DiscIdentifier> rets = new List<DiscIdentifier>();
            if (ids != null) foreach (BaseIDRecord id in ids) if (id != null && !String.IsNullOrEmpty(id.Identifier)) rets.Add(new DiscIdentifier(id.Identifier, id.Kind));
            return rets;
        }

        private VMediumBundle[] ByIds(int limit, BaseIDRecord[] ids)
        {
            List<DiscIdentifier> discIds = ToDiscIds(ids);
            lock (_locker)
                return _catalogue.Where(b => b.Medium != null && b.Medium.MatchScore(discIds) > 0)
                    .OrderByDescending(b => b.Medium.MatchScore(discIds))
                    .Take(limit > 0 ? limit : int.MaxValue).ToArray();
        }

        private VMediumBundle[] ByTitle(int limit, string[] matchEveryTitle, MediumKind kind)
        {
            string[] words = (matchEveryTitle ?? new string[0]).Where(w => !String.IsNullOrWhiteSpace(w)).ToArray();
            if (words.Length == 0) return new VMediumBundle[0];
            lock (_locker)
                return _catalogue.Where(b => b.Medium != null &&
                        (kind == MediumKind.Unknown || b.Medium.Kind == kind) &&
                        words.All(w => (b.Medium.TitleDisplay ?? "").IndexOf(w.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                    .Take(limit > 0 ? limit : int.MaxValue).ToArray();
        }

        public VMediumBundle[] Identify_L2_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return ByIds(limit, ids);
        }

        public VMediumBundle[] Identify_L1_Disc(string token, int limit, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return ByIds(limit, ids);
        }

        public VMediumBundle[] Identify_L2_ISO(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return ByTitle(limit, matchEveryTitle, kind);
        }

        public VMediumBundle[] Identify_L2_File(string token, int limit, string[] matchEveryTitle, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return ByTitle(limit, matchEveryTitle, MediumKind.File);
        }

        public VMediumBundle[] Identify_L1_ISOFile(string token, int limit, string[] matchEveryTitle, MediumKind kind, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return ByTitle(limit, matchEveryTitle, kind);
        }

        /// <summary>
        /// A new medium with one programme (and its own series when asked) built from what the
        /// client knows of the disc; it joins the catalogue only when accepted.
        /// </summary>
        private static VMediumBundle Fabricate(string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            string title = !String.IsNullOrWhiteSpace(suggestedTitle) ? suggestedTitle.Trim() : (volumeLabel ?? "").Replace('_', ' ').Trim();
            if (String.IsNullOrEmpty(title)) throw new FaultException("Nothing to fabricate from (no title, no volume label).");

            VMediumBundle bundle = new VMediumBundle();
            VProgram program = new VProgram();
            program.Guid = Guid.NewGuid();
            program.TitleDisplay = title;
            program.TitleSort = TitlingTool.StrU_ForSortingPurposes(title);
            // Every programme is in a series; here the film's own.
            VSeries series = new VSeries(TitlingTool.StrU_ForSortingPurposes(title), title);
            series.Guid = Guid.NewGuid();
            program.Series = series.Guid;
            bundle.Series.Add(series);
            VMedium medium = new VMedium(TitlingTool.StrU_ForSortingPurposes(title), title);
            medium.Guid = Guid.NewGuid();
            medium.Kind = kind;
            medium.RegionIDs = regionIds;
            medium.DiscIDs.AddRange(ToDiscIds(ids));
            medium.Programs.Add(program.Guid);
            bundle.Medium = medium;
            bundle.Programs.Add(program);
            return bundle;
        }

        public VMediumBundle Fabricate_L1_Disc_Basic(string token, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            return Fabricate(volumeLabel, kind, regionIds, suggestedTitle, ids, movieGetsItsOwnSeries);
        }

        public VMediumBundle[] Fabricate_L1_Disc_Advanced(string token, int limit, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, BaseIDRecord[] ids, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            List<VMediumBundle> rets = new List<VMediumBundle>();
            rets.Add(Fabricate(volumeLabel, kind, regionIds, suggestedTitle, ids, movieGetsItsOwnSeries));
            if (!String.IsNullOrWhiteSpace(suggestedTitle))
                rets.AddRange(ByTitle(limit - 1, suggestedTitle.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), MediumKind.Unknown));
            return rets.Take(limit > 0 ? limit : int.MaxValue).ToArray();
        }

        public VMediumBundle Fabricate_Disc_Accepted(string token, VMediumBundle bundle, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            if (bundle == null || bundle.Medium == null) throw new FaultException("No medium to accept.");
            lock (_locker)
            {
                bundle.Medium.VDBID = _nextId++;
                _catalogue.Add(bundle);
            }
            return bundle;
        }

        public VMediumBundle Reidentify_Medium(string token, IdentifyStrategy[] strategy, long vdbID, BaseIDRecord[] ids, string volumeLabel, MediumKind kind, string regionIds, string suggestedTitle, string amazonDataSource, MicrosoftDVDDisc msDisc, bool movieGetsItsOwnSeries)
        {
            CheckToken(token);
            lock (_locker)
            {
                VMediumBundle known = _catalogue.FirstOrDefault(b => b.Medium != null && b.Medium.VDBID == vdbID);
                if (known != null) return known;
            }
            VMediumBundle[] found = ByIds(1, ids);
            if (found.Length > 0) return found[0];
            found = ByTitle(1, (suggestedTitle ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), kind);
            return found.Length > 0 ? found[0] : null;
        }
        #endregion

        #region To import
        public ToImportRecord ToImport_Find(string token, MediumKind kind, string asin, string gtin, string upc)
        {
            CheckToken(token);
            lock (_locker)
                return _toImport.FirstOrDefault(r => r.Kind == kind &&
                    ((!String.IsNullOrEmpty(asin) && String.Equals(r.ASIN, asin, StringComparison.OrdinalIgnoreCase)) ||
                     (!String.IsNullOrEmpty(gtin) && String.Equals(r.GTIN, gtin, StringComparison.OrdinalIgnoreCase)) ||
                     (!String.IsNullOrEmpty(upc) && String.Equals(r.UPC, upc, StringComparison.OrdinalIgnoreCase))));
        }

        public ToImportRecord ToImport_Add(string token, ToImportRecord toImport)
        {
            CheckToken(token);
            if (toImport == null) throw new FaultException("Nothing to add.");
            ToImportRecord existing = ToImport_Find(token, toImport.Kind, toImport.ASIN, toImport.GTIN, toImport.UPC);
            if (existing != null) return existing;
            lock (_locker)
            {
                toImport.Id = _nextId++;
                toImport.Requested = DateTime.Now;
                _toImport.Add(toImport);
            }
            return toImport;
        }
        #endregion
    }

    public class Program
    {
        private ServiceHost _host;
        private HttpListener _art;
        private VideoMetadataServer _server;

        public VideoMetadataServer Server { get { return _server; } }

        /// <summary>
        /// Opens the WCF services on 127.0.0.1:port and the art download on port+1.
        /// </summary>
        public static Program Start(int port, DirectoryInfo catalogueFolder)
        {
            Program p = new Program();
            p._server = new VideoMetadataServer(catalogueFolder);
            p._host = new ServiceHost(p._server, new Uri("http://127.0.0.1:" + port + "/iws/metadata/video/"));
            p._host.AddServiceEndpoint(typeof(ISignInContract), IWSServerAddress.Binding(), "signin/");
            p._host.AddServiceEndpoint(typeof(IIdentifyContract), IWSServerAddress.Binding(), "identify/");
            p._host.AddServiceEndpoint(typeof(IToImportContract), IWSServerAddress.Binding(), "toimport/");
            p._host.Open();

            p._art = new HttpListener();
            p._art.Prefixes.Add("http://127.0.0.1:" + (port + 1) + "/iws/metadata/video/");
            p._art.Start();
            Thread t = new Thread(p.ServeArt);
            t.IsBackground = true;
            t.Start();
            return p;
        }

        private void ServeArt()
        {
            while (_art.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _art.GetContext(); } catch { return; }
                try
                {
                    string md5 = ctx.Request.QueryString["md5"] ?? "";
                    FileInfo file = new FileInfo(Path.Combine(_server.Folder.FullName, md5.ToLowerInvariant() + ".jpg"));
                    bool valid = md5.Length == 32 && md5.All(Uri.IsHexDigit);
                    if (!ctx.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/art") || !valid || !file.Exists)
                    {
                        ctx.Response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] data = File.ReadAllBytes(file.FullName);
                        ctx.Response.ContentType = "image/jpeg";
                        ctx.Response.ContentLength64 = data.Length;
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                    }
                }
                catch { }
                finally { try { ctx.Response.Close(); } catch { } }
            }
        }

        public void Stop()
        {
            try { _art.Close(); } catch { }
            try { _host.Close(); } catch { _host.Abort(); }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1) { Console.WriteLine("usage: IWSVideoMetadataServer.exe <catalogue folder> [port]"); return; }
            int port = args.Length > 1 ? int.Parse(args[1]) : 5530;
            Start(port, new DirectoryInfo(args[0]));
            Console.WriteLine("IWS video metadata server stand-in on http://127.0.0.1:" + port + "/iws/metadata/video/ (art on " + (port + 1) + ") - Ctrl+C to stop");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
