using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Alvotor.AppCtrl.Control4.Tools
{
    /// <summary>
    /// Requests to the video library of a controller (driver protocol 1.70): one connection per
    /// request, one request line, one reply line. Requests: "CLEARALL id", "REMOVE id control4Id",
    /// "ADD id field=value&amp;...", "REFRESHNAVIGATORS"; values are URL-escaped. Replies: "OK" (ADD:
    /// "OK control4Id") or "ERROR text".
    /// </summary>
    public static class IOTool
    {
        public static Boolean V170_ClearAllVideos(Int32 deviceID, String ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
        {
            String reply = Request("CLEARALL " + deviceID, ipAddress, tcpPort, connectTimeout, readTimeout);
            return reply == "OK";
        }

        public static Boolean V170_RemoveVideo(Int32 deviceID, Int32 control4ID, String ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
        {
            String reply = Request("REMOVE " + deviceID + " " + control4ID, ipAddress, tcpPort, connectTimeout, readTimeout);
            return reply == "OK";
        }

        public static Boolean V170_AddVideo(Int32 deviceID, C4Video video, String base64EncodedJpeg, out Int32 control4ID,
            String ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
        {
            control4ID = 0;
            if (video == null) return false;

            StringBuilder fields = new StringBuilder();
            Field(fields, "SystemGuid", video.SystemGuid);
            Field(fields, "Title", video.Title);
            Field(fields, "AspectRatio", video.AspectRatio);
            Field(fields, "AudienceRating", video.AudienceRating);
            Field(fields, "Description", video.Description);
            Field(fields, "Director", video.Director);
            Field(fields, "Genre", video.Genre);
            Field(fields, "ReleaseYear", video.ReleaseYear.ToString());
            Field(fields, "RunningTime", video.RunningTime.ToString());
            Field(fields, "Cast", String.Join("|", video.Cast));
            Field(fields, "Art", base64EncodedJpeg);

            String reply = Request("ADD " + deviceID + " " + fields.ToString(), ipAddress, tcpPort, connectTimeout, readTimeout);
            if (reply == null || !reply.StartsWith("OK ")) return false;
            return Int32.TryParse(reply.Substring(3), out control4ID);
        }

        public static Boolean V170_RefreshNavigators(String ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
        {
            String reply = Request("REFRESHNAVIGATORS", ipAddress, tcpPort, connectTimeout, readTimeout);
            return reply == "OK";
        }

        private static void Field(StringBuilder fields, String name, String value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(name).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        /// <summary>
        /// Sends the line and returns the reply line (null when the connection closes first).
        /// Connection and read failures throw.
        /// </summary>
        private static String Request(String line, String ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
        {
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult connecting = client.BeginConnect(ipAddress, tcpPort, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(connectTimeout))
                    throw new TimeoutException("Connection to " + ipAddress + ":" + tcpPort + " timed out");
                client.EndConnect(connecting);

                client.ReceiveTimeout = readTimeout;
                NetworkStream stream = client.GetStream();
                Byte[] request = Encoding.UTF8.GetBytes(line + "\r\n");
                stream.Write(request, 0, request.Length);

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadLine();
                }
            }
        }
    }
}
