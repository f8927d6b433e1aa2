/*
 * Runs unit UI service calls as effects and turns each outcome into a success or failure message.
 * Each call also gets a callback. When the service invokes it with a node state snapshot and a
 * recording delegate, DispatchTransaction builds a NodeUiTransaction, lets the delegate record
 * into it, and dispatches everything recorded as a single ExecuteTransaction message. If recording
 * throws, a recording-failed message carrying the project, owner unit and node ids is dispatched
 * instead. NodeUiTransaction applies nothing itself; each of its methods only appends one message
 * stamped with the project id and, where needed, the snapshot's owner unit and node ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using GalnoZo.Embryo.Core;
using Brirotra;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;

namespace Drarelix.Viper.Core.Effects
{
    public static class UnitUiEffects
    {
        /// <summary>
        /// The success message carries the service result's ExecutableNodeUiCommands, so handlers
        /// get the commands computed for this exact project.
        /// </summary>
        public static Task UpdateUnitUiAsync(EffectContext<IUnitUiService, Message> context, Project project, Model.HardwareDevices.Hardware hardware, LinkResults linkResults)
        {
            // Use the result based API here (like in ValidationEffects) to pass
            // the actual project id that was used in this effect to the handlers
            return context.ExecuteAsync(
                service => service.UpdateUiAsync(
                    project,
                    hardware,
                    linkResults,
                    (stateSnapshot, recordTransaction) => DispatchTransaction(project.Id, stateSnapshot, recordTransaction, context.Dispatch)
                ),
                onSuccess: result => new Message.OnUpdateUnitUiSucceeded(project.Id, result.ExecutableNodeUiCommands),
                onFailure: exception => new Message.OnUpdateUnitUiFailed(project.Id, exception)
            );
        }

        /// <summary>
        /// The project id comes from linkResults.ProjectSnapshot rather than a separate project
        /// argument. Both outcome messages also carry the owner unit id, node id and command, so a
        /// handler can match the outcome to the node that issued it.
        /// </summary>
        public static Task ExecuteUiCommandAsync(EffectContext<IUnitUiService, Message> context, LinkResults linkResults, LinkedNodePath linkedNodePath, Node.Unit unitNode, UiCommand uiCommand)
        {
            return context.ExecuteAsync(
                service => service.ExecuteUiCommandAsync(
                    linkResults,
                    linkedNodePath,
                    unitNode,
                    uiCommand,
                    (stateSnapshot, recordTransaction) => DispatchTransaction(linkResults.ProjectSnapshot.Id, stateSnapshot, recordTransaction, context.Dispatch)
                ),
                onSuccess: () => new Message.OnExecuteUiCommandSucceeded(linkResults.ProjectSnapshot.Id, unitNode.Info.OwnerUnitId, unitNode.Id, uiCommand),
                onFailure: exception => new Message.OnExecuteUiCommandFailed(linkResults.ProjectSnapshot.Id, unitNode.Info.OwnerUnitId, unitNode.Id, uiCommand, exception)
            );
        }
        #region Private

        /// <summary>
        /// Catching here means a failing recording delegate becomes a message instead of an
        /// exception thrown back into the service. Anything recorded before the throw is dropped,
        /// because the ExecuteTransaction dispatch is skipped.
        /// </summary>
        private static void DispatchTransaction(ProjectId projectId, INodeUiStateSnapshot stateSnapshot, Action<INodeUiTransaction> recordTransaction, Action<Message> dispatch)
        {
            try
            {
                var transaction = new NodeUiTransaction(projectId, stateSnapshot);
                recordTransaction(transaction);

                // All recorded messages travel together in one message and keep their recording
                // order. For example, UpdateOwnerUnit followed by SetNodeOptionValue yields one
                // ExecuteTransaction holding those two messages in that order.
                dispatch(new Message.ExecuteTransaction(ImmutableArray.ToImmutableArray(transaction.RecordedMessages)));
            }
            catch (Exception exception)
            {
                dispatch(new Message.OnUnitUiTransactionRecordingFailed(projectId, stateSnapshot.OwnerUnit.Id, stateSnapshot.Node.Id, exception));
            }
        }

        /// <summary>
        /// Each instance is bound to one project and one node snapshot, so every node-level message
        /// it records targets that snapshot's owner unit and node.
        /// </summary>
        private class NodeUiTransaction : INodeUiTransaction
        {
            private readonly ProjectId projectId;
            private readonly INodeUiStateSnapshot stateSnapshot;

            public NodeUiTransaction(ProjectId projectId, INodeUiStateSnapshot stateSnapshot)
            {
                this.projectId = projectId;
                this.stateSnapshot = stateSnapshot;
                RecordedMessages = new List<Message>();
            }

            public List<Message> RecordedMessages { get; }

            public void UpdateOwnerUnit(Unit.Compound ownerUnit)
                => RecordedMessages.Add(new Message.UnitUiUpdateCompoundUnit(projectId, ownerUnit));

            public void OverrideNodeInputParameterContract(ParameterId parameterId, ParameterValueContract contract)
                => RecordedMessages.Add(new Message.UnitUiOverrideNodeInputParameterContract(projectId, stateSnapshot.OwnerUnit.Id, stateSnapshot.Node.Id, parameterId, contract));

            public void SetNodeOptionValue(ParameterId parameterId, object? value)
                => RecordedMessages.Add(new Message.UnitUiSetOptionValue(projectId, stateSnapshot.OwnerUnit.Id, stateSnapshot.Node.Id, parameterId, value));

            /// <summary>
            /// Only the project id is attached here; the unit and path are taken from the
            /// arguments, not from the snapshot.
            /// </summary>
            public void SaveNewUnit(Unit.Compound unit, FileSystemPath path)
                => RecordedMessages.Add(new Message.UnitUiSaveNewUnitFile(projectId, unit, path));

            /// <summary>
            /// Unlike the other recorded messages, this one carries no project or node ids, only
            /// the path.
            /// </summary>
            public void OpenFile(FileSystemPath path)
                => RecordedMessages.Add(new Message.UnitUiOpenDocumentFile(path));
        }
        #endregion
    }
}
