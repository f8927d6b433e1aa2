/*
 * Routes each incoming message to the handler that turns the current application context into the
 * next one, in the style of a reducer. Init builds the starting context from the initial state and
 * the given user settings, then runs it through the board refresh handler. Update matches the
 * message's concrete type and forwards the context and the message's fields to one static action
 * method, grouped by area such as background tasks, graph documents, projects and workspace
 * events. SafeUpdate wraps Update so that a throwing handler yields an error dialog instead of an
 * exception, and Init's result is the context that later SafeUpdate or Update calls start from.
 */
using Drarelix.Viper.Core.Actions;
using Drarelix.Viper.Core.Actions.Tasks;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using System;

namespace Drarelix.Viper.Core;

/// <summary>
/// Holds no state of its own: every method takes an ActionContext&lt;State, Command&gt; and returns
/// one, so the context value passed between calls is the only place the application state lives.
/// Update and SafeUpdate are extension methods, so a caller can write context.SafeUpdate(message)
/// and feed each result into the next call in turn.
/// </summary>
public static class Reducer
{
    /// <summary>
    /// Initialize a new state.
    /// </summary>
    /// <param name="userSettings">User settings to init with.</param>
    /// <returns>Returns the new state.</returns>
    public static ActionContext<State, Command> Init(UserSettings userSettings)
    {
        // The with expression makes a copy of State.InitialState with only UserSettings replaced,
        // leaving the shared InitialState value as it was for any later caller. The new context is
        // then handed to BoardActions.RefreshBoards, the same handler that a Message.RefreshBoards
        // runs in Update. The very first context a caller gets back has therefore already been
        // through that handler, and no separate refresh message is needed at startup.
        return BoardActions.RefreshBoards(new ActionContext<State, Command>(State.InitialState with { UserSettings = userSettings }));
    }

    /// <summary>
    /// Safe update. Handles all exceptions from the reducer.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <returns>Returns the new state.</returns>
    public static ActionContext<State, Command> SafeUpdate(this ActionContext<State, Command> context, Message message)
    {
        // The try covers the whole dispatch, including whichever action method the switch in
        // Update selects. Any exception derived from System.Exception is caught, and in .NET that
        // covers every exception a handler can throw.
        try
        {
            // When nothing throws, the result is exactly what Update returns, with no extra step
            // added. This includes the unchanged context that Update returns for a message it does
            // not recognise or for a null message.
            return context.Update(message);
        }
        catch (Exception ex)
        {
            // The error dialog is built from the context that was passed in, not from anything the
            // failing handler produced before it threw. A message that fails is therefore handled
            // as if only the error dialog had been requested. Only ex.Message is forwarded, so the
            // exception's type, stack trace and inner exceptions do not reach the dialog. If
            // ShowErrorDialog throws itself, nothing here catches that second exception.
            return EventActions.ShowErrorDialog(context, ex.Message);
        }
    }

