/*
 * Extends the storage context with a settable session file path and a legacy-write switch.
 */
namespace MiveLia.Track.Context;

public interface ISessionFileContext : IDbContext
{
    string FilePath { get; set; }
    bool WriteLegacy { get; set; }
}
