namespace Drarelix.Viper.Core;

using Drarelix.Viper.Model;

/// <summary>
/// Messages published from the user.
/// </summary>
public abstract partial record class Message
{
  /// <summary>
  /// Sets editable connector value type.
  /// </summary>
  public sealed partial record class SetEditableConnectorValueType;

  /// <summary>
  /// Sets Expression node expression text.
  /// </summary>
  public sealed record class SetExpressionNodeExpressionText(NodeId NodeId, string ExpressionText) : Message(_SetExpressionNodeExpressionTextTag);

  /// <summary>
  /// Sets input node value contract.
  /// </summary>
  public sealed record class SetInputNodeValueContract(NodeId NodeId, ParameterValueContract Contract) : Message(_SetInputNodeValueContractTag);

  /// <summary>
  /// Sets input node value contract OneOf option name.
  /// </summary>
  public sealed record class SetInputNodeValueContractOneOfOptionName(NodeId NodeId, int Index, string NewName) : Message(_SetInputNodeValueContractOneOfOptionNameTag);

  /// <summary>
  /// Sets input node value contract OneOf option value.
  /// </summary>
  public sealed record class SetInputNodeValueContractOneOfOptionValue(NodeId NodeId, int Index, object Value) : Message(_SetInputNodeValueContractOneOfOptionValueTag);

  /// <summary>
  /// Sets Kernel node resource name.
  /// </summary>
  public sealed record class SetKernelNodeResourceName(NodeId NodeId, string ResourceName) : Message(_SetKernelNodeResourceNameTag);

  /// <summary>
  /// Sets height of a Label node.
  /// </summary>
  public sealed record class SetLabelNodeHeight(NodeId NodeId, double Height) : Message(_SetLabelNodeHeightTag);

  /// <summary>
  /// Sets Label node label text.
  /// </summary>
  public sealed partial record class SetLabelNodeLabelText(NodeId NodeId, string LabelText) : Message(_SetLabelNodeLabelTextTag);
}
