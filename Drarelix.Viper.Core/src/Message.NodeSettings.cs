/*
 * Declares the node-setting messages (label width, enabled state, user name, parameter
 * descriptions, selected path) as sealed records nested in Message. Each passes its own tag to the
 * base record, and the bare SetLabelNodeLabelText line adds the base to a record whose parameters
 * are declared with the label node messages.
 */
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record SetLabelNodeLabelText : Message;

    /// <summary>
    /// Each record passes its own constant to the base Message constructor; in this file the
    /// constants run from 140 to 147, none repeated.
    /// </summary>
    public sealed record SetLabelNodeWidth(NodeId NodeId, double Width) : Message(_SetLabelNodeWidthTag);

    /// <summary>
    /// Targets one node by id, unlike SetSelectedNodesIsEnabled, which carries only the flag.
    /// </summary>
    public sealed record SetNodeIsEnabled(NodeId NodeId, bool IsEnabled) : Message(_SetNodeIsEnabledTag);

    /// <summary>
    /// UserName is nullable, so the message may carry no name.
    /// </summary>
    public sealed record SetNodeUserName(NodeId NodeId, string? UserName) : Message(_SetNodeUserNameTag);

    public sealed record SetParameterInputNodeDescription(NodeId NodeId, string? Description) : Message(_SetParameterInputNodeDescriptionTag);

    public sealed record SetParameterOutputNodeDescription(NodeId NodeId, string? Description) : Message(_SetParameterOutputNodeDescriptionTag);

    public sealed record SetSelectedNodesIsEnabled(bool Enabled) : Message(_SetSelectedNodesIsEnabledTag);

    /// <summary>
    /// Carries the same LinkedNodePath type as NavigateToNodePath.
    /// </summary>
    public sealed record SetSelectedPath(LinkedNodePath LinkedNodePath) : Message(_SetSelectedPathTag);

    public sealed partial record SetShowConnectionValues(bool IsVisible) : Message(_SetShowConnectionValuesTag);
}
