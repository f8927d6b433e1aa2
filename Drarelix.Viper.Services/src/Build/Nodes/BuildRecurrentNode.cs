/*
 * Prepares a recurrent node by gathering values and scopes from its incoming wires, keyed by
 * target parameter name. While any "kernel_output" wire still lacks a value, it infers a tensor
 * shape from the "input" tensor and stores an unallocated buffer tensor on each such wire. Each of
 * those wires also gets one new scope built from the input's scope, and the method returns false.
 * Once every one of those wires holds a value, building throws NotSupportedException.
 */
using Brirotra;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildRecurrentNode
{
  public static bool Build(LinkedUnit context, Recurrent node)
  {
    Dictionary<string, object?> valueDict = new();
    Dictionary<string, LinkedScope?> linkedScopeDict = new();

    foreach (var connection in context.GetConnectionsByTarget(node))
    {
      var name = connection.TargetConnectorId.ParameterId.Name;

      if (context.Values.TryGetValue(connection, out var value))
        valueDict[name] = value;

      if (context.Scopes.TryGetValue(connection, out var linkedScope))
        linkedScopeDict[name] = linkedScope;
    }

    // Returns false if "input" is unwired or still has no value; it must be a tensor.
    if (!valueDict.TryGetValue("input", out var inputValue))
      return false;
    // The cast throws if the input value is not an ITensor.
    var input = (ITensor)inputValue!;

    if (!IsKernelOutputAssigned(context, node))
    {
      // Infer recurrent output shape
      var shape = new Shape(input.Shape);
      // For example, input shape [8, 16, 32] gives [8, 16], while a one-dimensional shape is kept
      // unchanged.
      if (shape.Count > 1)
        shape.RemoveLast();

      var tensor = new Tensor(shape, input.Type, MemorySegment.Buffer, null, null);
      // The linker's root scope is used if the input connection has no scope.
      var linkedScope = new LinkedScope(linkedScopeDict.GetValueOrDefault("input") ?? context.Linker.Scope);

      foreach (var connection in context.GetConnectionsBySource(node).Where(x => x.SourceParameterId.Name == "kernel_output"))
      {
        context.Values[connection] = tensor;
        context.Scopes[connection] = linkedScope;
      }

      return false;
    }

    throw new NotSupportedException("Building a recurrent kernel is not supported.");
  }

  /// <summary>
  /// With no "kernel_output" wires at all, All returns true, so Build goes straight to the
  /// NotSupportedException.
  /// </summary>
  private static bool IsKernelOutputAssigned(LinkedUnit context, Recurrent node)
  {
    return context.GetConnectionsBySource(node)
      .Where(x => x.SourceParameterId.Name == "kernel_output")
      .All(x => context.Values.ContainsKey(x));
  }
}
