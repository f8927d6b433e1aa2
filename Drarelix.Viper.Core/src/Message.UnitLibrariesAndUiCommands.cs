/*
 * Declares message records for unit-library loading, tool closing, transactions and UI-command
 * outcomes, each passing its own tag constant to the base Message constructor, and adds a two-part
 * deconstructor to OnLoadProjectSucceeded.
 */
#nullable enable
using System;
using System.Collections.Immutable;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;
public abstract partial record Message
{
    public sealed partial record OnLoadProjectSucceeded
    {
        /// <summary>
        /// Enables var (taskId, result) = message and positional patterns, copying TaskId then
        /// LoadResult in that order.
        /// </summary>
        public void Deconstruct(out BackgroundTaskId TaskId, out LoadProjectResult LoadResult)
        {
            TaskId = this.TaskId;
            LoadResult = this.LoadResult;
        }
    }
    public sealed record OnLoadUnitLibrariesFailed(BackgroundTaskId TaskId, Exception Exception) : Message(_OnLoadUnitLibrariesFailedTag);
    public sealed record OnLoadUnitLibrariesSucceeded(BackgroundTaskId TaskId, IImmutableList<UnitLibrary> LoadedUnitLibraries) : Message(_OnLoadUnitLibrariesSucceededTag);
    public sealed record CloseTool(ToolId ToolId) : Message(_CloseToolTag);
    public sealed record OnLoadBuiltInUnitLibrariesSucceeded(BackgroundTaskId TaskId, IImmutableList<UnitLibrary> LoadedUnitLibraries) : Message(_OnLoadBuiltInUnitLibrariesSucceededTag);
    /// <summary>
    /// Wraps a list of messages as one message; the list may include further ExecuteTransaction
    /// values.
    /// </summary>
    public sealed record ExecuteTransaction(IImmutableList<Message> Messages) : Message(_ExecuteTransactionTag);
    /// <summary>
    /// Holds the same four identifiers as OnExecuteUiCommandSucceeded plus the thrown exception.
    /// </summary>
    public sealed record OnExecuteUiCommandFailed(ProjectId ProjectId, UnitId OwnerUnitId, NodeId NodeId, UiCommand UiCommand, Exception Exception) : Message(_OnExecuteUiCommandFailedTag);
    public sealed partial record OnExecuteUiCommandSucceeded(ProjectId ProjectId, UnitId OwnerUnitId, NodeId NodeId, UiCommand UiCommand) : Message(_OnExecuteUiCommandSucceededTag);
}
