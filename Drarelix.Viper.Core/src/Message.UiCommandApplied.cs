namespace Drarelix.Viper.Core;
public partial record Message {
  //Issued: UI
  /// <summary>
  /// Runtime failed while updating the unit UI for the project unit set.
  /// </summary>
  public sealed record class OnUpdateUnitUiFailed(Model.ProjectId ProjectId, Exception Exception)
    : Message(_OnUpdateUnitUiFailedTag);

  //Issued: UI
  /// <summary>
  /// Runtime failed while recording a unit-UI transaction for a unit/node.
  /// </summary>
  public sealed record class OnUnitUiTransactionRecordingFailed(
    Model.ProjectId ProjectId,
    Model.UnitId OwnerUnitId,
    Model.NodeId NodeId,
    Exception Exception
  ) : Message(_OnUnitUiTransactionRecordingFailedTag);

  //Issued: UI
  /// <summary>
  /// Runtime successfully updated the unit UI for the project unit set.
  /// </summary>
  public sealed record class OnUpdateUnitUiSucceeded(
    Model.ProjectId ProjectId,
    System.Collections.Immutable.IImmutableDictionary<
      Model.UnitId,
      System.Collections.Immutable.IImmutableDictionary<
        Model.NodeId,
        System.Collections.Immutable.IImmutableSet<Model.UiCommand>
      >
    > ExecutableNodeUiCommands
  ) : Message(_OnUpdateUnitUiSucceededTag);

  //Issued: UI
  /// <summary>
  /// Opens the unit document associated with the requested file path.
  /// </summary>
  public sealed record class UnitUiOpenDocumentFile(Brirotra.FileSystemPath FilePath) : Message(_UnitUiOpenDocumentFileTag);

  //Issued: UI
  /// <summary>
  /// Overrides one node input parameter contract.
  /// </summary>
  /// <param name="ProjectId">Project that receives the update.</param>
  /// <param name="OwnerUnitId">Unit owning the target node.</param>
  /// <param name="NodeId">Node whose input parameter contract is overridden.</param>
  /// <param name="ParameterId">Input parameter whose contract is overridden.</param>
  /// <param name="Contract">Replacement contract value.</param>
  public sealed record class UnitUiOverrideNodeInputParameterContract(
    Model.ProjectId ProjectId,
    Model.UnitId OwnerUnitId,
    Model.NodeId NodeId,
    Model.ParameterId ParameterId,
    Model.ParameterValueContract Contract
  ) : Message(_UnitUiOverrideNodeInputParameterContractTag);
}
