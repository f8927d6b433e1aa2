/*
 * Writable file handle that adds writing and deletion to the read-only accessor.
 */
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.FileSystem;

public interface IFileAccessor : IReadOnlyFileAccessor
{
  Stream OpenForWrite(bool truncate);

  void Delete();
}
