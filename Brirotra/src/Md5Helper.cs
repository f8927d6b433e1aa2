using System;
using System.IO;
using System.Security.Cryptography;

namespace Brirotra
{
    /// <summary>
    /// MD5 checksums of payload streams
    /// </summary>
    public static class Md5Helper
    {
        /// <summary>
        /// MD5 of the rest of a stream as 32 upper-case hex digits; the stream is read to its end
        /// </summary>
        public static string GetMd5Hash(Stream stream)
        {
            using var md5 = MD5.Create();
            return Convert.ToHexString(md5.ComputeHash(stream));
        }
    }
}
