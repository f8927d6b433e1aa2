namespace MiveLia.Modules.NatrixCloud.Api;

/// <summary>
/// Access level for a team.
/// </summary>
public enum TeamAccess
{
    /// <summary>
    /// User
    /// </summary>
    User,

    /// <summary>
    /// Administrator
    /// </summary>
    Admin,

    /// <summary>
    /// Suspended, denies login if default team. Denies access if not default.
    /// </summary>
    Suspended
}
