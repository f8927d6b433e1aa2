using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using static Drarelix.Viper.Model.Unit;
using Drarelix.Viper.Parser;
using Brirotra;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Api
{
    /// <summary>
    /// Read-only view of a node and its owning compound for UI actions.
    /// </summary>
    public interface INodeUiStateSnapshot
    {
        Compound OwnerUnit { get; }
        Node Node { get; }

        IUnitResolver UnitResolver { get; }

        bool TryGetRawParameterValue(ParameterId parameterId, out object? value);
        /// <summary>
        /// When this returns false the value is null; when true it may still be null for nullable
        /// T.
        /// </summary>
        bool TryGetParameterValue<T>(ParameterId parameterId, [MaybeNullWhen(false)] out T? value);
    }

    /// <summary>
    /// Changes recorded here are applied through IUiActionContext.DispatchTransaction, which also
    /// adds undo history.
    /// </summary>
    public interface INodeUiTransaction
    {
        void UpdateOwnerUnit(Compound ownerUnit);
        void OverrideNodeInputParameterContract(ParameterId parameterId, ParameterValueContract contract);
        void SetNodeOptionValue(ParameterId parameterId, object option);

        void SaveNewUnit(Compound unit, FileSystemPath path);
        void OpenFile(FileSystemPath path);
    }

    public interface IUiActionContext
    {
        UnitId OwnerUnitId { get; }
        NodeId NodeId { get; }
        INodeUiStateSnapshot StateSnapshot { get; }

        /// <summary>
        /// Records changes you make inside the callback, applies the changes to the live UiContext,
        /// and adds a corresponding UiCommand on the UiContext's undo stack for history support.
        /// 
        /// In other words, this function implements history using an 'unbuilder'.
        /// </summary>
        /// <param name="recordTransaction"></param>
        void DispatchTransaction(Action<INodeUiTransaction> recordTransaction);
    }

    public interface IUnitResolver
    {
        T GetUnit<T>(UnitId id) where T : Unit;
        /// <summary>
        /// Returns null instead of throwing when the unit is absent.
        /// </summary>
        T? TryGetUnit<T>(UnitId id) where T : Unit;
        T GetUnitFromKerasName<T>(string kerasName) where T : Unit;
        bool TryGetUnitFilePath(UnitId id, [MaybeNullWhen(false)] out string path);

        bool TryGetDevice(BoardId boardId, DeviceId deviceId, [MaybeNullWhen(false)] out Device device);
        bool TryGetDevice(string boardName, DeviceId deviceId, [MaybeNullWhen(false)] out Device device);
        /// <summary>
        /// Base directory against which parameter values are resolved in
        /// ParserParameterUtil.Resolve.
        /// </summary>
        string ProjectDirectory { get; }
    }
}
