using System;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record class Message : IEquatable<Message>
{
    #region Message Implementations

    public sealed partial record class SetConnectorFileReferenceValue(ConnectorId ConnectorId, string Value
    ) : Message(
        125
    ), IEquatable<SetConnectorFileReferenceValue>;

    public sealed record class SetConnectorIntValue(ConnectorId ConnectorId, int Value
    ) : Message(
        126
    ), IEquatable<SetConnectorIntValue>;

    public sealed record class SetConnectorRegularizerL1Value(ConnectorId ConnectorId, double Value
    ) : Message(
        127
    ), IEquatable<SetConnectorRegularizerL1Value>;

    public sealed record class SetConnectorRegularizerL2Value(ConnectorId ConnectorId, double Value
    ) : Message(
        128
    ), IEquatable<SetConnectorRegularizerL2Value>;

    public sealed record class SetConnectorShapeValue(ConnectorId ConnectorId, Shape Value
    ) : Message(
        129
    ), IEquatable<SetConnectorShapeValue>;

    public sealed record class SetConnectorStringValue(ConnectorId ConnectorId, string Value
    ) : Message(
        130
    ), IEquatable<SetConnectorStringValue>;

    public sealed record class SetEditableConnectorName(NodeId NodeId, ParameterId ParameterId, string Name
    ) : Message(
        131
    ), IEquatable<SetEditableConnectorName>;

    public sealed partial record class SetEditableConnectorValueType(NodeId NodeId, ParameterId ParameterId, ParameterValueType ValueType
    ) : Message(
        132
    ), IEquatable<SetEditableConnectorValueType>;

    #endregion
}
