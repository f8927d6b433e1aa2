/*
 * Declares an API input node as an input parameter of the linker's input function and binds its
 * tensor to each connection leaving the node, adding a timestamp parameter when timestamp tracking
 * is on.
 */
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildApiInputNode
{
    public static bool Build(LinkedUnit context, Model.Node.ApiInput node)
    {
        var paramName = node.SourceParameterName ?? "data_in";
        // Created in the buffer segment, but DeclareInputParameter moves it to the stack once it
        // is bound to the parameter.
        var buffer = new Tensor(node.Shape, node.ValueType, MemorySegment.Buffer, null, paramName) { Frequency = node.Frequency };
        context.DeclareInputParameter(paramName, buffer, node.Description);
        var scope = context.GetLinkedScope(node);

        Tensor? timestampBuffer = null;
        if (context.Linker.Options.EnableTimestampTracking)
        {
            timestampBuffer = new Tensor(new Brirotra.Shape(2), node.ValueType, MemorySegment.Buffer, null, paramName + "_time");
            context.DeclareInputParameter(paramName + "_time", timestampBuffer, $"Input timestamps for {paramName}");
            scope.Timestamps = timestampBuffer;
        }

        foreach (var connection in context.GetConnectionsBySource(node))
        {
            context.Values.Add(connection, buffer);
            // Scopes are recorded only when a timestamp tensor exists, so these connections get a
            // scope entry here just when tracking is on.
            if (timestampBuffer is not null)
                context.Scopes.Add(connection, scope);
        }

        return true;
    }

    private static FunctionParameter DeclareInputParameter(this LinkedUnit context, string name, ITensor buffer, string description)
    {
        var param = context.Linker.Scope.Input.DeclareParameter(name, ParameterAttributes.Input, description);
        param.Assignment = buffer;
        buffer.Segment = MemorySegment.Stack;

        return param;
    }
}
