/*
 * Mutable file system that adds directory creation, directory deletion and writable file access.
 */
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IFileSystem : IReadOnlyFileSystem
{
  void EnsureDirectoryExists(FileSystemPath directoryPath);

  void DeleteDirectory(FileSystemPath directoryPath);

  /// <summary>
  /// Hides the inherited read-only AccessFile with one returning a writable accessor.
  /// </summary>
  IFileAccessor AccessFile(FileSystemPath filePath);
}
