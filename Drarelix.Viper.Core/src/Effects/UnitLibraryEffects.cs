/*
 * Loads unit libraries, by built-in name and by custom path, through the library service for two
 * callers whose success messages differ, each keyed by a task id.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Brirotra;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

public static class UnitLibraryEffects
{
    public static Task LoadUnitLibrariesAsync(
        EffectContext<IUnitLibraryService, Message> context,
        IImmutableList<string> builtInLibraryNames,
        IImmutableList<FileSystemPath> customLibraryPaths,
        BackgroundTaskId taskId)
    {
        // ToArrayAsync drains the whole asynchronous sequence before any message is built, so
        // every library arrives in a single success message rather than one at a time.
        // ToImmutableArray then copies the array into that message.
        return context.ExecuteAsync(
            async service =>
                await service
                    .LoadUnitLibrariesAsync(builtInLibraryNames, customLibraryPaths)
                    .ToArrayAsync(),
            null,
            unitLibraries => new Message.OnLoadUnitLibrariesSucceeded(taskId, unitLibraries.ToImmutableArray()),
            exception => new Message.OnLoadUnitLibrariesFailed(taskId, exception));
    }

    public static Task LoadBuiltInUnitLibrariesAsync(
        EffectContext<IUnitLibraryService, Message> context,
        IImmutableList<string> builtInLibraryNames,
        IImmutableList<FileSystemPath> customLibraryPaths,
        BackgroundTaskId taskId)
    {
        // Makes the same service call with the same arguments as LoadUnitLibrariesAsync; only the
        // success message type differs.
        return context.ExecuteAsync(
            async service =>
                await service
                    .LoadUnitLibrariesAsync(builtInLibraryNames, customLibraryPaths)
                    .ToArrayAsync(),
            null,
            unitLibraries => new Message.OnLoadBuiltInUnitLibrariesSucceeded(taskId, unitLibraries.ToImmutableArray()),
            exception => new Message.OnLoadUnitLibrariesFailed(taskId, exception));
    }
}
