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

    public sealed record OnGetAvailableBoardsCompleted(IImmutableList<Board> Boards) : Message(19);

    public sealed record RefreshBoards() : Message(20);

    public sealed record ResetBoard(BoardId BoardId) : Message(21);

    public sealed record LoadCameraDevices() : Message(22);

    public sealed record OnLoadCameraDevicesFailed(Exception Exception) : Message(23);
    /// <summary>
    /// Record equality compares this list by reference, so two messages listing the same cameras
    /// are equal only when they share one list instance.
    /// </summary>
    public sealed record OnLoadCameraDevicesSucceeded(List<Camera> Cameras) : Message(24);


    public sealed record CancelInCodeGenerationDialog() : Message(25);


    public sealed record GenerateInCodeGenerationDialog() : Message(26);
    public sealed record SetArchitectureInCodeGenerationDialog(CodeGenerationArchitecture Architecture) : Message(27);
    /// <summary>
    /// The prefix is stored as given; nothing here rejects null, empty or whitespace text.
    /// </summary>
    public sealed partial record SetCPrefixInCodeGenerationDialog(string CPrefix) : Message(28);
}
