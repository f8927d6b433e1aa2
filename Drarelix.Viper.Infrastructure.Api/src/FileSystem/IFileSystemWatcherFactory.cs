/*
 * Creates watchers for one directory, optionally including subdirectories, filtered by change
 * kinds and strings.
 */
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IFileSystemWatcherFactory
{
  IFileSystemWatcher CreateFileSystemWatcher(
    FileSystemPath directoryPath,
    bool includeSubdirectories,
    NotifyFilters notifyFilter,
    params string[] filters);
}
