/*
 * Disposable watcher controlled by Start and Stop, reporting changes through the System.IO event
 * handler delegates.
 */
namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IFileSystemWatcher : IDisposable
{
  void Start();

  void Stop();

  event FileSystemEventHandler? Created;

  event FileSystemEventHandler? Deleted;

  event FileSystemEventHandler? Changed;

  event RenamedEventHandler? Renamed;
}
