/*
 * Declares nested message records of the abstract Message record for board listing and reset,
 * camera loading outcomes and code generation dialog actions. Each passes its own tag field to the
 * base constructor.
 */
using System;

using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using System.Collections.Immutable;
using System.Collections.Generic;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    //any events depending on the processing on the remote.

    public sealed record OnGetAvailableBoardsCompleted(IImmutableList<Board> Boards) : Message(_OnGetAvailableBoardsCompletedTag);

    /// <summary>
    /// Carries no data; the message type alone is the request.
    /// </summary>
    public sealed record RefreshBoards() : Message(_RefreshBoardsTag);

    public sealed record ResetBoard(BoardId BoardId) : Message(_ResetBoardTag);

    public sealed record LoadCameraDevices() : Message(_LoadCameraDevicesTag);

    /// <summary>
    /// Failure and success of camera loading are separate records, so a handler matches on the
    /// type, not on a flag.
    /// </summary>
    public sealed record OnLoadCameraDevicesFailed(Exception Exception) : Message(_OnLoadCameraDevicesFailedTag);
    /// <summary>
    /// The list is mutable, and record equality compares it by reference, not by its contents.
    /// </summary>
    public sealed record OnLoadCameraDevicesSucceeded(List<Camera> Cameras) : Message(_OnLoadCameraDevicesSucceededTag);


    /// <summary>
    /// Parameterless, so any two instances hold the same data.
    /// </summary>
    public sealed record CancelInCodeGenerationDialog() : Message(_CancelInCodeGenerationDialogTag);


    public sealed record GenerateInCodeGenerationDialog() : Message(_GenerateInCodeGenerationDialogTag);
    public sealed record SetArchitectureInCodeGenerationDialog(CodeGenerationArchitecture Architecture) : Message(_SetArchitectureInCodeGenerationDialogTag);
    public sealed partial record SetCPrefixInCodeGenerationDialog(string CPrefix) : Message(_SetCPrefixInCodeGenerationDialogTag);
}
