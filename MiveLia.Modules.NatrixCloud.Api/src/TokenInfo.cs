/*
 * Holds an access token with its expiry and admin flag. HasExpired treats a token as expired 30
 * seconds early, so a token due in 20 seconds already counts as expired.
 */
using System;

namespace MiveLia.Modules.NatrixCloud.Api;

public class TokenInfo
{
    public string Token { get; }

    public bool IsAdmin { get; }

    public DateTime TokenExpire { get; } = DateTime.MinValue;

    public TokenInfo(string token, DateTime expire, bool isAdmin)
    {
        Token = token;
        TokenExpire = expire;
        IsAdmin = isAdmin;
    }

    /// <summary>
    /// Compares against DateTime.UtcNow, so TokenExpire must be given in UTC.
    /// </summary>
    public bool HasExpired()
    {
        return TokenExpire < DateTime.UtcNow + TimeSpan.FromSeconds(30);
    }
}
