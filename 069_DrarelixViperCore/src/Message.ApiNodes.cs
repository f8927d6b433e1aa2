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
    public sealed record SetApiInputNodeFrequency(NodeId NodeId, double Frequency) : Message(108);

    public sealed record SetApiInputNodeParameterName(NodeId NodeId, string Name) : Message(109);

    public sealed record SetApiInputNodeShape(NodeId NodeId, Shape Shape) : Message(110);

    public sealed record SetApiInputNodeValueType(NodeId NodeId, ImValueType Type) : Message(111);

    public sealed record SetApiOutputNodeDescription(NodeId NodeId, string Description) : Message(112);

    public sealed record SetApiOutputNodeParameterName(NodeId NodeId, string Name) : Message(113);

    /// <summary>
    /// TestId travels alongside NodeId, so the error message is set for one test on that node
    /// rather than for the node as a whole.
    /// </summary>
    public sealed partial record SetAssertNodeErrorMessage(NodeId NodeId, int TestId, string ErrorMessage) : Message(114);
}
#pragma warning restore CS1591
