/*
 * Defines Message as a closed set of message variants, where each variant is a nested sealed
 * record and also has an integer tag constant. The constructor is private, so only types nested
 * inside Message can derive from it. Because Message is also abstract, every instance is one of
 * those nested records. Each variant passes its own tag constant to the base constructor, so _Tag
 * tells the variant apart with a plain int, as well as by type. The tag constants run from 1 to
 * 245 with no gaps or repeats, and four of them have a record declared beside them here.
 */
using System;
using System.Runtime.CompilerServices;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
#pragma warning disable CS1591

namespace Drarelix.Viper.Core
{
	public abstract partial record Message
	{
		/// <summary>
		/// Only nested records can reach this private constructor, because nested types may use
		/// private members of their enclosing type. A subclass declared anywhere else fails to
		/// compile, which keeps the set of variants closed.
		/// </summary>
		private Message(int tag)
		{
			// _Tag is get-only, so this constructor is the only place it can be set and it stays
			// fixed for the life of the instance. Derived records copied with a with-expression
			// keep the same tag.
			_Tag = tag;
		}

		/// <summary>
		/// The discriminant supplied by the variant's primary constructor, for example 1 for every
		/// CancelBackgroundTask. Handlers can switch on this int instead of testing types. Record
		/// equality already compares runtime types, and every instance of one variant carries the
		/// same tag, so _Tag never makes two otherwise equal messages unequal.
		/// </summary>
		public int _Tag { get; }

