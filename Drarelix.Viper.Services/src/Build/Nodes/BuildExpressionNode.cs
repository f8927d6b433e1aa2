/*
 * Evaluates an expression node once every wire into it has a value and every declared input is
 * wired, and returns false without writing anything until then. Each incoming value is bound to a
 * parser variable named after its target parameter. The text is then parsed and evaluated, and the
 * result is checked against the output's declared type and added to every outgoing wire. The
 * parser is stored on the linker under the node's path before the text is checked or evaluated.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Parser;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildExpressionNode
{
  public static bool Build(LinkedUnit context, Expression node)
  {
    if (!context.GetConnectionsByTarget(node).All(x => context.Values.ContainsKey(x)))
      return false;

    // A declared input with no incoming wire of the same name yields false rather than an error.
    if (!node.Inputs.Ids.All(x => context.GetConnectionsByTarget(node).Any(y => y.TargetConnectorId.ParameterId.Name == x.Name)))
      return false;

    var parser = new ImunitExpressionParser();
    context.Linker.Parsers[$"{context.NodePath}/{node.Id}"] = parser;

    if (string.IsNullOrWhiteSpace(node.ExpressionText))
      throw new DrarelixException("Expression can not be empty.");

    foreach (var connection in context.GetConnectionsByTarget(node))
      parser.SetValue(connection.TargetConnectorId.ParameterId.Name, context.Values[connection]);

    // Line breaks are stripped so that text spread over several lines parses as one expression.
    var val = parser.Parse(node.ExpressionText.Replace("\n", "").Replace("\r", "")).Evaluate(parser, false);

    var type = node.Output.ValueType.GetCliType();
    var valueType = val?.GetType();

    if (valueType != null && !type.IsAssignableFrom(valueType))
    {
      // An array result is accepted for a tensor output even though an array is not assignable to
      // the tensor type.
      if (!(node.Output.ValueType == ParameterValueType.Tensor && valueType.IsArray))
        throw new DrarelixException("Unable to cast expression type " + valueType.Name + " to " + type.Name);
    }

    LinkedScope? scope = null;
    // Only tensors outside the buffer segment carry a scope onto the outgoing wires.
    if (val is ITensor tensor && tensor.Segment != MemorySegment.Buffer)
      scope = context.GetLinkedScope(node);

    foreach (var connection in context.GetConnectionsBySource(node))
    {
      context.Values.Add(connection, val);
      if (scope != null) context.Scopes.Add(connection, scope);
    }

    return true;
  }
}
