/*
 * Builds the shell view model and the document, tool, dialog, background-task, node-explorer and
 * property-grid view models it asks for, each fed by observables projected from the shared _state
 * stream and given _dispatch for sending actions back. CreateShellViewModel hands the shell
 * streams of ids plus the factory methods below as delegates, so child view models are created by
 * id rather than up front. The per-item factories look their item up by id in each state and
 * return null when it is absent, leaving SelectNotNullDistinct to handle that case. Board and
 * device streams are chained: a board lookup is narrowed further to a name, device ids or a single
 * device.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using MiveLia.Viper.ViewModels;
using MiveLia.Viper.ViewModels.Dialogs;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Viper.ViewModels.PropertyGrid;
using MiveLia.Viper.ViewModels.PropertyGrid.Boards;
using MiveLia.Viper.ViewModels.Tools;

using static GalnoZo.Embryo.Core.ObservableExtensions;
using static System.Linq.Enumerable;
using static System.Reactive.Linq.Observable;

namespace MiveLia.Viper.App;

public partial class ViewModelFactory
{
    /// <summary>
    /// The shell receives only id streams and factory delegates, plus _events; it decides when to
    /// call CreateDocumentViewModel, CreateToolViewModel, CreatePropertyGridViewModel and
    /// CreateBackgroundTaskViewModel.
    /// </summary>
    public ShellViewModel CreateShellViewModel()
    {
        // Plain projections of _state, so they emit on every state value without any distinct
        // filtering applied here.
        var documentIds = _state.Select(s => s.Documents.Ids);
        var toolIds = _state.Select(s => s.Tools.Ids);
        var activeDocumentId = _state.Select(s => s.ActiveDocumentId);
        var lastSelectedPropertyId = _state.Select(s => s.LastSelectedPropertyGridKey);
        var backgroundTaskIds = _state.Select(s => s.BackgroundTasks.Ids);

        return new ShellViewModel(
            _events,
            documentIds, toolIds,
            activeDocumentId,
            lastSelectedPropertyId,
            backgroundTaskIds,
            CreatePropertyGridViewModel,
            CreateDocumentViewModel,
            CreateToolViewModel,
            CreateBackgroundTaskViewModel,
            _dispatch);
    }

    ProjectDocumentViewModel CreateProjectDocumentViewModel(DocumentId id)
    {
        // The lookup goes through two maps: the document gives a ProjectId, which is then resolved
        // in s.Projects; it yields null when the document is missing, is not a project document,
        // or names a project that GetValueOrDefault does not find.
        var project = _state.SelectNotNullDistinct(s =>
        {
            if (s.Documents.TryGet(id, out var doc) &&
                doc is Document.Project projectDocument)
                return s.Projects.GetValueOrDefault(projectDocument.ProjectId);
            return null;
        });
        return new ProjectDocumentViewModel(id, project, _dispatch);
    }

    /// <summary>
    /// Dispatch is on the id's Type string, so a new document kind needs a case here; any other
    /// string throws NotImplementedException.
    /// </summary>
    DocumentViewModel CreateDocumentViewModel(DocumentId id)
        => id.Type switch
        {
            "Project" => CreateProjectDocumentViewModel(id),
            "CompoundUnit" => CreateCompoundUnitDocumentViewModel(id),
            "ViperSession" => CreateViperSessionDocumentViewModel(id),
            "ViperImageCollection" => CreateViperImageCollectionDocumentViewModel(id),
            _ => throw new NotImplementedException()
        };

    ViperImageCollectionDocumentViewModel CreateViperImageCollectionDocumentViewModel(DocumentId id)
    {
        // The Documents collection is selected first, and the id lookup runs on that narrowed
        // stream.
        var viperImageCollection = _state
            .SelectDistinct(s => s.Documents)
            .SelectNotNullDistinct(d =>
            {
                if (!d.TryGet(id, out var doc))
                    return null;

                // The as-cast yields null when the id exists but holds a different document kind,
                // which is treated the same as a missing document.
                return doc as Document.ViperImageCollection;
            });
        return new ViperImageCollectionDocumentViewModel(id, viperImageCollection, _dispatch);
    }

    ViperSessionDocumentViewModel CreateViperSessionDocumentViewModel(DocumentId id)
    {
        var viperSession = _state
            .SelectDistinct(s => s.Documents)
            .SelectNotNullDistinct(d =>
            {
                if (!d.TryGet(id, out var doc))
                    return null;

                return doc as Document.ViperSession;
            });
        return new ViperSessionDocumentViewModel(id, viperSession, _dispatch);
    }

    BackgroundTaskViewModel CreateBackgroundTaskViewModel(BackgroundTaskId id)
    {
        // Same pattern as the document lookups: the background task collection is narrowed first,
        // then the task is found by id or null is returned.
        var task = _state.SelectDistinct(s => s.BackgroundTasks).SelectNotNullDistinct(t =>
        {
            if (!t.TryGet(id, out var task))
                return null;

            return task;
        });
        return new BackgroundTaskViewModel(id, task, _dispatch);
    }

    /// <summary>
    /// Only the NodeExplorer tool type is handled; any other Type throws NotImplementedException.
    /// </summary>
    ToolViewModel CreateToolViewModel(ToolId id)
        => id.Type switch
        {
            "NodeExplorer" => CreateNodeExplorerViewModel(id),
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// The dialog state is passed through as it stands, including null, and SelectNotNullDistinct
    /// decides what the view model sees.
    /// </summary>
    public ExecuteRemoteDialogViewModel CreateExecuteRemoteDialogViewModel()
    {
        return new ExecuteRemoteDialogViewModel(
            _state.SelectNotNullDistinct(s => s.ExecuteRemoteDialogState),
            _dispatch);
    }

    public NativeUnitWizardDialogViewModel CreateNativeUnitWizardDialogViewModel()
    {
        return new NativeUnitWizardDialogViewModel(
            _state.SelectNotNullDistinct(s => s.NativeUnitWizardDialogState),
            _dispatch);
    }

    /// <summary>
    /// Each node explorer gets a new pair of root view models, one for hardware boards and one for
    /// the built-in unit library.
    /// </summary>
    NodeExplorerToolViewModel CreateNodeExplorerViewModel(ToolId id)
        => new NodeExplorerToolViewModel(id, _dispatch,
            CreateBoardsRootViewModel(),
            CreateNodeExplorerUnitsLibraryRootViewModel());

    NodeExplorerBoardsRootViewModel CreateBoardsRootViewModel()
    {
        var innerBoards = _state.SelectNotNullDistinct(x => x.Hardware.Boards.Ids);
        // The root receives board ids and CreateNodeExplorerBoardViewModel as a factory, so board
        // view models are built per id by the root.
        return new NodeExplorerBoardsRootViewModel(innerBoards, CreateNodeExplorerBoardViewModel);
    }

    NodeExplorerBoardViewModel CreateNodeExplorerBoardViewModel(BoardId boardId)
    {
        var board = _state.SelectNotNullDistinct(x =>
        {
            if (!x.Hardware.Boards.TryGet(boardId, out var board))
                return null;
            return board;
        });
        var name = board.SelectNotNullDistinct(b => b.Name);
        var devices = board.SelectNotNullDistinct(b => b.Devices.Ids);

        // CreateNodeExplorerDeviceViewModel takes a board id, board name and device id, so the
        // board view model supplies its own name when creating device children.
        return new NodeExplorerBoardViewModel(boardId, _dispatch, name, devices, CreateNodeExplorerDeviceViewModel);
    }


    NodeExplorerDeviceViewModel CreateNodeExplorerDeviceViewModel(BoardId boardId, string boardName,
        DeviceId deviceId)
    {
        // The device view model builds its own board stream from boardId instead of sharing the
        // parent board's stream.
        var board = _state.SelectNotNullDistinct(x =>
        {
            if (!x.Hardware.Boards.TryGet(boardId, out var board))
                return null;
            return board;
        });
        var name = board.SelectNotNullDistinct(b =>
        {
            if (!b.Devices.TryGet(deviceId, out var device))
                return null;
            return device.Name;
        });
        // The lambda returns DeviceType? so a missing device can yield default(DeviceType?), which
        // is null, while a found device yields its Type.
        var type = board.SelectNotNullDistinct(b =>
        {
            if (!b.Devices.TryGet(deviceId, out var device))
                return default(DeviceType?);
            return device.Type;
        });

        return new NodeExplorerDeviceViewModel(boardId, boardName, deviceId, _dispatch, name, type);
    }

    NodeExplorerUnitsLibraryRootViewModel CreateNodeExplorerUnitsLibraryRootViewModel()
    {
        var library = _state.SelectNotNullDistinct(x => x.BuiltInNodeLibrary);
        return new NodeExplorerUnitsLibraryRootViewModel(library, _dispatch);
    }

    /// <summary>
    /// Selection is by the key's subtype; a subtype not listed here throws NotSupportedException.
    /// </summary>
    PropertyGridViewModel CreatePropertyGridViewModel(PropertyGridKey key)
        => key switch
        {
            PropertyGridKey.Node n => CreateNodePropertyGridViewModel(n),
            PropertyGridKey.BuiltInLibraryUnit bu => CreateBuiltInUnitDocumentationPropertyGridViewModel(bu),
            PropertyGridKey.NodeExplorerBoard neb => CreateNodeExplorerBoardPropertyGridViewModel(neb),
            PropertyGridKey.NodeExplorerDevice ned => CreateNodeExplorerDevicePropertyGridViewModel(ned),
            PropertyGridKey.ImageCollection imageCollection => CreateImageCollectionPropertyGridViewModel(imageCollection),
            _ => throw new NotSupportedException(),
        };

    PropertyGridViewModel CreateNodeExplorerBoardPropertyGridViewModel(
        PropertyGridKey.NodeExplorerBoard neb)
    {
        var boardId = neb.BoardId;
        var board = _state.SelectNotNullDistinct(s =>
        {
            if (!s.Hardware.Boards.TryGet(boardId, out var board))
                return null;
            return board;
        });

        var boardName = board.SelectNotNullDistinct(b => b.Name);
        var connectionDescription = board.SelectNotNullDistinct(b => b.ConnectionDescription);
        // Both versions are converted with ToString, so the grid receives strings rather than
        // version objects.
        var firmwareVersion = board.SelectNotNullDistinct(b => b.FirmwareVersion.ToString());
        var protocolVersion = board.SelectNotNullDistinct(b => b.ProtocolVersion.ToString());
        // Each device id is paired with the board id so a device row can find its device from the
        // tuple alone; a board B with devices d1 and d2 gives [(d1, B), (d2, B)].
        var devicesIdList = board.SelectNotNullDistinct(b =>
            b.Devices.Ids
                .Select(deviceId => (DeviceId: deviceId, BoardId: boardId))
                .ToImmutableList());


        return new NodeExplorerBoardPropertyGridViewModel(
            neb,
            _dispatch,
            neb.BoardId,
            boardName, connectionDescription, firmwareVersion, protocolVersion,
            devicesIdList,
            CreateBoardDevicePropertyGridViewModel);
    }

    BoardDevicePropertyGridViewModel CreateBoardDevicePropertyGridViewModel(
        (DeviceId DeviceId, BoardId BoardId) tuple)
    {
        // Three chained stages: find the board by tuple.BoardId, then the device by
        // tuple.DeviceId, then take its Name; either lookup returns null when its item is missing.
        var deviceName = _state.SelectNotNullDistinct(s =>
            {
                if (!s.Hardware.Boards.TryGet(tuple.BoardId, out var board))
                    return null;

                return board;
            })
            .SelectNotNullDistinct(b =>
            {
                if (!b.Devices.TryGet(tuple.DeviceId, out var device))
                    return null;
                return device;
            })
            .SelectNotNullDistinct(d => d.Name);
            // The device row gets only the device id and the name stream, not the board id or the
            // device type.
            return new BoardDevicePropertyGridViewModel(tuple.DeviceId, deviceName);
    }
}
