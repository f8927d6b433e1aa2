/*
 * Supplies a kernel node's value from the unit's parameter overrides once every incoming wire has
 * a value, then adds it to each outgoing wire. Outside a unit it returns true without writing any
 * value. If the override exists but holds null, a Float32 buffer tensor is created from a shape,
 * taken from an override or from the wire into the shape input.
 */
using Brirotra;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildKernelNode
{
  public static bool Build(LinkedUnit context, Kernel node)
  {
    var connections = context.GetConnectionsByTarget(node).ToList();
    // An unwired kernel is an error, while a wired one whose values are still missing yields
    // false.
    if (!connections.Any())
      throw new Exception("Parameter node not connected!");
    if (!connections.All(x => context.Values.ContainsKey(x)))
      return false;

    var type = ImValueType.Float32;

    // kernels should only live within Unit side
    if (context.Node is not Unit unit) return true;

    // A missing override key throws, but a key present with a null value moves on to building a
    // tensor from a shape.
    if (!unit.ParameterValueOverrides.TryGet(new(node.ExternalParameterName), out var val)) // resource is typed as `any` and its value it not known aka NULL
      throw new DrarelixException("No such resource key (" + node.ResourceName + ")");

    if (val == null)
    {
      // obtain shape from either parameter override
      if (!unit.ParameterValueOverrides.TryGet(node.ShapeInput.Id, out var shapeVal) || shapeVal is not Shape shape)
      {
        // or obtain shape from a wire
        var shapeConnection = context.GetConnectionsByTarget(node).SingleOrDefault(x => x.TargetParameterId == node.ShapeInput.Id);
        // SingleOrDefault also throws if more than one wire targets the shape input.
        if (shapeConnection == null) throw new DrarelixException("Connection missing");
        shape = (Shape)context.Values[shapeConnection];
      }

      if (shape == null) throw new DrarelixException("Shape missing");

      val = new Tensor(shape, type, MemorySegment.Buffer, shape.EmptyArray(type.GetCliType()), null);
    }

    foreach (var connection in context.GetConnectionsBySource(node))
    {
      // Raw arrays are stored as read-only buffers rather than as plain arrays.
      if (val is Array a)
        val = a.ToReadonlyBuffer();

      context.Values.Add(connection, val);
    }

    return true;
  }
}
