// Stand-in for TheMovieDB's web API (an outside internet service) as TmdbAPI calls it:
//   GET /search/movie?api_key=..&query=..   -> {"results":[{"id":..,"title":..},..]} (every query word in the title)
//   GET /movie/<id>?api_key=..              -> the film's details
//   GET /posters/<file>                     -> a poster image
// It works from the folder it is given: movies.json (a JSON array of films in the details shape,
// poster "url" given as a file name in that folder).
// Start: mono TheMovieDBStandIn.exe <folder> [port]   (127.0.0.1, default port 5540); set
// TmdbConnection.BaseUrl to http://127.0.0.1:<port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;

using Alvotor.Utilities.MediaIDServices.TheMovieDB;

namespace Stubs.TheMovieDB
{
    public class Program
    {
        private HttpListener _listener;
        private DirectoryInfo _folder;
        private List<TmdbMovie> _movies;
        private int _port;

        public static Program Start(int port, DirectoryInfo folder)
        {
            Program p = new Program();
            p._port = port;
            p._folder = folder;
            using (FileStream fs = File.OpenRead(Path.Combine(folder.FullName, "movies.json")))
                p._movies = (List<TmdbMovie>)new DataContractJsonSerializer(typeof(List<TmdbMovie>)).ReadObject(fs);
            p._listener = new HttpListener();
            p._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            p._listener.Start();
            Thread t = new Thread(p.Serve);
            t.IsBackground = true;
            t.Start();
            return p;
        }

        public void Stop()
        {
            try { _listener.Close(); } catch { }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                try { Answer(ctx); }
                catch { ctx.Response.StatusCode = 500; }
                finally { try { ctx.Response.Close(); } catch { } }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith("/posters/"))
            {
                string name = Path.GetFileName(Uri.UnescapeDataString(path.Substring("/posters/".Length)));
                FileInfo file = new FileInfo(Path.Combine(_folder.FullName, name));
                if (!file.Exists) { ctx.Response.StatusCode = 404; return; }
                Write(ctx, "image/jpeg", File.ReadAllBytes(file.FullName));
                return;
            }
            if (String.IsNullOrEmpty(ctx.Request.QueryString["api_key"])) { ctx.Response.StatusCode = 401; return; }

            if (path == "/search/movie")
            {
                string[] words = (ctx.Request.QueryString["query"] ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                List<TmdbMovie> hits = _movies.Where(m => words.Length > 0 && words.All(w => (m.Name ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(m => new TmdbMovie() { Id = m.Id, Name = m.Name }).ToList();
                WriteJson(ctx, "{\"results\":" + Json(hits) + "}");
                return;
            }
            if (path.StartsWith("/movie/"))
            {
                int id;
                TmdbMovie movie = int.TryParse(path.Substring("/movie/".Length), out id) ? _movies.FirstOrDefault(m => m.Id == id) : null;
                if (movie == null) { ctx.Response.StatusCode = 404; return; }
                TmdbMovie copy = (TmdbMovie)new DataContractJsonSerializer(typeof(TmdbMovie)).ReadObject(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Json(movie))));
                foreach (TmdbImage poster in copy.Posters)
                    poster.Url = "http://127.0.0.1:" + _port + "/posters/" + Uri.EscapeDataString(poster.Url);
                WriteJson(ctx, Json(copy));
                return;
            }
            ctx.Response.StatusCode = 404;
        }

        private static string Json<T>(T value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static void WriteJson(HttpListenerContext ctx, string json)
        {
            Write(ctx, "application/json", System.Text.Encoding.UTF8.GetBytes(json));
        }

        private static void Write(HttpListenerContext ctx, string contentType, byte[] data)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1) { Console.WriteLine("usage: TheMovieDBStandIn.exe <folder> [port]"); return; }
            int port = args.Length > 1 ? int.Parse(args[1]) : 5540;
            Start(port, new DirectoryInfo(args[0]));
            Console.WriteLine("TheMovieDB stand-in on http://127.0.0.1:" + port + "/ - Ctrl+C to stop");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
