/*
 * Builds HMAC-SHA256 based values. PackDemmand packs a state number and a hash of the current time
 * into one int exit code, while PackStable returns a Base64 hash of a number that does not change
 * over time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TuneBrowserCS
{
    class MakeReturn
    {
        const string HELPER_SECRET_KEY = "HELPER_SECRET_KEY_PLACEHOLDER";

        public static int PackDemmand(int nLicState)
        {
            return PackDemmand(nLicState, HELPER_SECRET_KEY);
        }
        /// <summary>
        /// The upper part is nLicState * 65536, and the low 16 bits are the first two bytes of the
        /// HMAC of minute*100+hour as decimal text (14:37 hashes "3714"). If those bytes were 3 and
        /// 4, state 2 would give 131072 + 768 + 4 = 131844, so the value depends on the local
        /// minute it was made in.
        /// </summary>
        static public int PackDemmand(int nLicState, string key)
        {
            var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            DateTime dt = DateTime.Now;
            byte[] raw = Encoding.UTF8.GetBytes(((dt.Minute * 100 + dt.Hour)).ToString());
            byte[] h = hmac.ComputeHash(raw);
            if (h.Length >= 2)
            {
                return nLicState * 65536 + h[0] * 256 + h[1];
            }
            if (h.Length >= 1)
            {
                return nLicState * 65536 + h[0] * 256;
            }
            return nLicState * 65536;
        }
        /// <summary>
        /// There is no time input, so the same nValue and key always give the same 44-character
        /// Base64 string.
        /// </summary>
        static public string PackStable(int nValue, string key)
        {
            var b = nValue.ToString();
            byte[] raw = Encoding.UTF8.GetBytes(b);
            var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String(hmac.ComputeHash(raw));
        }
    }

}