    /// <summary>
    /// Update the state with a message.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <returns>Returns the new state.</returns>
    public static ActionContext<State, Command> Update(this ActionContext<State, Command> context, Message message)
    {
        // Each arm is a type pattern on one nested Message type. It binds the matched message to a
        // variable, passes the context plus the fields that handler needs to a static method on
        // one of the action classes, and returns that method's result. Arms with a discard, such
        // as Message.RefreshBoards _, are for messages whose fields are not read. Arms are tried
        // from top to bottom and the first match wins. A type pattern never matches null, so a
        // null message falls to the final discard arm, and so does any message type without an
        // arm; both return the context unchanged without any error. A new message type therefore
        // needs its own arm here, or it is silently ignored.
        return message switch
        {
            // Background task
            Message.CancelBackgroundTask cancelBackgroundTask => BackgroundTaskActions.CancelBackgroundTask(context, cancelBackgroundTask.TaskId),
            Message.OnCompileCCodeCancelled onCompileCCodeCancelled => BackgroundTaskActions.OnCompileCCodeCancelled(context, onCompileCCodeCancelled.TaskId),
            Message.OnCompileCCodeFailed onCompileCCodeFailed => BackgroundTaskActions.OnCompileCCodeFailed(context, onCompileCCodeFailed.TaskId, onCompileCCodeFailed.Exception),
            Message.OnCompileCCodeSucceeded onCompileCCodeSucceeded => BackgroundTaskActions.OnCompileCCodeSucceeded(context, onCompileCCodeSucceeded.TaskId, onCompileCCodeSucceeded.OutputFilePath),
            Message.OnDeployAndRunRemoteServerCancelled onDeployAndRunRemoteServerCancelled => BackgroundTaskActions.OnDeployAndRunRemoteServerCancelled(context, onDeployAndRunRemoteServerCancelled.TaskId),
            Message.OnDeployAndRunRemoteServerFailed onDeployAndRunRemoteServerFailed => BackgroundTaskActions.OnDeployAndRunRemoteServerFailed(context, onDeployAndRunRemoteServerFailed.TaskId, onDeployAndRunRemoteServerFailed.Exception),
            Message.OnDeployAndRunRemoteServerSucceeded onDeployAndRunRemoteServerSucceeded => BackgroundTaskActions.OnDeployAndRunRemoteServerSucceeded(context, onDeployAndRunRemoteServerSucceeded.TaskId),
            Message.OnGenerateCodeCancelled onGenerateCodeCancelled => BackgroundTaskActions.OnGenerateCodeCancelled(context, onGenerateCodeCancelled.TaskId),
            Message.OnGenerateCodeFailed onGenerateCodeFailed => BackgroundTaskActions.OnGenerateCodeFailed(context, onGenerateCodeFailed.TaskId, onGenerateCodeFailed.Exception),
            Message.OnGenerateCodeSucceeded onGenerateCodeSucceeded => BackgroundTaskActions.OnGenerateCodeSucceeded(context, onGenerateCodeSucceeded.TaskId, onGenerateCodeSucceeded.CodeFiles, onGenerateCodeSucceeded.GraphExecutionContext, onGenerateCodeSucceeded.ReferencedPackages),
            Message.OnRunCCodeCancelled onRunCCodeCancelled => BackgroundTaskActions.OnRunCCodeCancelled(context, onRunCCodeCancelled.TaskId),
            Message.OnRunCCodeFailed onRunCCodeFailed => BackgroundTaskActions.OnRunCCodeFailed(context, onRunCCodeFailed.TaskId, onRunCCodeFailed.Exception),
            Message.OnRunCCodeSucceeded onRunCCodeSucceeded => BackgroundTaskActions.OnRunCCodeSucceeded(context, onRunCCodeSucceeded.TaskId, onRunCCodeSucceeded.PreprocessingSession),
            Message.OnSaveCodeFilesFailed onSaveCodeFilesFailed => BackgroundTaskActions.OnSaveCodeFilesFailed(context, onSaveCodeFilesFailed.TaskId, onSaveCodeFilesFailed.Exception),
            Message.OnSaveCodeFilesSucceeded onSaveCodeFilesSucceeded => BackgroundTaskActions.OnSaveCodeFilesSucceeded(context, onSaveCodeFilesSucceeded.TaskId, onSaveCodeFilesSucceeded.FilePaths),
            Message.OnSaveRemoteServerCancelled onSaveRemoteServerCancelled => BackgroundTaskActions.OnSaveRemoteServerCancelled(context, onSaveRemoteServerCancelled.TaskId),
            Message.OnSaveRemoteServerFailed onSaveRemoteServerFailed => BackgroundTaskActions.OnSaveRemoteServerFailed(context, onSaveRemoteServerFailed.TaskId, onSaveRemoteServerFailed.Exception),
            Message.OnSaveRemoteServerSucceeded onSaveRemoteServerSucceeded => BackgroundTaskActions.OnSaveRemoteServerSucceeded(context, onSaveRemoteServerSucceeded.TaskId),

            // Board
            Message.OnGetAvailableBoardsCompleted onGetAvailableBoardsCompleted => BoardActions.OnGetAvailableBoardsCompleted(context, onGetAvailableBoardsCompleted.Boards),
            Message.RefreshBoards _ => BoardActions.RefreshBoards(context),
            Message.ResetBoard resetBoard => BoardActions.ResetBoard(context, resetBoard.BoardId),

            // Camera
            Message.LoadCameraDevices _ => CameraActions.LoadCameraDevices(context),
            Message.OnLoadCameraDevicesFailed onLoadCameraDevicesFailed => CameraActions.OnLoadCameraDevicesFailed(context, onLoadCameraDevicesFailed.Exception),
            Message.OnLoadCameraDevicesSucceeded onLoadCameraDevicesSucceeded => CameraActions.OnLoadCameraDevicesSucceeded(context, onLoadCameraDevicesSucceeded.Cameras),

            // Code generation dialog state
            Message.CancelInCodeGenerationDialog _ => CodeGenerationDialogStateActions.CancelInCodeGenerationDialog(context),
            Message.GenerateInCodeGenerationDialog _ => CodeGenerationDialogStateActions.GenerateInCodeGenerationDialog(context),
            Message.SetArchitectureInCodeGenerationDialog setArchitectureInCodeGenerationDialog => CodeGenerationDialogStateActions.SetArchitectureInCodeGenerationDialog(context, setArchitectureInCodeGenerationDialog.Architecture),
            Message.SetCPrefixInCodeGenerationDialog setCPrefixInCodeGenerationDialog => CodeGenerationDialogStateActions.SetCPrefixInCodeGenerationDialog(context, setCPrefixInCodeGenerationDialog.CPrefix),
            Message.SetEthosUMemoryModeInCodeGenerationDialog setEthosUMemoryModeInCodeGenerationDialog => CodeGenerationDialogStateActions.SetEthosUMemoryModeInCodeGenerationDialog(context, setEthosUMemoryModeInCodeGenerationDialog.EthosUMemoryMode),
            Message.SetEthosUOptimizeInCodeGenerationDialog setEthosUOptimizeInCodeGenerationDialog => CodeGenerationDialogStateActions.SetEthosUOptimizeInCodeGenerationDialog(context, setEthosUOptimizeInCodeGenerationDialog.EthosUOptimize),
            Message.SetEthosUSystemConfigInCodeGenerationDialog setEthosUSystemConfigInCodeGenerationDialog => CodeGenerationDialogStateActions.SetEthosUSystemConfigInCodeGenerationDialog(context, setEthosUSystemConfigInCodeGenerationDialog.EthosUSystemConfig),
            Message.SetEthosUTensorAllocatorInCodeGenerationDialog setEthosUTensorAllocatorInCodeGenerationDialog => CodeGenerationDialogStateActions.SetEthosUTensorAllocatorInCodeGenerationDialog(context, setEthosUTensorAllocatorInCodeGenerationDialog.EthosUTensorAllocator),
            Message.SetInputNodeIdInCodeGenerationDialog setInputNodeIdInCodeGenerationDialog => CodeGenerationDialogStateActions.SetInputNodeIdInCodeGenerationDialog(context, setInputNodeIdInCodeGenerationDialog.InputNodeId),
            Message.SetMaxBlockDependencyInCodeGenerationDialog setMaxBlockDependencyInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMaxBlockDependencyInCodeGenerationDialog(context, setMaxBlockDependencyInCodeGenerationDialog.MaxBlockDependency),
            Message.SetMetaWareOptionsBatchSizeInCodeGenerationDialog setMetaWareOptionsBatchSizeInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMetaWareOptionsBatchSizeInCodeGenerationDialog(context, setMetaWareOptionsBatchSizeInCodeGenerationDialog.BatchSize),
            Message.SetMetaWareOptionsClustersInCodeGenerationDialog setMetaWareOptionsClustersInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMetaWareOptionsClustersInCodeGenerationDialog(context, setMetaWareOptionsClustersInCodeGenerationDialog.Clusters),
            Message.SetMetaWareOptionsReGenerateDataInCodeGenerationDialog setMetaWareOptionsReGenerateDataInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMetaWareOptionsReGenerateDataInCodeGenerationDialog(context, setMetaWareOptionsReGenerateDataInCodeGenerationDialog.ReGenerateData),
            Message.SetMetaWareOptionsSampleCountInCodeGenerationDialog setMetaWareOptionsSampleCountInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMetaWareOptionsSampleCountInCodeGenerationDialog(context, setMetaWareOptionsSampleCountInCodeGenerationDialog.SampleCount),
            Message.SetMetaWareOptionsVBufSizeInCodeGenerationDialog setMetaWareOptionsVBufSizeInCodeGenerationDialog => CodeGenerationDialogStateActions.SetMetaWareOptionsVBufSizeInCodeGenerationDialog(context, setMetaWareOptionsVBufSizeInCodeGenerationDialog.VBufferSize),
            Message.SetOutputDirectoryInCodeGenerationDialog setOutputDirectoryInCodeGenerationDialog => CodeGenerationDialogStateActions.SetOutputDirectoryInCodeGenerationDialog(context, setOutputDirectoryInCodeGenerationDialog.OutputDirectory),
            Message.SetOutputFileNameInCodeGenerationDialog setOutputFileNameInCodeGenerationDialog => CodeGenerationDialogStateActions.SetOutputFileNameInCodeGenerationDialog(context, setOutputFileNameInCodeGenerationDialog.OutputFileName),
            Message.SetOutputNodeIdInCodeGenerationDialog setOutputNodeIdInCodeGenerationDialog => CodeGenerationDialogStateActions.SetOutputNodeIdInCodeGenerationDialog(context, setOutputNodeIdInCodeGenerationDialog.OutputNodeId),
            Message.SetRecursionLimitInCodeGenerationDialog setRecursionLimitInCodeGenerationDialog => CodeGenerationDialogStateActions.SetRecursionLimitInCodeGenerationDialog(context, setRecursionLimitInCodeGenerationDialog.RecursionLimit),
            Message.SetRelativeOutputDirectoryInCodeGenerationDialog setRelativeOutputDirectoryInCodeGenerationDialog => CodeGenerationDialogStateActions.SetRelativeOutputDirectoryInCodeGenerationDialog(context, setRelativeOutputDirectoryInCodeGenerationDialog.RelativeOutputDirectory),
            Message.SetSkipCleanupInCodeGenerationDialog setSkipCleanupInCodeGenerationDialog => CodeGenerationDialogStateActions.SetSkipCleanupInCodeGenerationDialog(context, setSkipCleanupInCodeGenerationDialog.SkipCleanup),
            Message.SetSparsityInCodeGenerationDialog setSparsityInCodeGenerationDialog => CodeGenerationDialogStateActions.SetSparsityInCodeGenerationDialog(context, setSparsityInCodeGenerationDialog.Sparsity),
            Message.SetTargetPlatformInCodeGenerationDialog setTargetPlatformInCodeGenerationDialog => CodeGenerationDialogStateActions.SetTargetPlatformInCodeGenerationDialog(context, setTargetPlatformInCodeGenerationDialog.TargetPlatform),
            Message.SetTfLiteMicroApiInCodeGenerationDialog setTfLiteMicroApiInCodeGenerationDialog => CodeGenerationDialogStateActions.SetTfLiteMicroApiInCodeGenerationDialog(context, setTfLiteMicroApiInCodeGenerationDialog.Api),
            Message.SetTimestampTrackingInCodeGenerationDialog setTimestampTrackingInCodeGenerationDialog => CodeGenerationDialogStateActions.SetTimestampTrackingInCodeGenerationDialog(context, setTimestampTrackingInCodeGenerationDialog.EnableTimestampTracking),
            Message.SetUseCmsisInCodeGenerationDialog setUseCmsisInCodeGenerationDialog => CodeGenerationDialogStateActions.SetUseCmsisInCodeGenerationDialog(context, setUseCmsisInCodeGenerationDialog.UseCmsis),

            // Compound unit document
            Message.AddConnectionToGraph addConnectionToGraph => CompoundUnitDocumentStateActions.AddConnectionToGraph(context, addConnectionToGraph.SourceConnectorId, addConnectionToGraph.TargetConnectorId),
            Message.AddDeviceNodeToGraph addDeviceNodeToGraph => CompoundUnitDocumentStateActions.AddDeviceNodeToGraph(context, addDeviceNodeToGraph.Template, addDeviceNodeToGraph.X, addDeviceNodeToGraph.Y),
            Message.AddInputNodeValueContractOneOfOption addInputNodeValueContractOneOfOption => CompoundUnitDocumentStateActions.AddInputNodeValueContractOneOfOption(context, addInputNodeValueContractOneOfOption.NodeId),
            Message.AddInputToAssertNode addInputToAssertNode => CompoundUnitDocumentStateActions.AddInputToAssertNode(context, addInputToAssertNode.NodeId),
            Message.AddInputToExpressionNode addInputToExpressionNode => CompoundUnitDocumentStateActions.AddInputToExpressionNode(context, addInputToExpressionNode.NodeId),
            Message.AddLibraryNodeToGraph addLibraryNodeToGraph => CompoundUnitDocumentStateActions.AddLibraryNodeToGraph(context, addLibraryNodeToGraph.Template, addLibraryNodeToGraph.X, addLibraryNodeToGraph.Y),
            Message.AddNodeCollectionToGraph addNodeCollectionToGraph => CompoundUnitDocumentStateActions.AddNodeCollectionToGraph(context, addNodeCollectionToGraph.DocumentId, addNodeCollectionToGraph.TemplateCollection, addNodeCollectionToGraph.X, addNodeCollectionToGraph.Y),
            Message.AddTestToAssertNode addTestToAssertNode => CompoundUnitDocumentStateActions.AddTestToAssertNode(context, addTestToAssertNode.NodeId),
            Message.ClearConnectorValueOverride clearConnectorValueOverride => CompoundUnitDocumentStateActions.ClearConnectorValueOverride(context, clearConnectorValueOverride.ConnectorId),
            Message.CopySelectedGraphItems _ => CompoundUnitDocumentStateActions.CopySelectedGraphItems(context),
            Message.CutSelectedGraphItems _ => CompoundUnitDocumentStateActions.CutSelectedGraphItems(context),
            Message.DeleteSelectedGraphElements _ => CompoundUnitDocumentStateActions.DeleteSelectedGraphElements(context),
            Message.DeselectAllGraphElements _ => CompoundUnitDocumentStateActions.DeselectAllGraphElements(context),
            Message.DeselectGraphElements deselectGraphElements => CompoundUnitDocumentStateActions.DeselectGraphElements(context, deselectGraphElements.NodeIds, deselectGraphElements.ConnectionIds),
            Message.ExecuteGraph _ => CompoundUnitDocumentStateActions.ExecuteGraph(context),
            Message.ExecuteGraphRemote _ => CompoundUnitDocumentStateActions.ExecuteGraphRemote(context),
            Message.ExecuteNodeContextMenuCommand executeNodeContextMenuCommand => CompoundUnitDocumentStateActions.ExecuteNodeContextMenuCommand(context, executeNodeContextMenuCommand.NodeId, executeNodeContextMenuCommand.Command),
            Message.FocusNode focusNode => CompoundUnitDocumentStateActions.FocusNode(context, focusNode.NodeId),
            Message.GenerateSourceCode _ => CompoundUnitDocumentStateActions.GenerateSourceCode(context),
            Message.InspectGraphCode _ => CompoundUnitDocumentStateActions.InspectGraphCode(context),
            Message.LayoutGraph _ => CompoundUnitDocumentStateActions.LayoutGraph(context),
            Message.LoadH5FileToGraph loadH5FileToGraph => CompoundUnitDocumentStateActions.LoadH5FileToGraph(context, loadH5FileToGraph.FilePath, loadH5FileToGraph.X, loadH5FileToGraph.Y),
            Message.MoveSelectedGraphNodes moveSelectedGraphNodes => CompoundUnitDocumentStateActions.MoveSelectedGraphNodes(context, moveSelectedGraphNodes.DeltaX, moveSelectedGraphNodes.DeltaY),
            Message.NavigateToNodePath navigateToNodePath => CompoundUnitDocumentStateActions.NavigateToNodePath(context, navigateToNodePath.LinkedNodePath),
            Message.OnDeserializePastedGraphDataFailed onGraphDataPastFailed => CompoundUnitDocumentStateActions.OnDeserializePastedGraphDataFailed(context, onGraphDataPastFailed.DocumentId, onGraphDataPastFailed.Exception),
            Message.OnDeserializePastedGraphDataSucceeded onGraphClipboardDataDeserialized => CompoundUnitDocumentStateActions.OnDeserializePastedGraphDataSucceeded(context, onGraphClipboardDataDeserialized.DocumentId, onGraphClipboardDataDeserialized.GraphClipboardData, onGraphClipboardDataDeserialized.Position),
            Message.OnGraphLayoutCompleted onGraphLayoutCompleted => CompoundUnitDocumentStateActions.OnGraphLayoutCompleted(context, onGraphLayoutCompleted.DocumentId, onGraphLayoutCompleted.NewPositions),
            Message.OnLoadH5FileFailed onLoadH5FileFailed => CompoundUnitDocumentStateActions.OnLoadH5FileFailed(context, onLoadH5FileFailed.Exception),
            Message.OnLoadH5FileSucceeded onLoadH5FileSucceeded => CompoundUnitDocumentStateActions.OnLoadH5FileSucceeded(context, onLoadH5FileSucceeded.DocumentId, onLoadH5FileSucceeded.TemplateCollection, onLoadH5FileSucceeded.X, onLoadH5FileSucceeded.Y),
            Message.OnReloadModifiedUnitFileDialogCancel onReloadModifiedUnitFileDialogCancel => CompoundUnitDocumentStateActions.OnReloadModifiedUnitFileDialogCancel(context, onReloadModifiedUnitFileDialogCancel.ProjectId, onReloadModifiedUnitFileDialogCancel.DocumentId),
            Message.OnReloadModifiedUnitFileDialogOk onReloadModifiedUnitFileDialogOk => CompoundUnitDocumentStateActions.OnReloadModifiedUnitFileDialogOk(context, onReloadModifiedUnitFileDialogOk.ProjectId, onReloadModifiedUnitFileDialogOk.DocumentId, onReloadModifiedUnitFileDialogOk.OverwriteAllFiles),
            Message.OnSaveUnitDocumentFailed onSaveUnitDocumentFailed => CompoundUnitDocumentStateActions.OnSaveUnitDocumentFailed(context, onSaveUnitDocumentFailed.DocumentId, onSaveUnitDocumentFailed.Exception),
            Message.OnSaveUnitDocumentSucceeded onSaveUnitDocumentSucceeded => CompoundUnitDocumentStateActions.OnSaveUnitDocumentSucceeded(context, onSaveUnitDocumentSucceeded.DocumentId),
            Message.OnSerializeCopiedGraphDataFailed onSerializeCopiedGraphDataFailed => CompoundUnitDocumentStateActions.OnSerializeCopiedGraphDataFailed(context, onSerializeCopiedGraphDataFailed.DocumentId, onSerializeCopiedGraphDataFailed.Exception),
            Message.OnSerializeCopiedGraphDataSucceeded onSerializeCopiedGraphDataSucceeded => CompoundUnitDocumentStateActions.OnSerializeCopiedGraphDataSucceeded(context, onSerializeCopiedGraphDataSucceeded.DocumentId, onSerializeCopiedGraphDataSucceeded.Xml),
            Message.OnSerializeCutGraphDataFailed onSerializeCutGraphDataFailed => CompoundUnitDocumentStateActions.OnSerializeCutGraphDataFailed(context, onSerializeCutGraphDataFailed.DocumentId, onSerializeCutGraphDataFailed.Exception),
            Message.OnSerializeCutGraphDataSucceeded onSerializeCutGraphDataSucceeded => CompoundUnitDocumentStateActions.OnSerializeCutGraphDataSucceeded(context, onSerializeCutGraphDataSucceeded.DocumentId, onSerializeCutGraphDataSucceeded.Xml, onSerializeCutGraphDataSucceeded.CutData),
            Message.OpenGraphNode openGraphNode => CompoundUnitDocumentStateActions.OpenGraphNode(context, openGraphNode.NodeId),
            Message.OverrideSelectedNodesConnectorVisibility overrideSelectedNodesConnectorVisibility => CompoundUnitDocumentStateActions.OverrideSelectedNodesConnectorVisibility(context, overrideSelectedNodesConnectorVisibility.IsVisible),
            Message.PanGraph panGraph => CompoundUnitDocumentStateActions.PanGraph(context, panGraph.DeltaX, panGraph.DeltaY),
            Message.PasteGraphItems pasteGraphItems => CompoundUnitDocumentStateActions.PasteGraphItems(context, pasteGraphItems.Xml, pasteGraphItems.Position),
            Message.PreProcessData _ => CompoundUnitDocumentStateActions.PreProcessData(context),
            Message.RemoveInputFromAssertNode removeInputFromAssertNode => CompoundUnitDocumentStateActions.RemoveInputFromAssertNode(context, removeInputFromAssertNode.NodeId, removeInputFromAssertNode.ParameterId),
            Message.RemoveInputFromExpressionNode removeInputFromExpressionNode => CompoundUnitDocumentStateActions.RemoveInputFromExpressionNode(context, removeInputFromExpressionNode.NodeId, removeInputFromExpressionNode.ParameterId),
            Message.RemoveInputNodeValueContractOneOfOption removeInputNodeValueContractOneOfOption => CompoundUnitDocumentStateActions.RemoveInputNodeValueContractOneOfOption(context, removeInputNodeValueContractOneOfOption.NodeId, removeInputNodeValueContractOneOfOption.Index),
            Message.RemoveInvalidValueOverridesForSelectedNodes _ => CompoundUnitDocumentStateActions.RemoveInvalidValueOverridesForSelectedNodes(context),
            Message.RemoveTestFromAssertNode removeTestFromAssertNode => CompoundUnitDocumentStateActions.RemoveTestFromAssertNode(context, removeTestFromAssertNode.NodeId, removeTestFromAssertNode.TestId),
            Message.ResetShowConnectorOverrides _ => CompoundUnitDocumentStateActions.ResetShowConnectorOverrides(context),
            Message.SaveCompoundUnit saveCompoundUnit => CompoundUnitDocumentStateActions.SaveCompoundUnit(context, saveCompoundUnit.DocumentId),
            Message.SelectGraphElements selectGraphElements => CompoundUnitDocumentStateActions.SelectGraphElements(context, selectGraphElements.NodeIds, selectGraphElements.ConnectionIds),
            Message.SetActiveDocumentImageCollectionCameraSettings setActiveDocumentImageCollectionCameraSettings => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionCameraSettings(context, setActiveDocumentImageCollectionCameraSettings.Settings, setActiveDocumentImageCollectionCameraSettings.NodeId, setActiveDocumentImageCollectionCameraSettings.UpdateImageCollectionDocuments),
            Message.SetActiveDocumentImageCollectionNodCameraBurstMode setActiveDocumentImageCollectionImageCollectionNodCameraBurstMode => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionNodCameraBurstMode(context, setActiveDocumentImageCollectionImageCollectionNodCameraBurstMode.NodeId, setActiveDocumentImageCollectionImageCollectionNodCameraBurstMode.BurstMode, setActiveDocumentImageCollectionImageCollectionNodCameraBurstMode.UpdateImageCollectionDocuments),
            Message.SetActiveDocumentImageCollectionNodeFileNameTemplate setActiveDocumentImageCollectionNodeFileNameTemplate => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionNodeFileNameTemplate(context, setActiveDocumentImageCollectionNodeFileNameTemplate.NodeId, setActiveDocumentImageCollectionNodeFileNameTemplate.FileNameTemplate, setActiveDocumentImageCollectionNodeFileNameTemplate.UpdateImageCollectionDocuments),
            Message.SetActiveDocumentImageCollectionNodeFileType setActiveDocumentImageCollectionNodeFileType => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionNodeFileType(context, setActiveDocumentImageCollectionNodeFileType.NodeId, setActiveDocumentImageCollectionNodeFileType.FileType, setActiveDocumentImageCollectionNodeFileType.UpdateImageCollectionDocuments),
            Message.SetActiveDocumentImageCollectionNodeParentFolder setActiveDocumentImageCollectionNodeParentFolder => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionNodeParentFolder(context, setActiveDocumentImageCollectionNodeParentFolder.NodeId, setActiveDocumentImageCollectionNodeParentFolder.Path, setActiveDocumentImageCollectionNodeParentFolder.UpdateImageCollectionDocuments),
            Message.SetActiveDocumentImageCollectionSelectedCamera setActiveDocumentImageCollectionSelectedCamera => CompoundUnitDocumentStateActions.SetActiveDocumentImageCollectionSelectedCamera(context, setActiveDocumentImageCollectionSelectedCamera.CameraId, setActiveDocumentImageCollectionSelectedCamera.NodeId, setActiveDocumentImageCollectionSelectedCamera.UpdateImageCollectionDocuments),
            Message.SetApiInputNodeDescription setApiInputNodeDescription => CompoundUnitDocumentStateActions.SetApiInputNodeDescription(context, setApiInputNodeDescription.NodeId, setApiInputNodeDescription.Description),
            Message.SetApiInputNodeFrequency setApiInputNodeFrequency => CompoundUnitDocumentStateActions.SetApiInputNodeFrequency(context, setApiInputNodeFrequency.NodeId, setApiInputNodeFrequency.Frequency),
            Message.SetApiInputNodeParameterName setApiInputNodeParameterName => CompoundUnitDocumentStateActions.SetApiInputNodeParameterName(context, setApiInputNodeParameterName.NodeId, setApiInputNodeParameterName.Name),
            Message.SetApiInputNodeShape setApiInputNodeShape => CompoundUnitDocumentStateActions.SetApiInputNodeShape(context, setApiInputNodeShape.NodeId, setApiInputNodeShape.Shape),
            Message.SetApiInputNodeValueType setApiInputNodeValueType => CompoundUnitDocumentStateActions.SetApiInputNodeValueType(context, setApiInputNodeValueType.NodeId, setApiInputNodeValueType.Type),
            Message.SetApiOutputNodeDescription setApiOutputNodeDescription => CompoundUnitDocumentStateActions.SetApiOutputNodeDescription(context, setApiOutputNodeDescription.NodeId, setApiOutputNodeDescription.Description),
            Message.SetApiOutputNodeParameterName setApiOutputNodeParameterName => CompoundUnitDocumentStateActions.SetApiOutputNodeParameterName(context, setApiOutputNodeParameterName.NodeId, setApiOutputNodeParameterName.Name),
            Message.SetAssertNodeErrorMessage setAssertNodeErrorMessage => CompoundUnitDocumentStateActions.SetAssertNodeErrorMessage(context, setAssertNodeErrorMessage.NodeId, setAssertNodeErrorMessage.TestId, setAssertNodeErrorMessage.ErrorMessage),
            Message.SetAssertNodeExpressionText setAssertNodeExpressionText => CompoundUnitDocumentStateActions.SetAssertNodeExpressionText(context, setAssertNodeExpressionText.NodeId, setAssertNodeExpressionText.TestId, setAssertNodeExpressionText.ExpressionText),
            Message.SetCompoundUnitDocumentImageCollectionCameraSettings setCompoundUnitDocumentImageCollectionCameraSettings => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionCameraSettings(context, setCompoundUnitDocumentImageCollectionCameraSettings.DocumentId, setCompoundUnitDocumentImageCollectionCameraSettings.NodeId, setCompoundUnitDocumentImageCollectionCameraSettings.Settings, setCompoundUnitDocumentImageCollectionCameraSettings.UpdateImageCollectionDocuments),
            Message.SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode setCompoundUnitDocumentImageCollectionNodeCameraBurstMode => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(context, setCompoundUnitDocumentImageCollectionNodeCameraBurstMode.DocumentId, setCompoundUnitDocumentImageCollectionNodeCameraBurstMode.NodeId, setCompoundUnitDocumentImageCollectionNodeCameraBurstMode.BurstMode, setCompoundUnitDocumentImageCollectionNodeCameraBurstMode.UpdateImageCollectionDocuments),
            Message.SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate setCompoundUnitDocumentImageCollectionNodeFileNameTemplate => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate(context, setCompoundUnitDocumentImageCollectionNodeFileNameTemplate.DocumentId, setCompoundUnitDocumentImageCollectionNodeFileNameTemplate.NodeId, setCompoundUnitDocumentImageCollectionNodeFileNameTemplate.FileNameTemplate, setCompoundUnitDocumentImageCollectionNodeFileNameTemplate.UpdateImageCollectionDocuments),
            Message.SetCompoundUnitDocumentImageCollectionNodeFileType setCompoundUnitDocumentImageCollectionNodeFileType => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionNodeFileType(context, setCompoundUnitDocumentImageCollectionNodeFileType.DocumentId, setCompoundUnitDocumentImageCollectionNodeFileType.NodeId, setCompoundUnitDocumentImageCollectionNodeFileType.FileType, setCompoundUnitDocumentImageCollectionNodeFileType.UpdateImageCollectionDocuments),
            Message.SetCompoundUnitDocumentImageCollectionNodeParentFolder setCompoundUnitDocumentImageCollectionNodeParentFolder => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionNodeParentFolder(context, setCompoundUnitDocumentImageCollectionNodeParentFolder.DocumentId, setCompoundUnitDocumentImageCollectionNodeParentFolder.NodeId, setCompoundUnitDocumentImageCollectionNodeParentFolder.Path, setCompoundUnitDocumentImageCollectionNodeParentFolder.UpdateImageCollectionDocuments),
            Message.SetCompoundUnitDocumentImageCollectionSelectedCamera setCompoundUnitDocumentImageCollectionSelectedCamera => CompoundUnitDocumentStateActions.SetCompoundUnitDocumentImageCollectionSelectedCamera(context, setCompoundUnitDocumentImageCollectionSelectedCamera.DocumentId, setCompoundUnitDocumentImageCollectionSelectedCamera.NodeId, setCompoundUnitDocumentImageCollectionSelectedCamera.CameraId, setCompoundUnitDocumentImageCollectionSelectedCamera.UpdateImageCollectionDocuments),
            Message.SetConnectorBoolValue setConnectorBoolValue => CompoundUnitDocumentStateActions.SetConnectorBoolValue(context, setConnectorBoolValue.ConnectorId, setConnectorBoolValue.Value),
            Message.SetConnectorDirectoryReferenceValue setConnectorDirectoryReferenceValue => CompoundUnitDocumentStateActions.SetConnectorDirectoryReferenceValue(context, setConnectorDirectoryReferenceValue.ConnectorId, setConnectorDirectoryReferenceValue.Value),
            Message.SetConnectorDoubleValue setConnectorDoubleValue => CompoundUnitDocumentStateActions.SetConnectorDoubleValue(context, setConnectorDoubleValue.ConnectorId, setConnectorDoubleValue.Value),
            Message.SetConnectorFileReferenceValue setConnectorFileReferenceValue => CompoundUnitDocumentStateActions.SetConnectorFileReferenceValue(context, setConnectorFileReferenceValue.ConnectorId, setConnectorFileReferenceValue.Value),
            Message.SetConnectorIntValue setConnectorIntValue => CompoundUnitDocumentStateActions.SetConnectorIntValue(context, setConnectorIntValue.ConnectorId, setConnectorIntValue.Value),
            Message.SetConnectorRegularizerL1Value setConnectorRegularizerL1Value => CompoundUnitDocumentStateActions.SetConnectorRegularizerL1Value(context, setConnectorRegularizerL1Value.ConnectorId, setConnectorRegularizerL1Value.Value),
            Message.SetConnectorRegularizerL2Value setConnectorRegularizerL2Value => CompoundUnitDocumentStateActions.SetConnectorRegularizerL2Value(context, setConnectorRegularizerL2Value.ConnectorId, setConnectorRegularizerL2Value.Value),
            Message.SetConnectorShapeValue setConnectorShapeValue => CompoundUnitDocumentStateActions.SetConnectorShapeValue(context, setConnectorShapeValue.ConnectorId, setConnectorShapeValue.Value),
            Message.SetConnectorStringValue setConnectorStringValue => CompoundUnitDocumentStateActions.SetConnectorStringValue(context, setConnectorStringValue.ConnectorId, setConnectorStringValue.Value),
            Message.SetEditableConnectorName setEditableConnectorName => CompoundUnitDocumentStateActions.SetEditableConnectorName(context, setEditableConnectorName.NodeId, setEditableConnectorName.ParameterId, setEditableConnectorName.Name),
            Message.SetEditableConnectorValueType setEditableConnectorValueType => CompoundUnitDocumentStateActions.SetEditableConnectorValueType(context, setEditableConnectorValueType.NodeId, setEditableConnectorValueType.ParameterId, setEditableConnectorValueType.ValueType),
            Message.SetExpressionNodeExpressionText setExpressionNodeExpressionText => CompoundUnitDocumentStateActions.SetExpressionNodeExpressionText(context, setExpressionNodeExpressionText.NodeId, setExpressionNodeExpressionText.ExpressionText),
            Message.SetInputNodeValueContract setInputNodeValueContract => CompoundUnitDocumentStateActions.SetInputNodeValueContract(context, setInputNodeValueContract.NodeId, setInputNodeValueContract.Contract),
            Message.SetInputNodeValueContractOneOfOptionName setInputNodeValueContractOneOfOptionName => CompoundUnitDocumentStateActions.SetInputNodeValueContractOneOfOptionName(context, setInputNodeValueContractOneOfOptionName.NodeId, setInputNodeValueContractOneOfOptionName.Index, setInputNodeValueContractOneOfOptionName.NewName),
            Message.SetInputNodeValueContractOneOfOptionValue setInputNodeValueContractOneOfOptionValue => CompoundUnitDocumentStateActions.SetInputNodeValueContractOneOfOptionValue(context, setInputNodeValueContractOneOfOptionValue.NodeId, setInputNodeValueContractOneOfOptionValue.Index, setInputNodeValueContractOneOfOptionValue.Value),
            Message.SetKernelNodeResourceName setKernelNodeResourceName => CompoundUnitDocumentStateActions.SetKernelNodeResourceName(context, setKernelNodeResourceName.NodeId, setKernelNodeResourceName.ResourceName),
            Message.SetLabelNodeHeight setLabelNodeHeight => CompoundUnitDocumentStateActions.SetLabelNodeHeight(context, setLabelNodeHeight.NodeId, setLabelNodeHeight.Height),
            Message.SetLabelNodeLabelText setLabelNodeLabelText => CompoundUnitDocumentStateActions.SetLabelNodeLabelText(context, setLabelNodeLabelText.NodeId, setLabelNodeLabelText.LabelText),
            Message.SetLabelNodeWidth setLabelNodeWidth => CompoundUnitDocumentStateActions.SetLabelNodeWidth(context, setLabelNodeWidth.NodeId, setLabelNodeWidth.Width),
            Message.SetNodeIsEnabled setNodeIsEnabled => CompoundUnitDocumentStateActions.SetNodeIsEnabled(context, setNodeIsEnabled.NodeId, setNodeIsEnabled.IsEnabled),
            Message.SetNodeUserName setNodeUserName => CompoundUnitDocumentStateActions.SetNodeUserName(context, setNodeUserName.NodeId, setNodeUserName.UserName),
            Message.SetParameterInputNodeDescription setParameterInputNodeDescription => CompoundUnitDocumentStateActions.SetParameterInputNodeDescription(context, setParameterInputNodeDescription.NodeId, setParameterInputNodeDescription.Description),
            Message.SetParameterOutputNodeDescription setParameterOutputNodeDescription => CompoundUnitDocumentStateActions.SetParameterOutputNodeDescription(context, setParameterOutputNodeDescription.NodeId, setParameterOutputNodeDescription.Description),
            Message.SetSelectedNodesIsEnabled setSelectedNodesIsEnabled => CompoundUnitDocumentStateActions.SetSelectedNodesIsEnabled(context, setSelectedNodesIsEnabled.Enabled),
            Message.SetSelectedPath setSelectedPath => CompoundUnitDocumentStateActions.SetSelectedPath(context, setSelectedPath.LinkedNodePath),
            Message.SetShowConnectionValues setShowConnectionValues => CompoundUnitDocumentStateActions.SetShowConnectionValues(context, setShowConnectionValues.IsVisible),
            Message.UnwrapNode unwrapNode => CompoundUnitDocumentStateActions.UnwrapNode(context, unwrapNode.NodeId),
            Message.UpdateConstantNodeType updateConstantNodeType => CompoundUnitDocumentStateActions.UpdateConstantNodeType(context, updateConstantNodeType.NodeId, updateConstantNodeType.NewType),
            Message.UpdateConstantNodeValue updateConstantNodeValue => CompoundUnitDocumentStateActions.UpdateConstantNodeValue(context, updateConstantNodeValue.NodeId, updateConstantNodeValue.Value),
            Message.ZoomGraphAroundPoint zoomGraphAroundPoint => CompoundUnitDocumentStateActions.ZoomGraphAroundPoint(context, zoomGraphAroundPoint.X, zoomGraphAroundPoint.Y, zoomGraphAroundPoint.Delta),

            // Document
            Message.CloseDocument closeDocument => DocumentActions.CloseDocument(context, closeDocument.DocumentId),
            Message.SetActiveDocumentId setActiveDocumentId => DocumentActions.SetActiveDocumentId(context, setActiveDocumentId.DocumentId),
            Message.SetViperSessionDocumentIsPreviewTab setViperSessionDocumentIsPreviewTab => DocumentActions.SetViperSessionDocumentIsPreviewTab(context, setViperSessionDocumentIsPreviewTab.DocumentId, setViperSessionDocumentIsPreviewTab.IsPreviewTab),

            // Event
            Message.WriteToOutputWindow writeToOutputWindow => EventActions.WriteToOutputWindow(context, writeToOutputWindow.Message, writeToOutputWindow.IsError),

            // Execute remote dialog state
            Message.CancelInExecuteRemoteDialog _ => ExecuteRemoteDialogStateActions.CancelInExecuteRemoteDialog(context),
            Message.ResetCommandLineInExecuteRemoteDialog _ => ExecuteRemoteDialogStateActions.ResetCommandLineInExecuteRemoteDialog(context),
            Message.SaveServerInExecuteRemoteDialog saveServerInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SaveServerInExecuteRemoteDialog(context, saveServerInExecuteRemoteDialog.ZipFilePath),
            Message.SetCommandLineInExecuteRemoteDialog setCommandLineInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetCommandLineInExecuteRemoteDialog(context, setCommandLineInExecuteRemoteDialog.CommandLine),
            Message.SetDeployServerInExecuteRemoteDialog setDeployServerInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetDeployServerInExecuteRemoteDialog(context, setDeployServerInExecuteRemoteDialog.DeployServer),
            Message.SetFirstPortInExecuteRemoteDialog setFirstPortInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetFirstPortInExecuteRemoteDialog(context, setFirstPortInExecuteRemoteDialog.FirstPort),
            Message.SetHostInExecuteRemoteDialog setHostInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetHostInExecuteRemoteDialog(context, setHostInExecuteRemoteDialog.Host),
            Message.SetLocationInExecuteRemoteDialog setLocationInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetLocationInExecuteRemoteDialog(context, setLocationInExecuteRemoteDialog.Location),
            Message.SetUserInExecuteRemoteDialog setUserInExecuteRemoteDialog => ExecuteRemoteDialogStateActions.SetUserInExecuteRemoteDialog(context, setUserInExecuteRemoteDialog.User),
            Message.StartInExecuteRemoteDialog _ => ExecuteRemoteDialogStateActions.StartInExecuteRemoteDialog(context),

            // Image collection
            Message.LoadImageCollectionNode loadImageCollectionNode => ImageCollectionActions.LoadImageCollectionNode(context, loadImageCollectionNode.DocumentId),
            Message.OnDeleteImageSessionsFailed onDeleteImageSessionsFailed => ImageCollectionActions.OnDeleteImageSessionsFailed(context, onDeleteImageSessionsFailed.Exception),
            Message.OnDeleteImageSessionsSucceeded onDeleteImageSessionsSucceeded => ImageCollectionActions.OnDeleteImageSessionsSucceeded(context, onDeleteImageSessionsSucceeded.NodeId, onDeleteImageSessionsSucceeded.DocumentId),
            Message.OnLoadImageSessionsFailed onLoadImageSessionsFailed => ImageCollectionActions.OnLoadImageSessionsFailed(context, onLoadImageSessionsFailed.Exception),
            Message.OnLoadImageSessionsSucceeded onLoadImageSessionsSucceeded => ImageCollectionActions.OnLoadImageSessionsSucceeded(context, onLoadImageSessionsSucceeded.DocumentId, onLoadImageSessionsSucceeded.SessionFiles),
            Message.SetImageCollectionCameraBurstMode setImageCollectionCameraBurstMode => ImageCollectionActions.SetImageCollectionCameraBurstMode(context, setImageCollectionCameraBurstMode.Id, setImageCollectionCameraBurstMode.BurstMode, setImageCollectionCameraBurstMode.UpdateParentDocument),
            Message.SetImageCollectionDocumentCameraBurstMode setImageCollectionDocumentCameraBurstMode => ImageCollectionActions.SetImageCollectionDocumentCameraBurstMode(context, setImageCollectionDocumentCameraBurstMode.Id, setImageCollectionDocumentCameraBurstMode.BurstMode, setImageCollectionDocumentCameraBurstMode.UpdateParentDocument),
            Message.SetImageCollectionDocumentFileNameTemplate setImageCollectionDocumentFileNameTemplate => ImageCollectionActions.SetImageCollectionDocumentFileNameTemplate(context, setImageCollectionDocumentFileNameTemplate.Id, setImageCollectionDocumentFileNameTemplate.FileNameTemplate, setImageCollectionDocumentFileNameTemplate.UpdateParentDocument),
            Message.SetImageCollectionDocumentFileType setImageCollectionDocumentFileType => ImageCollectionActions.SetImageCollectionDocumentFileType(context, setImageCollectionDocumentFileType.Id, setImageCollectionDocumentFileType.FileType, setImageCollectionDocumentFileType.UpdateParentDocument),
            Message.SetImageCollectionDocumentTargetFolder setImageCollectionDocumentTargetFolder => ImageCollectionActions.SetImageCollectionDocumentTargetFolder(context, setImageCollectionDocumentTargetFolder.Id, setImageCollectionDocumentTargetFolder.Path, setImageCollectionDocumentTargetFolder.UpdateParentDocument),
            Message.SetImageCollectionNodeSelectedCamera setImageCollectionNodeSelectedCamera => ImageCollectionActions.SetImageCollectionNodeSelectedCamera(context, setImageCollectionNodeSelectedCamera.DocumentId, setImageCollectionNodeSelectedCamera.CameraId, setImageCollectionNodeSelectedCamera.UpdateParentDocument),
            Message.SetImageCollectionNodeSelectedCameraSettings setImageCollectionNodeSelectedCameraSettings => ImageCollectionActions.SetImageCollectionNodeSelectedCameraSettings(context, setImageCollectionNodeSelectedCameraSettings.DocumentId, setImageCollectionNodeSelectedCameraSettings.Settings, setImageCollectionNodeSelectedCameraSettings.UpdateParentDocument),

            // Native unit wizard dialog state
            Message.CancelInNativeUnitWizardDialog _ => NativeUnitWizardDialogStateActions.CancelInNativeUnitWizardDialog(context),
            Message.CreateInNativeUnitWizardDialog _ => NativeUnitWizardDialogStateActions.CreateInNativeUnitWizardDialog(context),
            Message.SetLocationInNativeUnitWizardDialog setLocationInNativeUnitWizardDialog => NativeUnitWizardDialogStateActions.SetLocationInNativeUnitWizardDialog(context, setLocationInNativeUnitWizardDialog.Location),
            Message.SetMainMethodNameInNativeUnitWizardDialog setMainMethodNameInNativeUnitWizardDialog => NativeUnitWizardDialogStateActions.SetMainMethodNameInNativeUnitWizardDialog(context, setMainMethodNameInNativeUnitWizardDialog.MainMethodName),
            Message.SetRelativeLocationInNativeUnitWizardDialog setRelativeLocationInNativeUnitWizardDialog => NativeUnitWizardDialogStateActions.SetRelativeLocationInNativeUnitWizardDialog(context, setRelativeLocationInNativeUnitWizardDialog.RelativeLocation),
            Message.SetUnitNameInNativeUnitWizardDialog setUnitNameInNativeUnitWizardDialog => NativeUnitWizardDialogStateActions.SetUnitNameInNativeUnitWizardDialog(context, setUnitNameInNativeUnitWizardDialog.UnitName),

            // Node explorer tool state
            Message.OpenNodeExplorerToolWindow _ => NodeExplorerToolActions.OpenNodeExplorerToolWindow(context),

            // Project
            Message.AssignNewUnitId assignNewUnitId => ProjectActions.AssignNewUnitId(context, assignNewUnitId.UnitFilePath, assignNewUnitId.NewGuid),
            Message.CreateCompoundUnitFile createCompoundUnitFile => ProjectActions.CreateCompoundUnitFile(context, createCompoundUnitFile.UnitFilePath, createCompoundUnitFile.NewGuid),
            Message.CreateNativeUnitFile createNativeUnitFile => ProjectActions.CreateNativeUnitFile(context, createNativeUnitFile.UnitFilePath),
            Message.EnsureProjectIsLoaded ensureProjectIsLoadedRequest => ProjectActions.EnsureProjectIsLoaded(context, ensureProjectIsLoadedRequest.ProjectFilePath),
            Message.LinkAllProjects _ => ProjectActions.LinkAllProjects(context),
            Message.LinkProject linkProject => ProjectActions.LinkProject(context, linkProject.ProjectId),
            Message.OnCreateNativeUnitFailed onCreateNativeUnitFileFailed => ProjectActions.OnCreateNativeUnitFailed(context, onCreateNativeUnitFileFailed.ProjectId, onCreateNativeUnitFileFailed.Exception),
            Message.OnCreateNativeUnitSucceeded onCreateNativeUnitFileSucceeded => ProjectActions.OnCreateNativeUnitSucceeded(context, onCreateNativeUnitFileSucceeded.ProjectId, onCreateNativeUnitFileSucceeded.UnitFilePath, onCreateNativeUnitFileSucceeded.Unit, onCreateNativeUnitFileSucceeded.HeaderFilePath, onCreateNativeUnitFileSucceeded.LastModified, onCreateNativeUnitFileSucceeded.Open),
            Message.OnLinkProjectFailed onLinkProjectFailed => ProjectActions.OnLinkProjectFailed(context, onLinkProjectFailed.ProjectId, onLinkProjectFailed.Exception),
            Message.OnLinkProjectSucceeded onLinkProjectSucceeded => ProjectActions.OnLinkProjectSucceeded(context, onLinkProjectSucceeded.ProjectId, onLinkProjectSucceeded.LinkResults),
            Message.OnLoadProjectUnitFailed onLoadProjectUnitFailed => ProjectActions.OnLoadProjectUnitFailed(context, onLoadProjectUnitFailed.ProjectId, onLoadProjectUnitFailed.UnitFilePath, onLoadProjectUnitFailed.Exception),
            Message.OnLoadProjectUnitSucceeded onLoadProjectUnitSucceeded => ProjectActions.OnLoadProjectUnitSucceeded(context, onLoadProjectUnitSucceeded.ProjectId, onLoadProjectUnitSucceeded.UnitFilePath, onLoadProjectUnitSucceeded.Unit, onLoadProjectUnitSucceeded.LastModified),
            Message.OnNewProjectCreated onNewProjectCreated => ProjectActions.OnNewProjectCreated(context, onNewProjectCreated.ProjectFilePath),
            Message.OnSaveNewUnitFailed onSaveNewUnitFailed => ProjectActions.OnSaveNewUnitFailed(context, onSaveNewUnitFailed.FilePath, onSaveNewUnitFailed.Exception),
            Message.OnSaveNewUnitSucceeded onSaveNewUnitSucceeded => ProjectActions.OnSaveNewUnitSucceeded(context, onSaveNewUnitSucceeded.ProjectId, onSaveNewUnitSucceeded.Unit, onSaveNewUnitSucceeded.FilePath, onSaveNewUnitSucceeded.LastModified, onSaveNewUnitSucceeded.Open),
            Message.OnSaveProjectDefinitionFailed onSaveProjectDefinitionFailed => ProjectActions.OnSaveProjectDefinitionFailed(context, onSaveProjectDefinitionFailed.ProjectFilePath, onSaveProjectDefinitionFailed.Exception),
            Message.OpenLibraryUnit openLibraryUnit => ProjectActions.OpenLibraryUnit(context, openLibraryUnit.ProjectFilePath, openLibraryUnit.UnitId),
            Message.OpenUnitFile openUnitFile => ProjectActions.OpenUnitFile(context, openUnitFile.UnitFilePath),
            Message.ReloadProject reloadProject => ProjectActions.ReloadProject(context, reloadProject.ProjectFilePath),
            Message.SelectBuiltInLibraryUnit selectBuiltInLibraryUnit => ProjectActions.SelectBuiltInLibraryUnit(context, selectBuiltInLibraryUnit.UnitId),
            Message.SelectLibraryUnit selectLibraryUnit => ProjectActions.SelectLibraryUnit(context, selectLibraryUnit.ProjectFilePath, selectLibraryUnit.UnitId),
            Message.SelectNodeExplorerBoard selectNodeExplorerBoard => ProjectActions.SelectNodeExplorerBoard(context, selectNodeExplorerBoard.BoardId),
            Message.SelectNodeExplorerDevice selectNodeExplorerDevice => ProjectActions.SelectNodeExplorerDevice(context, selectNodeExplorerDevice.BoardId, selectNodeExplorerDevice.DeviceId),
            Message.ShowProjectMessages showProjectMessages => ProjectActions.ShowProjectMessages(context, showProjectMessages.ProjectFilePath),
            Message.StartUnitSession startUnitSession => ProjectActions.StartUnitSession(context, startUnitSession.UnitFilePath),

            // Settings
            Message.SetDevelopmentFeaturesEnabled setDevelopmentFeaturesEnabled => SettingsActions.SetDevelopmentFeaturesEnabled(context, setDevelopmentFeaturesEnabled.Enabled),
            Message.SetExperimentalFeaturesEnabled setExperimentalFeaturesEnabled => SettingsActions.SetExperimentalFeaturesEnabled(context, setExperimentalFeaturesEnabled.Enabled),
            Message.SetGraphUxExecutionProfile setGraphUxExecutionProfile => SettingsActions.SetGraphUxExecutionProfile(context, setGraphUxExecutionProfile.GraphUxExecutionProfile),
            Message.SetShowDefaultConnectors setShowDefaultConnectors => SettingsActions.SetShowDefaultConnectors(context, setShowDefaultConnectors.ShowDefaultConnectors),

            // Load project task
            Message.OnLinkNewProjectFailed onLinkNewProjectFailed => LoadProjectTaskActions.OnLinkNewProjectFailed(context, onLinkNewProjectFailed.TaskId, onLinkNewProjectFailed.Exception),
            Message.OnLinkNewProjectSucceeded onLinkNewProjectSucceeded => LoadProjectTaskActions.OnLinkNewProjectSucceeded(context, onLinkNewProjectSucceeded.TaskId, onLinkNewProjectSucceeded.LinkResults),
            Message.OnLoadProjectFailed onLoadProjectFailed => LoadProjectTaskActions.OnLoadProjectFailed(context, onLoadProjectFailed.TaskId, onLoadProjectFailed.Exception),
            Message.OnLoadProjectSucceeded onLoadProjectSucceeded => LoadProjectTaskActions.OnLoadProjectSucceeded(context, onLoadProjectSucceeded.TaskId, onLoadProjectSucceeded.LoadResult),
            Message.OnLoadUnitLibrariesFailed onLoadUnitLibrariesFailed => LoadProjectTaskActions.OnLoadUnitLibrariesFailed(context, onLoadUnitLibrariesFailed.TaskId, onLoadUnitLibrariesFailed.Exception),
            Message.OnLoadUnitLibrariesSucceeded onLoadUnitLibrariesSucceeded => LoadProjectTaskActions.OnLoadUnitLibrariesSucceeded(context, onLoadUnitLibrariesSucceeded.TaskId, onLoadUnitLibrariesSucceeded.LoadedUnitLibraries),

            // Tool
            Message.CloseTool closeTool => ToolActions.CloseTool(context, closeTool.ToolId),

            // Tool service
            Message.OnLoadBuiltInUnitLibrariesSucceeded builtIn => ToolActions.OnLoadBuiltInUnitLibrariesSucceeded(context, builtIn.TaskId, builtIn.LoadedUnitLibraries),

            // Unit UI extensibility
            Message.ExecuteTransaction executeTransaction => UnitUiExtensibilityActions.ExecuteTransaction(context, executeTransaction.Messages),
            Message.OnExecuteUiCommandFailed onExecuteUiCommandFailed => UnitUiExtensibilityActions.OnExecuteUiCommandFailed(context, onExecuteUiCommandFailed.ProjectId, onExecuteUiCommandFailed.OwnerUnitId, onExecuteUiCommandFailed.NodeId, onExecuteUiCommandFailed.UiCommand, onExecuteUiCommandFailed.Exception),
            Message.OnExecuteUiCommandSucceeded onExecuteUiCommandSucceeded => UnitUiExtensibilityActions.OnExecuteUiCommandSucceeded(context, onExecuteUiCommandSucceeded.ProjectId, onExecuteUiCommandSucceeded.OwnerUnitId, onExecuteUiCommandSucceeded.NodeId, onExecuteUiCommandSucceeded.UiCommand),
            Message.OnUnitUiTransactionRecordingFailed onUnitUiTransactionRecordingFailed => UnitUiExtensibilityActions.OnUnitUiTransactionRecordingFailed(context, onUnitUiTransactionRecordingFailed.ProjectId, onUnitUiTransactionRecordingFailed.OwnerUnitId, onUnitUiTransactionRecordingFailed.NodeId, onUnitUiTransactionRecordingFailed.Exception),
            Message.OnUpdateUnitUiFailed onUpdateUnitUiFailed => UnitUiExtensibilityActions.OnUpdateUnitUiFailed(context, onUpdateUnitUiFailed.ProjectId, onUpdateUnitUiFailed.Exception),
            Message.OnUpdateUnitUiSucceeded onUpdateUnitUiSucceeded => UnitUiExtensibilityActions.OnUpdateUnitUiSucceeded(context, onUpdateUnitUiSucceeded.ProjectId, onUpdateUnitUiSucceeded.ExecutableNodeUiCommands),
            Message.UnitUiOpenDocumentFile unitUiOpenDocumentFile => UnitUiExtensibilityActions.UnitUiOpenDocumentFile(context, unitUiOpenDocumentFile.FilePath),
            Message.UnitUiOverrideNodeInputParameterContract unitUiOverrideNodeInputParameterContract => UnitUiExtensibilityActions.UnitUiOverrideNodeInputParameterContract(context, unitUiOverrideNodeInputParameterContract.ProjectId, unitUiOverrideNodeInputParameterContract.OwnerUnitId, unitUiOverrideNodeInputParameterContract.NodeId, unitUiOverrideNodeInputParameterContract.ParameterId, unitUiOverrideNodeInputParameterContract.Contract),
            Message.UnitUiSaveNewUnitFile unitUiSaveNewUnitFile => UnitUiExtensibilityActions.UnitUiSaveNewUnitFile(context, unitUiSaveNewUnitFile.ProjectId, unitUiSaveNewUnitFile.Unit, unitUiSaveNewUnitFile.FilePath),
            Message.UnitUiSetOptionValue unitUiSetOptionValue => UnitUiExtensibilityActions.UnitUiSetOptionValue(context, unitUiSetOptionValue.ProjectId, unitUiSetOptionValue.OwnerUnitId, unitUiSetOptionValue.NodeId, unitUiSetOptionValue.ParameterId, unitUiSetOptionValue.Value),
            Message.UnitUiUpdateCompoundUnit unitUiUpdateCompoundUnit => UnitUiExtensibilityActions.UnitUiUpdateCompoundUnit(context, unitUiUpdateCompoundUnit.ProjectId, unitUiUpdateCompoundUnit.Unit),

            // Workspace
            Message.OnDirectoryDeleted onDirectoryDeleted => WorkspaceActions.OnDirectoryDeleted(context, onDirectoryDeleted.DirectoryPath),
            Message.OnDirectoryRenamed onDirectoryRenamed => WorkspaceActions.OnDirectoryRenamed(context, onDirectoryRenamed.NewDirectoryPath, onDirectoryRenamed.OldDirectoryPath),
            Message.OnLoadProjectDefinitionFailed onLoadProjectDefinitionFailed => WorkspaceActions.OnLoadProjectDefinitionFailed(context, onLoadProjectDefinitionFailed.ProjectId, onLoadProjectDefinitionFailed.Exception),
            Message.OnLoadProjectDefinitionSucceeded onLoadProjectDefinitionSucceeded => WorkspaceActions.OnLoadProjectDefinitionSucceeded(context, onLoadProjectDefinitionSucceeded.ProjectId, onLoadProjectDefinitionSucceeded.ProjectDefinition),
            Message.OnProjectFileCreated onProjectFileCreated => WorkspaceActions.OnProjectFileCreated(context, onProjectFileCreated.ProjectFilePath),
            Message.OnProjectFileDeleted onProjectFileDeleted => WorkspaceActions.OnProjectFileDeleted(context, onProjectFileDeleted.ProjectFilePath),
            Message.OnProjectFileModified onProjectFileModified => WorkspaceActions.OnProjectFileModified(context, onProjectFileModified.ProjectFilePath),
            Message.OnProjectFileRenamed onProjectFileRenamed => WorkspaceActions.OnProjectFileRenamed(context, onProjectFileRenamed.NewFilePath, onProjectFileRenamed.OldFilePath),
            Message.OnUnitFileCreated onUnitFileCreated => WorkspaceActions.OnUnitFileCreated(context, onUnitFileCreated.UnitFilePath),
            Message.OnUnitFileDeleted onUnitFileDeleted => WorkspaceActions.OnUnitFileDeleted(context, onUnitFileDeleted.UnitFilePath),
            Message.OnUnitFileModified onUnitFileModified => WorkspaceActions.OnUnitFileModified(context, onUnitFileModified.UnitFilePath),
            Message.OnUnitFileRenamed onUnitFileRenamed => WorkspaceActions.OnUnitFileRenamed(context, onUnitFileRenamed.NewUnitFilePath, onUnitFileRenamed.OldUnitFilePath, onUnitFileRenamed.WasModified),
            Message.SetWorkspaceDirectory setWorkspaceDirectory => WorkspaceActions.SetWorkspaceDirectory(context, setWorkspaceDirectory.WorkspaceDirectory),

            // Default
            _ => context
        };
    }
}
