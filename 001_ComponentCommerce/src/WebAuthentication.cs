/*
 * Builds the headers sent with each web request: an authorization value derived from the current
 * Unix time and a fixed key, plus a per-user token once one has been set. The authorization value
 * is the lowercase hex SHA-256 of the timestamp followed by ConstantKey, joined by a colon to the
 * same plain timestamp and then Base64-encoded. Headers are rebuilt on every call, so the value
 * changes from one second to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Component_Commerce
{
    /// <inheritdoc />
    public static class WebAuthentication
    {
        private static  string AuthorizationHeader = "X-Authorization";
        private static string ConstantKey = "YOUR_CONSTANT_KEY";
        /// <summary>
        /// Stays null until SetPersonalToken is called; GetHeaders leaves out Personal-Token while
        /// it is null or empty.
        /// </summary>
        private static string personalToken;

        /// <summary>
        /// Gets the headers.
        /// </summary>
        /// <returns>The headers.</returns>
        public static Dictionary<string, string> GetHeaders()
        {
            var headers = new Dictionary<string, string>()
            {
                {AuthorizationHeader, CalculateHashPassword()},
            };

            if (!string.IsNullOrEmpty(personalToken))
            {
                headers.Add("Personal-Token", personalToken);
            }

            return headers;
        }

        /// <summary>
        /// Sets Personal-Token.
        /// </summary>
        /// <param name="value">User Token</param>
        public static void SetPersonalToken(string value)
        {
            personalToken = value;
            Debug.Log("Setting Personal-Token");
        }

        private static string CalculateHashPassword()
        {
            // Whole seconds since the Unix epoch in UTC; the cast drops the fraction.
            int timestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            
            // For timestamp 1000 the hash input is "1000" followed by ConstantKey, and the message
            // becomes the 64 hex characters, a colon, then "1000".
            string un_hash_msg = ComputeSha256Hash(timestamp + ConstantKey) + ":" + timestamp;
            byte[] pass_bytes = Encoding.UTF8.GetBytes(un_hash_msg);
            
            return Convert.ToBase64String(pass_bytes);
        }

        private static string ComputeSha256Hash(string password)
        {
            using (SHA256 sha256Hash = new SHA256Managed())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(password));

                // Each byte becomes two lowercase hex digits, so the 32-byte digest gives a
                // 64-character string.
                return bytes.Aggregate(string.Empty, (current, x) => current + String.Format("{0:x2}", x));
            }
        }
    }
}
