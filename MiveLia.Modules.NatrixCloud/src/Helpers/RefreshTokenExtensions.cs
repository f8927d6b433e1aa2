/*
 * Stores one refresh token record per user and server as a file in the current user's application
 * data folder. Saving serializes the record to JSON, pads it with spaces to a multiple of 16
 * characters, encrypts it with Windows data protection for the current user and writes the bytes.
 * Reading reverses these steps and trims the padding, and deleting removes the file. All three
 * operations build the file name the same way from user name and server, so they must be given the
 * same values to reach the same file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace MiveLia.Modules.NatrixCloud.Helpers
{
    internal static class RefreshTokenExtensions
    {
        public static void SaveRefreshToken(this RefreshTokenInfo refreshTokenInfo)
        {
            // Encryption relies on Windows data protection, so saving is refused on any other
            // platform.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            string json = JsonConvert.SerializeObject(refreshTokenInfo);


            // Pad string to padding boundary
            var mod16 = json.Length % 16;

            // Example: a 37 character JSON string gives mod16 of 5, so n is 48 and eleven spaces
            // are appended, which ReadRefreshToken trims off again.
            if (mod16 != 0)
            {
                int n = json.Length + 16 - mod16;

                json = json.PadRight(n)[0..n];
            }

            // CurrentUser scope means only the same Windows user account can decrypt the saved
            // file.
            var raw = EncryptInMemoryData(Encoding.ASCII.GetBytes(json), DataProtectionScope.CurrentUser);

            using (FileStream f = File.Create(GetTokenFilePath(refreshTokenInfo.Username, refreshTokenInfo.Server)))
                if (f.CanWrite)
                    f.Write(raw, 0, raw.Length);
        }

        public static void DeleteRefreshToken(string userName, string server)
        {
            string tokenFilePath = GetTokenFilePath(userName, server);

            if (File.Exists(tokenFilePath))
            {
                File.Delete(tokenFilePath);
            }
        }

        public static RefreshTokenInfo ReadRefreshToken(string userName, string server)
        {
            string tokenFilePath = GetTokenFilePath(userName, server);

            if (!File.Exists(tokenFilePath))
            {
                return null;
            }

            // Any failure while reading, decrypting or parsing returns null, the same result as a
            // missing file, so callers handle both as having no stored token.
            try
            {
                byte[] raw;

                using (FileStream f = File.OpenRead(tokenFilePath))
                using (var stream = new MemoryStream())
                {
                    f.CopyTo(stream);

                    raw = DecryptInMemoryData(stream.ToArray(), DataProtectionScope.CurrentUser);
                }

                return JsonConvert.DeserializeObject<RefreshTokenInfo>(Encoding.ASCII.GetString(raw).Trim());
            }
            catch
            {
                // Bad format, re-login needed later.
                return null;
            }
        }

        private static byte[] DecryptInMemoryData(byte[] buffer, DataProtectionScope scope)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (buffer.Length == 0)
            {
                throw new ArgumentException("The buffer length was 0.", "Buffer");
            }
            return ProtectedData.Unprotect(buffer, null, scope);
        }


        private static byte[] EncryptInMemoryData(byte[] buffer, DataProtectionScope scope)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Buffer");
            }
            if (buffer.Length == 0)
            {
                throw new ArgumentException("The buffer length was 0.", "Buffer");
            }
            return ProtectedData.Protect(buffer, null, scope);
        }

        private static string GetTokenFilePath(string userName, string server)
        {
            var invalidChars = new List<char>(Path.GetInvalidFileNameChars());
            invalidChars.Add('.');

            foreach (var c in invalidChars)
            {
                // Every invalid file name character and every dot becomes a hyphen, so user j.doe
                // on server a.b maps to token_j-doe_a-b, and different inputs can end up sharing
                // one file.
                userName = userName.Replace(c, '-');
                server = server.Replace(c, '-');
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DEEPCRAFTStudio/token_" + userName + "_" + server);
        }
    }
}