		/// <summary>
		/// Tags start at 1, so the default int value 0 matches no constant. These are const fields,
		/// so their values are copied into any compiled code that reads them. Changing an existing
		/// number therefore needs every consumer rebuilt, or it will keep the old value.
		/// </summary>
		public const int _CancelBackgroundTaskTag = 1;
		/// <summary>
		/// A positional record: TaskId becomes an init-only property and part of value equality.
		/// The ": Message(_CancelBackgroundTaskTag)" clause is how the base constructor receives
		/// tag 1.
		/// </summary>
		public sealed record CancelBackgroundTask(BackgroundTaskId TaskId) : Message(_CancelBackgroundTaskTag);
		/// <summary>
		/// The outcome variants below carry the same BackgroundTaskId type as CancelBackgroundTask.
		/// This lets a handler relate a cancellation request and each compile outcome to the same
		/// task.
		/// </summary>
		public const int _OnCompileCCodeCancelledTag = 2;
		/// <summary>
		/// This has the same shape as CancelBackgroundTask, yet the two are never equal for the
		/// same TaskId. Synthesized record equality first checks that both operands have the same
		/// runtime type.
		/// </summary>
		public sealed record OnCompileCCodeCancelled(BackgroundTaskId TaskId) : Message(_OnCompileCCodeCancelledTag);
		public const int _OnCompileCCodeFailedTag = 3;
		/// <summary>
		/// Exception takes part in value equality like any positional member. Two failures with the
		/// same TaskId are equal only if their Exception values compare equal under Exception's own
		/// Equals.
		/// </summary>
		public sealed record OnCompileCCodeFailed(BackgroundTaskId TaskId, Exception Exception) : Message(_OnCompileCCodeFailedTag);
		/// <summary>
		/// The record is declared partial, so more members can be added to it in another
		/// declaration of the same record. Its positional members are TaskId and OutputFilePath,
		/// and the tag 4 it passes stays the same.
		/// </summary>
		public const int _OnCompileCCodeSucceededTag = 4;
		public sealed partial record OnCompileCCodeSucceeded(BackgroundTaskId TaskId, Brirotra.FileSystemPath OutputFilePath) : Message(_OnCompileCCodeSucceededTag);
		/// <summary>
		/// From here to the end, each line adds the next integer, one constant per line. A new
		/// variant should take the next unused number, 246, rather than an inserted value.
		/// Inserting a value would shift every later constant and break compiled consumers that
		/// still hold the old numbers.
		/// </summary>
		public const int _OnDeployAndRunRemoteServerCancelledTag = 5;
		public const int _OnDeployAndRunRemoteServerFailedTag = 6;
		public const int _OnDeployAndRunRemoteServerSucceededTag = 7;
		public const int _OnGenerateCodeCancelledTag = 8;
		public const int _OnGenerateCodeFailedTag = 9;
		public const int _OnGenerateCodeSucceededTag = 10;
		public const int _OnRunCCodeCancelledTag = 11;
		public const int _OnRunCCodeFailedTag = 12;
		public const int _OnRunCCodeSucceededTag = 13;
		public const int _OnSaveCodeFilesFailedTag = 14;
		public const int _OnSaveCodeFilesSucceededTag = 15;
		public const int _OnSaveRemoteServerCancelledTag = 16;
		public const int _OnSaveRemoteServerFailedTag = 17;
		public const int _OnSaveRemoteServerSucceededTag = 18;
		/// <summary>
		/// Tags 19 to 24 cover board and camera-device messages. Requests such as RefreshBoards and
		/// LoadCameraDevices sit beside their result messages.
		/// </summary>
		public const int _OnGetAvailableBoardsCompletedTag = 19;
		public const int _RefreshBoardsTag = 20;
		public const int _ResetBoardTag = 21;
		public const int _LoadCameraDevicesTag = 22;
		public const int _OnLoadCameraDevicesFailedTag = 23;
		public const int _OnLoadCameraDevicesSucceededTag = 24;
		/// <summary>
		/// Tags 25 to 50 all end in InCodeGenerationDialog. Within this block the names ascend
		/// alphabetically, but the numbers follow block order. So a new dialog setting added here
		/// in name order would renumber everything after it.
		/// </summary>
		public const int _CancelInCodeGenerationDialogTag = 25;
		public const int _GenerateInCodeGenerationDialogTag = 26;
		public const int _SetArchitectureInCodeGenerationDialogTag = 27;
		public const int _SetCPrefixInCodeGenerationDialogTag = 28;
		public const int _SetEthosUMemoryModeInCodeGenerationDialogTag = 29;
		public const int _SetEthosUOptimizeInCodeGenerationDialogTag = 30;
		public const int _SetEthosUSystemConfigInCodeGenerationDialogTag = 31;
		public const int _SetEthosUTensorAllocatorInCodeGenerationDialogTag = 32;
		public const int _SetInputNodeIdInCodeGenerationDialogTag = 33;
		public const int _SetMaxBlockDependencyInCodeGenerationDialogTag = 34;
		public const int _SetMetaWareOptionsBatchSizeInCodeGenerationDialogTag = 35;
		public const int _SetMetaWareOptionsClustersInCodeGenerationDialogTag = 36;
		public const int _SetMetaWareOptionsReGenerateDataInCodeGenerationDialogTag = 37;
		public const int _SetMetaWareOptionsSampleCountInCodeGenerationDialogTag = 38;
		public const int _SetMetaWareOptionsVBufSizeInCodeGenerationDialogTag = 39;
		public const int _SetOutputDirectoryInCodeGenerationDialogTag = 40;
		public const int _SetOutputFileNameInCodeGenerationDialogTag = 41;
		public const int _SetOutputNodeIdInCodeGenerationDialogTag = 42;
		public const int _SetRecursionLimitInCodeGenerationDialogTag = 43;
		public const int _SetRelativeOutputDirectoryInCodeGenerationDialogTag = 44;
		public const int _SetSkipCleanupInCodeGenerationDialogTag = 45;
		public const int _SetSparsityInCodeGenerationDialogTag = 46;
		public const int _SetTargetPlatformInCodeGenerationDialogTag = 47;
		public const int _SetTfLiteMicroApiInCodeGenerationDialogTag = 48;
		public const int _SetTimestampTrackingInCodeGenerationDialogTag = 49;
		public const int _SetUseCmsisInCodeGenerationDialogTag = 50;
		/// <summary>
		/// Tags 51 to 151 form the graph-editing block, which is also in alphabetical order, from
		/// AddConnectionToGraph at 51 to ZoomGraphAroundPoint at 151. Paired results such as the
		/// Failed and Succeeded variants of one operation sit next to each other.
		/// </summary>
		public const int _AddConnectionToGraphTag = 51;
		public const int _AddDeviceNodeToGraphTag = 52;
		public const int _AddInputNodeValueContractOneOfOptionTag = 53;
		public const int _AddInputToAssertNodeTag = 54;
		public const int _AddInputToExpressionNodeTag = 55;
		public const int _AddLibraryNodeToGraphTag = 56;
		public const int _AddNodeCollectionToGraphTag = 57;
		public const int _AddTestToAssertNodeTag = 58;
		public const int _ClearConnectorValueOverrideTag = 59;
		public const int _CopySelectedGraphItemsTag = 60;
		public const int _CutSelectedGraphItemsTag = 61;
		public const int _DeleteSelectedGraphElementsTag = 62;
		public const int _DeselectAllGraphElementsTag = 63;
		public const int _DeselectGraphElementsTag = 64;
		public const int _ExecuteGraphTag = 65;
		public const int _ExecuteGraphRemoteTag = 66;
		public const int _ExecuteNodeContextMenuCommandTag = 67;
		public const int _FocusNodeTag = 68;
		public const int _GenerateSourceCodeTag = 69;
		public const int _InspectGraphCodeTag = 70;
		public const int _LayoutGraphTag = 71;
		public const int _LoadH5FileToGraphTag = 72;
		public const int _MoveSelectedGraphNodesTag = 73;
		public const int _NavigateToNodePathTag = 74;
		public const int _OnDeserializePastedGraphDataFailedTag = 75;
		public const int _OnDeserializePastedGraphDataSucceededTag = 76;
		public const int _OnGraphLayoutCompletedTag = 77;
		public const int _OnLoadH5FileFailedTag = 78;
		public const int _OnLoadH5FileSucceededTag = 79;
		public const int _OnReloadModifiedUnitFileDialogCancelTag = 80;
		public const int _OnReloadModifiedUnitFileDialogOkTag = 81;
		public const int _OnSaveUnitDocumentFailedTag = 82;
		public const int _OnSaveUnitDocumentSucceededTag = 83;
		public const int _OnSerializeCopiedGraphDataFailedTag = 84;
		public const int _OnSerializeCopiedGraphDataSucceededTag = 85;
		public const int _OnSerializeCutGraphDataFailedTag = 86;
		public const int _OnSerializeCutGraphDataSucceededTag = 87;
		public const int _OpenGraphNodeTag = 88;
		public const int _OverrideSelectedNodesConnectorVisibilityTag = 89;
		public const int _PanGraphTag = 90;
		public const int _PasteGraphItemsTag = 91;
		public const int _PreProcessDataTag = 92;
		public const int _RemoveInputFromAssertNodeTag = 93;
		public const int _RemoveInputFromExpressionNodeTag = 94;
		public const int _RemoveInputNodeValueContractOneOfOptionTag = 95;
		public const int _RemoveInvalidValueOverridesForSelectedNodesTag = 96;
		public const int _RemoveTestFromAssertNodeTag = 97;
		public const int _ResetShowConnectorOverridesTag = 98;
		public const int _SaveCompoundUnitTag = 99;
		public const int _SelectGraphElementsTag = 100;
		public const int _SetActiveDocumentImageCollectionCameraSettingsTag = 101;
		public const int _SetActiveDocumentImageCollectionNodCameraBurstModeTag = 102;
		public const int _SetActiveDocumentImageCollectionNodeFileNameTemplateTag = 103;
		public const int _SetActiveDocumentImageCollectionNodeFileTypeTag = 104;
		public const int _SetActiveDocumentImageCollectionNodeParentFolderTag = 105;
		public const int _SetActiveDocumentImageCollectionSelectedCameraTag = 106;
		public const int _SetApiInputNodeDescriptionTag = 107;
		public const int _SetApiInputNodeFrequencyTag = 108;
		public const int _SetApiInputNodeParameterNameTag = 109;
		public const int _SetApiInputNodeShapeTag = 110;
		public const int _SetApiInputNodeValueTypeTag = 111;
		public const int _SetApiOutputNodeDescriptionTag = 112;
		public const int _SetApiOutputNodeParameterNameTag = 113;
		public const int _SetAssertNodeErrorMessageTag = 114;
		public const int _SetAssertNodeExpressionTextTag = 115;
		public const int _SetCompoundUnitDocumentImageCollectionCameraSettingsTag = 116;
		public const int _SetCompoundUnitDocumentImageCollectionNodeCameraBurstModeTag = 117;
		public const int _SetCompoundUnitDocumentImageCollectionNodeFileNameTemplateTag = 118;
		public const int _SetCompoundUnitDocumentImageCollectionNodeFileTypeTag = 119;
		public const int _SetCompoundUnitDocumentImageCollectionNodeParentFolderTag = 120;
		public const int _SetCompoundUnitDocumentImageCollectionSelectedCameraTag = 121;
		/// <summary>
		/// Tags 122 to 130 set a connector's value, with one constant for each value kind: bool,
		/// directory reference, double, file reference, int, L1 and L2 regularizer, shape and
		/// string.
		/// </summary>
		public const int _SetConnectorBoolValueTag = 122;
		public const int _SetConnectorDirectoryReferenceValueTag = 123;
		public const int _SetConnectorDoubleValueTag = 124;
		public const int _SetConnectorFileReferenceValueTag = 125;
		public const int _SetConnectorIntValueTag = 126;
		public const int _SetConnectorRegularizerL1ValueTag = 127;
		public const int _SetConnectorRegularizerL2ValueTag = 128;
		public const int _SetConnectorShapeValueTag = 129;
		public const int _SetConnectorStringValueTag = 130;
		public const int _SetEditableConnectorNameTag = 131;
		public const int _SetEditableConnectorValueTypeTag = 132;
		public const int _SetExpressionNodeExpressionTextTag = 133;
		public const int _SetInputNodeValueContractTag = 134;
		public const int _SetInputNodeValueContractOneOfOptionNameTag = 135;
		public const int _SetInputNodeValueContractOneOfOptionValueTag = 136;
		public const int _SetKernelNodeResourceNameTag = 137;
		public const int _SetLabelNodeHeightTag = 138;
		public const int _SetLabelNodeLabelTextTag = 139;
		public const int _SetLabelNodeWidthTag = 140;
		public const int _SetNodeIsEnabledTag = 141;
		public const int _SetNodeUserNameTag = 142;
		public const int _SetParameterInputNodeDescriptionTag = 143;
		public const int _SetParameterOutputNodeDescriptionTag = 144;
		public const int _SetSelectedNodesIsEnabledTag = 145;
		public const int _SetSelectedPathTag = 146;
		public const int _SetShowConnectionValuesTag = 147;
		public const int _UnwrapNodeTag = 148;
		public const int _UpdateConstantNodeTypeTag = 149;
		public const int _UpdateConstantNodeValueTag = 150;
		public const int _ZoomGraphAroundPointTag = 151;
		/// <summary>
		/// Tags 152 to 155 are document and output-window messages: closing a document, choosing
		/// the active one, marking a preview tab and writing output.
		/// </summary>
		public const int _CloseDocumentTag = 152;
		public const int _SetActiveDocumentIdTag = 153;
		public const int _SetViperSessionDocumentIsPreviewTabTag = 154;
		public const int _WriteToOutputWindowTag = 155;
		/// <summary>
		/// Tags 156 to 165 all end in InExecuteRemoteDialog and run alphabetically from Cancel to
		/// Start.
		/// </summary>
		public const int _CancelInExecuteRemoteDialogTag = 156;
		public const int _ResetCommandLineInExecuteRemoteDialogTag = 157;
		public const int _SaveServerInExecuteRemoteDialogTag = 158;
		public const int _SetCommandLineInExecuteRemoteDialogTag = 159;
		public const int _SetDeployServerInExecuteRemoteDialogTag = 160;
		public const int _SetFirstPortInExecuteRemoteDialogTag = 161;
		public const int _SetHostInExecuteRemoteDialogTag = 162;
		public const int _SetLocationInExecuteRemoteDialogTag = 163;
		public const int _SetUserInExecuteRemoteDialogTag = 164;
		public const int _StartInExecuteRemoteDialogTag = 165;
		/// <summary>
		/// Tags 166 to 177 concern image collections. They cover loading and deleting image
		/// sessions, each with its outcome pair, and setting camera and file options.
		/// </summary>
		public const int _LoadImageCollectionNodeTag = 166;
		public const int _OnDeleteImageSessionsFailedTag = 167;
		public const int _OnDeleteImageSessionsSucceededTag = 168;
		public const int _OnLoadImageSessionsFailedTag = 169;
		public const int _OnLoadImageSessionsSucceededTag = 170;
		public const int _SetImageCollectionCameraBurstModeTag = 171;
		public const int _SetImageCollectionDocumentCameraBurstModeTag = 172;
		public const int _SetImageCollectionDocumentFileNameTemplateTag = 173;
		public const int _SetImageCollectionDocumentFileTypeTag = 174;
		public const int _SetImageCollectionDocumentTargetFolderTag = 175;
		public const int _SetImageCollectionNodeSelectedCameraTag = 176;
		public const int _SetImageCollectionNodeSelectedCameraSettingsTag = 177;
		/// <summary>
		/// Tags 178 to 183 end in InNativeUnitWizardDialog and follow the same Cancel, Create, Set…
		/// order as the other dialog blocks.
		/// </summary>
		public const int _CancelInNativeUnitWizardDialogTag = 178;
		public const int _CreateInNativeUnitWizardDialogTag = 179;
		public const int _SetLocationInNativeUnitWizardDialogTag = 180;
		public const int _SetMainMethodNameInNativeUnitWizardDialogTag = 181;
		public const int _SetRelativeLocationInNativeUnitWizardDialogTag = 182;
		public const int _SetUnitNameInNativeUnitWizardDialogTag = 183;
		public const int _OpenNodeExplorerToolWindowTag = 184;
		/// <summary>
		/// Tags 185 to 209 concern projects and units: creating, linking, loading and opening them,
		/// with their Failed and Succeeded outcomes.
		/// </summary>
		public const int _AssignNewUnitIdTag = 185;
		public const int _CreateCompoundUnitFileTag = 186;
		public const int _CreateNativeUnitFileTag = 187;
		public const int _EnsureProjectIsLoadedTag = 188;
		public const int _LinkAllProjectsTag = 189;
		public const int _LinkProjectTag = 190;
		public const int _OnCreateNativeUnitFailedTag = 191;
		public const int _OnCreateNativeUnitSucceededTag = 192;
		public const int _OnLinkProjectFailedTag = 193;
		public const int _OnLinkProjectSucceededTag = 194;
		public const int _OnLoadProjectUnitFailedTag = 195;
		public const int _OnLoadProjectUnitSucceededTag = 196;
		public const int _OnNewProjectCreatedTag = 197;
		public const int _OnSaveNewUnitFailedTag = 198;
		public const int _OnSaveNewUnitSucceededTag = 199;
		public const int _OnSaveProjectDefinitionFailedTag = 200;
		public const int _OpenLibraryUnitTag = 201;
		public const int _OpenUnitFileTag = 202;
		public const int _ReloadProjectTag = 203;
		public const int _SelectBuiltInLibraryUnitTag = 204;
		public const int _SelectLibraryUnitTag = 205;
		public const int _SelectNodeExplorerBoardTag = 206;
		public const int _SelectNodeExplorerDeviceTag = 207;
		public const int _ShowProjectMessagesTag = 208;
		public const int _StartUnitSessionTag = 209;
		/// <summary>
		/// Tags 210 to 213 toggle settings such as development features, experimental features, the
		/// execution profile and default connectors.
		/// </summary>
		public const int _SetDevelopmentFeaturesEnabledTag = 210;
		public const int _SetExperimentalFeaturesEnabledTag = 211;
		public const int _SetGraphUxExecutionProfileTag = 212;
		public const int _SetShowDefaultConnectorsTag = 213;
		public const int _OnLinkNewProjectFailedTag = 214;
		public const int _OnLinkNewProjectSucceededTag = 215;
		public const int _OnLoadProjectFailedTag = 216;
		public const int _OnLoadProjectSucceededTag = 217;
		public const int _OnLoadUnitLibrariesFailedTag = 218;
		public const int _OnLoadUnitLibrariesSucceededTag = 219;
		public const int _CloseToolTag = 220;
		public const int _OnLoadBuiltInUnitLibrariesSucceededTag = 221;
		/// <summary>
		/// Tags 222 to 232 carry unit-UI transactions and commands, together with their outcome
		/// messages.
		/// </summary>
		public const int _ExecuteTransactionTag = 222;
		public const int _OnExecuteUiCommandFailedTag = 223;
		public const int _OnExecuteUiCommandSucceededTag = 224;
		public const int _OnUnitUiTransactionRecordingFailedTag = 225;
		public const int _OnUpdateUnitUiFailedTag = 226;
		public const int _OnUpdateUnitUiSucceededTag = 227;
		public const int _UnitUiOpenDocumentFileTag = 228;
		public const int _UnitUiOverrideNodeInputParameterContractTag = 229;
		public const int _UnitUiSaveNewUnitFileTag = 230;
		public const int _UnitUiSetOptionValueTag = 231;
		public const int _UnitUiUpdateCompoundUnitTag = 232;
		/// <summary>
		/// Tags 233 to 245 are file-system and project-definition events. Created, deleted,
		/// modified and renamed variants exist for both project files and unit files.
		/// SetWorkspaceDirectory takes the last number, 245.
		/// </summary>
		public const int _OnDirectoryDeletedTag = 233;
		public const int _OnDirectoryRenamedTag = 234;
		public const int _OnLoadProjectDefinitionFailedTag = 235;
		public const int _OnLoadProjectDefinitionSucceededTag = 236;
		public const int _OnProjectFileCreatedTag = 237;
		public const int _OnProjectFileDeletedTag = 238;
		public const int _OnProjectFileModifiedTag = 239;
		public const int _OnProjectFileRenamedTag = 240;
		public const int _OnUnitFileCreatedTag = 241;
		public const int _OnUnitFileDeletedTag = 242;
		public const int _OnUnitFileModifiedTag = 243;
		public const int _OnUnitFileRenamedTag = 244;
		public const int _SetWorkspaceDirectoryTag = 245;
	}
}
