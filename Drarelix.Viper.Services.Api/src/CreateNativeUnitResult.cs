/*
 * Carries a created unit with its unit-file path, header-file path and last-modified time.
 */
using Brirotra;
using Drarelix.Viper.Model;
namespace Drarelix.Viper.Services.Api;

public sealed record CreateNativeUnitResult(FileSystemPath UnitFilePath, Unit Unit, FileSystemPath HeaderFilePath, DateTime LastModified);
