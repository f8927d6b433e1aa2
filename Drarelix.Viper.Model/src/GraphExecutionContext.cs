/*
 * Sealed positional record grouping a project's identity and directory with a root unit, interops,
 * labels and a recording-device flag; record equality compares the collections by reference.
 */
using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model
{
    public sealed record GraphExecutionContext(
        ProjectId ProjectId,
        FileSystemPath ProjectDirectory,
        UnitId RootUnitId,
        IImmutableList<UnitInterop> Interops,
        IImmutableSet<string> Labels,
        bool HasRecordingDevices);
}
