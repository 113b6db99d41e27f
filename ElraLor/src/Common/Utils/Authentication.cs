using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ElraLor.Common.Utils
{
    public static class Authentication
    {
        /// <summary>
        /// Parse an AccessToken's access_token. returns the Base64ID Token as JSON
        /// </summary>
        public static JObject ParseIdToken(string idToken)
        {
            // Get the piece with actual id token
            idToken = idToken.Split('.')[1];
            // The split keeps the payload between the first two dots; a string with no dot throws
            // IndexOutOfRangeException before this.
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        /// <summary>
        /// Base 64 Decoding with URL and Filename Safe Alphabet. http://en.wikipedia.org/wiki/Base64#URL_applications
        /// </summary>
        private static string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: length 10 gets two '=', length 8 gets none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');

            var byteArray = Convert.FromBase64String(s);
            var decoded = Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
            return decoded;
        }
    }
}
