using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Brirotra;

namespace Drarelix.Viper.Core;

// ReSharper disable once PartialTypeWithSinglePart
// Missing documentation is OK for a message.
#pragma warning disable CS1591
public abstract partial record Message
{
    /// <summary>
    /// Each case passes a distinct number to the Message base; the numbers 108 to 114 run
    /// consecutively here, so a new case should take an unused number.
    /// </summary>
    public sealed record SetApiInputNodeFrequency(NodeId NodeId, double Frequency) : Message(_SetApiInputNodeFrequencyTag);

    public sealed record SetApiInputNodeParameterName(NodeId NodeId, string Name) : Message(_SetApiInputNodeParameterNameTag);

    public sealed record SetApiInputNodeShape(NodeId NodeId, Shape Shape) : Message(_SetApiInputNodeShapeTag);

    public sealed record SetApiInputNodeValueType(NodeId NodeId, ImValueType Type) : Message(_SetApiInputNodeValueTypeTag);

    public sealed record SetApiOutputNodeDescription(NodeId NodeId, string Description) : Message(_SetApiOutputNodeDescriptionTag);

    public sealed record SetApiOutputNodeParameterName(NodeId NodeId, string Name) : Message(_SetApiOutputNodeParameterNameTag);

    /// <summary>
    /// TestId travels alongside NodeId, so the error message is set for one test on that node
    /// rather than for the node as a whole.
    /// </summary>
    public sealed partial record SetAssertNodeErrorMessage(NodeId NodeId, int TestId, string ErrorMessage) : Message(_SetAssertNodeErrorMessageTag);
}
#pragma warning restore CS1591
