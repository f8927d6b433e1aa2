using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record SetLabelNodeLabelText : Message;

    /// <summary>
    /// Each record passes its own constant to the base Message constructor; in this file the
    /// constants run from 140 to 147, none repeated.
    /// </summary>
    public sealed record SetLabelNodeWidth(NodeId NodeId, double Width) : Message(140);

    public sealed record SetNodeIsEnabled(NodeId NodeId, bool IsEnabled) : Message(141);

    public sealed record SetNodeUserName(NodeId NodeId, string? UserName) : Message(142);

    public sealed record SetParameterInputNodeDescription(NodeId NodeId, string? Description) : Message(143);

    public sealed record SetParameterOutputNodeDescription(NodeId NodeId, string? Description) : Message(144);

    public sealed record SetSelectedNodesIsEnabled(bool Enabled) : Message(145);

    public sealed record SetSelectedPath(LinkedNodePath LinkedNodePath) : Message(146);

    public sealed partial record SetShowConnectionValues(bool IsVisible) : Message(147);
}
