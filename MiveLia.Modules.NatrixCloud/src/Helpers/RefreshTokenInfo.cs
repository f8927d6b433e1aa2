/*
 * Immutable record of a refresh token with its expiry, server and user name, which the helper
 * extensions serialize to JSON for storage.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;

namespace MiveLia.Modules.NatrixCloud.Helpers
{
    [Obfuscation(Exclude = true)]
    internal class RefreshTokenInfo
    {
        public string Token { get; }
        public DateTime Expires { get; }
        public string Server { get; }
        public string Username { get; }

        public RefreshTokenInfo(string token, DateTime expires, string server, string username)
        {
            Token = token;
            Expires = expires;
            Server = server;
            Username = username;
        }

        public bool HasExpired()
        {
            // Reports expiry 30 seconds early and compares against UTC now.
            return Expires < DateTime.UtcNow + TimeSpan.FromSeconds(30);
        }
    }
}
