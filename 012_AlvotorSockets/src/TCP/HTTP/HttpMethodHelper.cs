/*
 * Converts between HTTP verb text and HttpMethod values. Parse hands the string to the TryParse
 * extension with HttpMethod.Unknown as the fallback. ToString returns the enum member name in
 * upper case.
 */
using System;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.TCP.HTTP
{
    /// <summary>
    /// Helper to parse / create verb method enum.
    /// </summary>
    public static class HttpMethodHelper
    {
        /// <summary>
        /// Parse a string into a IRSimplerKernel http method. Default (if any) is returned (Unknown).
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static HttpMethod Parse(string method)
        {
            return method.TryParse(HttpMethod.Unknown, true);
        }
        /// <summary>
        /// Encode an method in string.
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static string ToString(HttpMethod method)
        {
            // Enum.GetName returns null for a value that is not defined in HttpMethod, and ToUpper
            // then throws NullReferenceException.
            return Enum.GetName(typeof(HttpMethod), method).ToUpper();
        }
    }
}
