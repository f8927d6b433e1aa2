namespace MiveLia.Track.Context;

/// <summary>
/// A context with no session file: payloads are opened from their own absolute paths.
/// </summary>
public interface IDummySessionContext : IDbContext
{
}
