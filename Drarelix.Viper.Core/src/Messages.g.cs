using System;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record class Message : IEquatable<Message>
{
    #region Message Implementations

    public sealed partial record class SetConnectorFileReferenceValue(ConnectorId ConnectorId, string Value
    ) : Message(
        _SetConnectorFileReferenceValueTag
    ), IEquatable<SetConnectorFileReferenceValue>;

    public sealed record class SetConnectorIntValue(ConnectorId ConnectorId, int Value
    ) : Message(
        _SetConnectorIntValueTag
    ), IEquatable<SetConnectorIntValue>;

    public sealed record class SetConnectorRegularizerL1Value(ConnectorId ConnectorId, double Value
    ) : Message(
        _SetConnectorRegularizerL1ValueTag
    ), IEquatable<SetConnectorRegularizerL1Value>;

    public sealed record class SetConnectorRegularizerL2Value(ConnectorId ConnectorId, double Value
    ) : Message(
        _SetConnectorRegularizerL2ValueTag
    ), IEquatable<SetConnectorRegularizerL2Value>;

    public sealed record class SetConnectorShapeValue(ConnectorId ConnectorId, Shape Value
    ) : Message(
        _SetConnectorShapeValueTag
    ), IEquatable<SetConnectorShapeValue>;

    public sealed record class SetConnectorStringValue(ConnectorId ConnectorId, string Value
    ) : Message(
        _SetConnectorStringValueTag
    ), IEquatable<SetConnectorStringValue>;

    public sealed record class SetEditableConnectorName(NodeId NodeId, ParameterId ParameterId, string Name
    ) : Message(
        _SetEditableConnectorNameTag
    ), IEquatable<SetEditableConnectorName>;

    public sealed partial record class SetEditableConnectorValueType(NodeId NodeId, ParameterId ParameterId, ParameterValueType ValueType
    ) : Message(
        _SetEditableConnectorValueTypeTag
    ), IEquatable<SetEditableConnectorValueType>;

    #endregion
}
