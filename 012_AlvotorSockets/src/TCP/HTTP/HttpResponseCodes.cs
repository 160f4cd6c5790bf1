/*
 * Maps numeric HTTP status codes to reason phrases held in one static dictionary. The static
 * constructor fills that dictionary with the 1xx to 5xx codes before first use. GetMessage reads
 * the table and falls back to "Unknown" for codes it lacks. SetMessage adds or overwrites an entry
 * for the whole process, so every later GetMessage call sees the new text.
 */
using System;
using System.Collections.Generic;

namespace Alvotor.Sockets.TCP.HTTP
{
    /// <summary>
    /// http://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
    /// </summary>
    public static class HttpResponseCodes
    {
        /// <summary>
        /// Keyed by status code and shared by all callers. After construction it changes only
        /// through SetMessage.
        /// </summary>
        private static Dictionary<Int32, String> _responses;

        /// <summary>
        /// Runs once, before the first GetMessage or SetMessage call. Add throws on a duplicate
        /// key, so each code may appear only once in this list.
        /// </summary>
        static HttpResponseCodes()
        {
            _responses = new Dictionary<int, string>();
            _responses.Add(100, "Continue");
            _responses.Add(101, "Switching Protocols");

            _responses.Add(200, "Ok");
            _responses.Add(201, "Created");
            _responses.Add(202, "Accepted");
            _responses.Add(203, "Non-Authoritative Information");
            _responses.Add(204, "No Content");
            _responses.Add(205, "Reset Content");
            _responses.Add(206, "Partial Content");

            _responses.Add(300, "Multiple Choices");
            _responses.Add(301, "Moved Permanently");
            _responses.Add(302, "Found (Redirection)");
            _responses.Add(303, "See Other");
            _responses.Add(304, "Not Modified");
            _responses.Add(305, "Use Proxy");
            _responses.Add(307, "Temporary Redirect");

            _responses.Add(400, "Bad Request");
            _responses.Add(401, "Unauthorized");
            _responses.Add(402, "Payment Required");
            _responses.Add(403, "Forbidden");
            _responses.Add(404, "Not Found");
            _responses.Add(405, "Method Not Allowed");
            _responses.Add(406, "Not Acceptable");
            _responses.Add(407, "Proxy Authentication Required");
            _responses.Add(408, "Request Timeout");
            _responses.Add(409, "Conflict");
            _responses.Add(410, "Gone");
            _responses.Add(411, "Length Required");
            _responses.Add(412, "Precondition Failed");
            _responses.Add(413, "Request Entity Too Large");
            _responses.Add(414, "Request-URI Too Long");
            _responses.Add(415, "Unsupported Media Type");
            _responses.Add(416, "Requested Range Not Satisfiable");
            _responses.Add(417, "Expectation Failed");

            _responses.Add(500, "Internal Server Error");
            _responses.Add(501, "Not Implemented");
            _responses.Add(502, "Bad Gateway");
            _responses.Add(503, "Service Unavailable");
            _responses.Add(504, "Gateway Timeout");
            _responses.Add(505, "HTTP Version Not Supported");
        }

        public static String GetMessage(Int32 responseCode)
        {
            String msg;
            // Example: GetMessage(404) returns "Not Found", while 306 or 418 are not in the table
            // and return "Unknown" instead of throwing.
            if (!_responses.TryGetValue(responseCode, out msg)) { msg = "Unknown"; }
            return msg;
        }

        public static void SetMessage(Int32 responseCode, String responseMsg)
        {
            // The indexer inserts a new code or replaces an existing phrase. For example,
            // SetMessage(200, "OK") changes the text later returned for 200 from "Ok" to "OK".
            _responses[responseCode] = responseMsg;
        }
    }
}
