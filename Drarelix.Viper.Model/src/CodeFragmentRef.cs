/*
 * A value-compared reference to a named code fragment, made of a nullable unit id and a file
 * system path.
 */
using Brirotra;

namespace Drarelix.Viper.Model;

public readonly record struct CodeFragmentRef(UnitId? UnitId, FileSystemPath Path, string Name);
