/*
 * Checks how MakeReturn packs a result: PackDemmand puts the result above bit 16 and a 16-bit
 * time-keyed hash below it, while PackStable depends only on its value and key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using TuneBrowserCS;
using Xunit;

namespace TBLicHelperW.Tests
{
    public class MakeReturnTests
    {
        static int TimeBytes(string key)
        {
            DateTime dt = DateTime.Now;
            // The HMAC input is minute*100+hour as text, so 14:05 gives "514"; the first two hash
            // bytes form the 16-bit number.
            byte[] h = new HMACSHA256(Encoding.UTF8.GetBytes(key)).ComputeHash(Encoding.UTF8.GetBytes((dt.Minute * 100 + dt.Hour).ToString()));
            return h[0] * 256 + h[1];
        }

        [Theory]
        [InlineData(0)]
        [InlineData(31)]
        [InlineData(253)]
        public void PackDemmandCarriesTheResultAndTheTimeKeyedBytes(int state)
        {
            // Sampling before and after still matches if the minute turns during the call.
            int before = TimeBytes("k");
            int packed = MakeReturn.PackDemmand(state, "k");
            int after = TimeBytes("k");
            Assert.Equal(state, packed >> 16);
            Assert.Contains(packed & 0xffff, new[] { before, after });
        }

        [Fact]
        public void PackStableDependsOnValueAndKeyOnly()
        {
            Assert.Equal(MakeReturn.PackStable(100, "k"), MakeReturn.PackStable(100, "k"));
            Assert.NotEqual(MakeReturn.PackStable(100, "k"), MakeReturn.PackStable(100, "j"));
        }
    }
}
