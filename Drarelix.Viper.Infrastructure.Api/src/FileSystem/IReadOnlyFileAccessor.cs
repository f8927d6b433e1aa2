/*
 * Read-only handle to one file path that exposes existence, a read stream and a read-only assembly
 * view.
 */
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IReadOnlyFileAccessor
{
  public bool Exists { get; }

  public FileSystemPath Path { get; }

  IReadOnlyFileSystem MountAsAssembly();

  Stream OpenForRead();
}
