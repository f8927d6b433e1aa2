/*
 * Edits graph nodes without changing them: each editing method builds a copy with a record `with`
 * expression, so callers must keep the returned value. The generic setters keep the caller's node
 * subtype, while the typed adders extend the inputs, outputs, tests, overrides or labels of one
 * node kind. Two read helpers resolve a .NET node's reflected method and a display name for any
 * node.
 */
using System.Reflection;
using Drarelix.Viper.Model;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model.Extensions;

public static class NodeExtensions
{
    public static T SetUserName<T>(this T node, string userName)
        where T : Node
    {
        // Only Info is replaced, and Info itself is copied with just UserName changed; every other
        // member carries over to the copy.
        var nodeCopy = (T)node with { Info = node.Info with { UserName = userName } };

        return nodeCopy;
    }

    public static T SetIsEnabled<T>(this T node, bool isEnabled)
        where T : Node
    {
        var nodeCopy = (T)node with { Info = node.Info with { IsEnabled = isEnabled } };

        return nodeCopy;
    }

    public static T SetPosition<T>(this T node, Point position)
        where T : Node
    {
        var nodeCopy = (T)node with { Info = node.Info with { Position = position } };

        return nodeCopy;
    }

    public static T Move<T>(this T node, double deltaX, double deltaY)
        where T : Node
    {
        // Moves relative to the current position: a node at (10, 20) moved by (5, -3) ends at (15,
        // 17).
        var nodeCopy = (T)node with { Info = node.Info with { Position = new Point(node.Info.Position.X + deltaX, node.Info.Position.Y + deltaY) } };

        return nodeCopy;
    }

    public static Node.Expression AddInputParameter(
        this Node.Expression node,
        InputParameter inputParameter
    )
    {
        var nodeCopy = node with { Inputs = node.Inputs.Add(inputParameter.Id, inputParameter) };

        return nodeCopy;
    }

    public static Node.Assert AddInputParameter(
        this Node.Assert node,
        InputParameter inputParameter
    )
    {
        var nodeCopy = node with { Inputs = node.Inputs.Add(inputParameter.Id, inputParameter) };

        return nodeCopy;
    }

    public static Node.Assert AddAssertTest(this Node.Assert node, string expressionText, string errorMessage)
    {
        // A new test id is one above the highest current id, or 1 when there are none. With ids 1
        // and 3 the new test gets 4, so gaps left by removed tests are not refilled.
        var newId = node.Tests.Ids.Any() ? node.Tests.Ids.Max() + 1 : 1;

        var nodeCopy = node with { Tests = node.Tests.Add(newId, new AssertTest(expressionText, errorMessage)) };

        return nodeCopy;
    }

    public static Node.Unit AddParameterValueOverride(
        this Node.Unit node,
        ParameterId parameterId,
        object parameterValue
    )
    {
        // Overrides are keyed by parameter id, and the value is stored as given, without
        // conversion to the parameter's value type.
        var nodeCopy = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(
            parameterId,
            parameterValue
        ) };

        return nodeCopy;
    }

    public static Node.DotNet AddInputParameter(
        this Node.DotNet node,
        InputParameter inputParameter
    )
    {
        var nodeCopy = node with { Inputs = node.Inputs.Add(inputParameter.Id, inputParameter) };

        return nodeCopy;
    }

    public static Node.DotNet AddOutputParameter(
        this Node.DotNet node,
        OutputParameter outputParameter
    )
    {
        var nodeCopy = node with { Outputs = node.Outputs.Add(outputParameter.Id, outputParameter) };

        return nodeCopy;
    }

    public static Node.DotNet AddParameterValueOverride(
        this Node.DotNet node,
        ParameterId parameterId,
        object parameterValue
    )
    {
        var nodeCopy = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(
            parameterId,
            parameterValue
        ) };

        return nodeCopy;
    }

    public static Node.LabelList AddLabels(this Node.LabelList node, params string[] labels)
    {
        // The labels are appended in the order they are passed.
        var nodeCopy = node with { Labels = node.Labels.AddRange(labels) };

        return nodeCopy;
    }

    public static MethodInfo GetMethod(this Node.DotNet node)
    {
        // Resolves the method the same way Execute does for external parameters, but returns the
        // MethodInfo without invoking it.
        var assembly = Assembly.Load(new AssemblyName(node.AssemblyName));

        var method = assembly
            .GetType(node.ClassName)!
            .GetMethod(node.MethodName);

        if (method == null)
        {
            throw new FormatException(
                $"Unable to resolve static method {node.MethodName} in class {node.ClassName}"
            );
        }

        return method;
    }

    public static string GetDisplayName(this Node node, Project project)
    {
        // Parameter nodes are named after their value type, so a ParameterInput whose
        // Output.ValueType is Integer shows as "Integer Input". A node that matches no case falls
        // back to its runtime type name, and so does a parameter node whose Output or Input is
        // null.
        return node switch
        {
            Node.DotNet dotNetNode => "Built In",
            Node.Unit unitNode => project.GetUnitDisplayName(unitNode.UnitId),
            Node.ParameterInput { Output.ValueType: var type } => $"{type} Input",
            Node.ParameterOutput { Input.ValueType: var type } => $"{type} Output",
            Node.LabelList => "Predefined Labels",
            _ => node.GetType().Name,
        };
    }
}
