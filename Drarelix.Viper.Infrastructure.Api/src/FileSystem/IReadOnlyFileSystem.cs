/*
 * Read-only path queries for directory checks, modification times, file accessors and file
 * enumeration.
 */
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IReadOnlyFileSystem
{
  bool IsDirectory(FileSystemPath path);

  /// <summary>
  /// The nullable result lets implementations report no timestamp.
  /// </summary>
  DateTime? GetLastModifiedTimestamp(FileSystemPath path);

  IReadOnlyFileAccessor AccessFile(FileSystemPath filePath);

  /// <summary>
  /// Because of params, callers may pass zero or several search patterns.
  /// </summary>
  IEnumerable<FileSystemPath> EnumerateFilePaths(FileSystemPath directoryPath, bool recurse, params string[] searchPatterns);
}
