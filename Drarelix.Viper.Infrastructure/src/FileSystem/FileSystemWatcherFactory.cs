/*
 * Builds directory watchers that stay silent until Start; Start and Stop only switch the watcher's
 * event raising on and off.
 */
using System.IO;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Brirotra;

namespace Drarelix.Viper.Infrastructure.FileSystem
{
    public class FileSystemWatcherFactory : IFileSystemWatcherFactory
    {
        public IFileSystemWatcher CreateFileSystemWatcher(FileSystemPath directoryPath, bool includeSubdirectories, NotifyFilters notifyFilter, params string[] filters)
        {
            var watcher = new FileSystemWatcherWrapper
            {
                Path = directoryPath.Path,
                IncludeSubdirectories = includeSubdirectories,
                NotifyFilter = notifyFilter,
            };

            foreach (var filter in filters)
            {
                // Every filter goes into Filters, so a file matching any one of them raises
                // events; with none given, the watcher keeps its default of all files.
                watcher.Filters.Add(filter);
            }

            return watcher;
        }

        private class FileSystemWatcherWrapper : FileSystemWatcher, IFileSystemWatcher
        {
            public void Start()
            {
                EnableRaisingEvents = true;
            }

            public void Stop()
            {
                EnableRaisingEvents = false;
            }
        }
    }
}
