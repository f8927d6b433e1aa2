/*
 * Access level of a track repository: read-only, writable or preview only.
 */
namespace MiveLia.Track.Repositories;

public enum RepositoryMode
{
    Readonly,
    Writable,
    PreviewOnly,
}
