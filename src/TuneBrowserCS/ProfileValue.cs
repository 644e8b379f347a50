/*
 * Turns a string or integer into the Base64 text of its HMAC-SHA256 digest, keyed by the UTF-8
 * bytes of a key string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TuneBrowserCS
{
    internal class ProfileValue : IDisposable
    {
        private HMAC m_hMac;
        public ProfileValue(string key)
        {
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            m_hMac = new HMACSHA256(bKey);
        }

        void IDisposable.Dispose()
        {
            m_hMac.Dispose();
        }


        public string Pack(string strValue)
        {
            byte[] bValue = Encoding.UTF8.GetBytes(strValue);
            // The 32-byte digest always encodes to 44 Base64 characters, whatever the input
            // length.
            return Convert.ToBase64String(m_hMac.ComputeHash(bValue));
        }
        public string Pack(int nValue)
        {
            return Pack(nValue.ToString());
        }

        /// <summary>
        /// Each static call builds a fresh keyed instance for one value.
        /// </summary>
        public static string Pack(string strValue, string key)
        {
            ProfileValue v = new ProfileValue(key);
            return v.Pack(strValue);
        }
        public static string Pack(int nValue, string key)
        {
            ProfileValue v = new ProfileValue(key);
            return v.Pack(nValue);
        }
    }
}
