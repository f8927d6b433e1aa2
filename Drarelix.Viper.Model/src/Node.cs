using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Object;
using ModelUnit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Model;

/// <summary>
/// Defines a processing node in the graph.
/// This is immutable by design, therefore all mutating methods are expressed as Withers (visitors/mutators)
/// </summary>
public abstract partial record Node
{
    /// <summary>
    /// Private, so only the records nested in Node can derive from it. The type switches below can
    /// list every node kind, and any kind without an arm falls to the discard.
    /// </summary>
    private Node(NodeId id, NodeType type, NodeInfo info)
    {
        // Derived records pass their own fixed NodeType here. With-expressions replace these
        // values through the init accessors instead of mutating them.
        Id = id;
        Type = type;
        Info = info;
    }

    /// <summary>
    /// Identifies this node instance
    /// </summary>
    public NodeId Id { get; init; }

    /// <summary>
    /// Defines the node type
    /// </summary>
    public NodeType Type { get; init; }

    /// <summary>
    /// Node information
    /// </summary>
    public NodeInfo Info { get; init; }

    /// <summary>
    /// Finds one input by id, or null when the node has no such input. A Unit node is resolved
    /// through the project on every call, so a unit the project does not know, or one that is
    /// neither Compound nor Function, gives null. A guarded arm whose id does not match falls
    /// through to the discard, so an ApiOutput or Kernel asked for another id gives null.
    /// </summary>
    public InputParameter? FindInput(ParameterId id, Project project, Hardware hardware, LinkedNodePath? linkedNodePath)
    {
        // Order matters for Device. The board id lookup is tried first. The board name is tried
        // only when that lookup fails and a name is set. Without either, only link results are
        // consulted. In the first two cases a dynamic input from the link results wins over a
        // hardware input with the same id. With no link results the dynamic part is null and only
        // hardware inputs remain.
        return this switch
        {
            ApiOutput apiOutput when id == apiOutput.Input.Id => apiOutput.Input,
            Expression expression => expression.Inputs.TryGet(id, out var e) ? e : null,
            Assert assert => assert.Inputs.TryGet(id, out var a) ? a : null,
            Kernel kernel when id == kernel.ShapeInput.Id => kernel.ShapeInput,
            Kernel kernel when id == kernel.EnabledInput.Id => kernel.EnabledInput,
            Unit unit => project.FindUnit(unit.UnitId) switch
            {
                ModelUnit.Compound compound => compound.Nodes.InputParameters.TryGet(id, out var cp) ? cp : null,
                ModelUnit.Function function => function.InputParameters.TryGet(id, out var p1) ? p1 : null,
                _ => null,
            },
            DotNet dotNet => dotNet.Inputs.TryGet(id, out var d) ? d : null,
            ParameterOutput parameterOutput when id == parameterOutput.Input.Id => parameterOutput.Input,
            Device device when hardware.FindDevice(device.BoardId, device.DeviceId) is { } h =>
                project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.GetValueOrDefault(id)
                ?? h.Inputs.Entities.GetValueOrDefault(id),
            Device { BoardName: not null } device =>
                project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.GetValueOrDefault(id)
                ?? hardware.FindDevice(device.BoardName, device.DeviceId)?.Inputs.Entities.GetValueOrDefault(id),
            Device => project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.GetValueOrDefault(id),
            _ => null,
        };
    }

    /// <summary>
    /// Lists all inputs and never returns null. An unknown unit, a Device with neither link results
    /// nor a hardware match, and kinds without an arm all give an empty sequence. For a Device,
    /// hardware inputs come first and dynamic inputs follow. Concat keeps both, so an id present in
    /// both appears twice here, while FindInput returns only the dynamic one.
    /// </summary>
    public IEnumerable<InputParameter> FindInputs(Project project, Hardware hardware, LinkedNodePath? linkedNodePath)
    {
        // Kinds with fixed parameters get a new collection on each call, built from computed
        // properties.
        return this switch
        {
            ApiOutput apiOutput => [apiOutput.Input],
            Expression expression => expression.Inputs.Entities.Values,
            Assert assert => assert.Inputs.Entities.Values,
            Kernel kernel => [kernel.ShapeInput, kernel.EnabledInput],
            Unit unit => project.FindUnit(unit.UnitId) switch
            {
                ModelUnit.Compound compound => compound.Nodes.InputParameters.Entities.Values,
                ModelUnit.Function function => function.InputParameters.Entities.Values,
                _ => Enumerable.Empty<InputParameter>(),
            },
            DotNet dotNet => dotNet.Inputs.Entities.Values,
            ParameterOutput parameterOutput => [parameterOutput.Input],
            Device device when hardware.FindDevice(device.BoardId, device.DeviceId) is { } h =>
                h.Inputs.Entities.Values.Concat(project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.Values ?? []),
            Device { BoardName: not null } device =>
                (hardware.FindDevice(device.BoardName, device.DeviceId)?.Inputs.Entities.Values ?? [])
                .Concat(project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.Values ?? []),
            Device => project.LinkResults?.GetDynamicInputs(linkedNodePath, Id).Entities.Values ?? [],
            _ => Enumerable.Empty<InputParameter>(),
        };
    }

    /// <summary>
    /// Takes no hardware, because Device outputs come only from link results. A Device in a project
    /// with no link results has no outputs. ApiOutput, Assert and ParameterOutput have no arm and
    /// give null.
    /// </summary>
    public OutputParameter? FindOutput(ParameterId id, Project project, LinkedNodePath? linkedNodePath)
    {
        // Guarded arms fall through to the discard when the id differs, giving null.
        return this switch
        {
            ApiInput apiInput when id == apiInput.Output.Id => apiInput.Output,
            Expression expression when id == expression.Output.Id => expression.Output,
            Kernel kernel when id == kernel.Output.Id => kernel.Output,
            Unit unit => project.FindUnit(unit.UnitId) switch
            {
                ModelUnit.Compound compound => compound.Nodes.OutputParameters.TryGet(id, out var op) ? op : null,
                ModelUnit.Function function => function.OutputParameters.TryGet(id, out var p1) ? p1 : null,
                _ => null,
            },
            DotNet dotNet => dotNet.Outputs.TryGet(id, out var p) ? p : null,
            ParameterInput parameterInput when id == parameterInput.Output.Id => parameterInput.Output,
            Constant constant when id == constant.Output.Id => constant.Output,
            Device => project.LinkResults?.GetDynamicOutputs(linkedNodePath, Id).Entities.GetValueOrDefault(id),
            _ => null,
        };
    }

    /// <summary>
    /// Covers the same cases as FindOutput, never returns null, and is empty when nothing matches.
    /// ApiInput, Expression, Kernel, ParameterInput and Constant always give exactly one element.
    /// </summary>
    public IEnumerable<OutputParameter> FindOutputs(Project project, LinkedNodePath? linkedNodePath)
    {
        // A Unit is looked up in the project on each call, so the result follows the current unit
        // definition rather than a copy held by the node.
        return this switch
        {
            ApiInput apiInput => [apiInput.Output],
            Expression expression => [expression.Output],
            Kernel kernel => [kernel.Output],
            Unit unit => project.FindUnit(unit.UnitId) switch
            {
                ModelUnit.Compound compound => compound.Nodes.OutputParameters.Entities.Values,
                ModelUnit.Function function => function.OutputParameters.Entities.Values,
                _ => Enumerable.Empty<OutputParameter>(),
            },
            DotNet dotNet => dotNet.Outputs.Entities.Values,
            ParameterInput parameterInput => [parameterInput.Output],
            Constant constant => [constant.Output],
            Device => project.LinkResults?.GetDynamicOutputs(linkedNodePath, Id).Entities.Values ?? [],
            _ => Enumerable.Empty<OutputParameter>(),
        };
    }

    /// <summary>
    /// Prints this node in [Identifier] Identifier format
    /// </summary>
    public override string ToString() => $"[{Id}] {ToIdentifier()}";

    /// <summary>
    /// Define an identifier printout of the node. Useful for debugging.
    /// </summary>
    public virtual string ToIdentifier() => Type.ToString();

    /// <summary>
    /// Processes an API input tensor
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="SourceParameterName"></param>
    /// <param name="Description"></param>
    /// <param name="Shape">The shape of this input</param>
    /// <param name="ValueType">The primitive value type of this input</param>
    /// <param name="Frequency"></param>
    public sealed partial record ApiInput(
        NodeId Id,
        NodeInfo Info,
        string SourceParameterName,
        string Description,
        Shape Shape,
        ImValueType ValueType,
        double Frequency
    ) : Node(Id, NodeType.ApiInput, Info)
    {
        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string UnitName => "API Input Tensor";

        /// <summary>
        /// Describes the node
        /// </summary>
        public string UnitDescription => "Defines an API input parameter.";

        /// <summary>
        /// Computed on every read rather than stored, so it follows the current Description and is
        /// not part of the record's value equality. FindOutput compares the requested id against
        /// this value.
        /// </summary>
        public OutputParameter Output => OutputParameter.Tensor("value", "Value", Description);

        /// <inheritdoc />
        public override string ToIdentifier() => "ApiInput";
    }

    /// <summary>
    /// Expose a tensor as an output of a graph
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="SourceParameterName"></param>
    /// <param name="Description"></param>
    public sealed record ApiOutput(
        NodeId Id,
        NodeInfo Info,
        string SourceParameterName,
        string Description
    ) : Node(Id, NodeType.ApiOutput, Info)
    {
        public string UnitName => "API Output Tensor";
        public string UnitDescription => "Defines an API output parameter.";

        /// <summary>
        /// Computed on every read from Description, so it is not part of record equality. FindInput
        /// matches only this input's id for an ApiOutput.
        /// </summary>
        public InputParameter Input => InputParameter.Tensor("value", "Value", Description);

        /// <inheritdoc />
        public override string ToIdentifier() => "ApiOutput";
    }

    /// <summary>
    /// Processes a calculation and returns the results.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="Inputs">The inputs</param>
    /// <param name="Output">The result</param>
    /// <param name="ExpressionText">The expression to calculate the result from the inputs</param>
    public sealed record Expression(
        NodeId Id,
        NodeInfo Info,
        EntityCollection<ParameterId, InputParameter> Inputs,
        OutputParameter Output,
        string ExpressionText
    ) : Node(Id, NodeType.Expression, Info)
    {
        public string UnitName => "Expression";
        public string UnitDescription => "Node output defined by an IMAI expression.";

        /// <inheritdoc />
        public override string ToIdentifier() => "Expression: " + ExpressionText;
    }

    /// <summary>
    /// Processes an assert of N number of assert expressions.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="Inputs">The input collection</param>
    /// <param name="Tests">The tests</param>
    public sealed record Assert(
        NodeId Id,
        NodeInfo Info,
        EntityCollection<ParameterId, InputParameter> Inputs,
        EntityCollection<int, AssertTest> Tests
    ) : Node(Id, NodeType.Assert, Info)
    {
        public string UnitName => "Assert";
        public string UnitDescription => "Assert expressions";

        /// <inheritdoc />
        public override string ToIdentifier() => "Assert: " + string.Join(" | ", Tests.Ids.Select(id => Tests.Entities[id].ExpressionText));
    }

    /// <summary>
    /// Specifies a kernel to be trained.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="ResourceName">The resource name of this kernel</param>
    /// <param name="ExternalParameterName">Sets the external name of this trainable parameter</param>
    public sealed record Kernel(NodeId Id, NodeInfo Info, string ResourceName, string ExternalParameterName)
        : Node(Id, NodeType.Kernel, Info)
    {
        public string UnitName => "Kernel";

        /// <summary>
        /// ShapeInput and EnabledInput are fixed for every kernel and matched by id in FindInput.
        /// FindInputs lists them in this order.
        /// </summary>
        public InputParameter ShapeInput => InputParameter.Shape(
            "shape", "Shape", "Shape of kernel"
        );

        public InputParameter EnabledInput => InputParameter.Boolean(
            "enabled", "Enabled", "If kernel is enabled or not", true
        );

        /// <summary>
        /// Computed on each read like the inputs above, so none of the three parameters takes part
        /// in record equality.
        /// </summary>
        public OutputParameter Output => OutputParameter.Tensor(
            "value", "Value", "Trainable kernel tensor, usually weights or biases"
        );

        /// <inheritdoc />
        public override string ToIdentifier() => "Kernel";
    }


    /// <summary>
    /// Specifies a recurrency operation.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    public sealed record Recurrent(NodeId Id, NodeInfo Info) : Node(Id, NodeType.Recurrent, Info)
    {
        /// <summary>
        /// Recurrent has no arm in FindInput, FindInputs, FindOutput or FindOutputs. Its four
        /// parameters are reachable only through these properties, and those lookups on a Recurrent
        /// node give null or an empty sequence.
        /// </summary>
        public InputParameter Input => InputParameter.Tensor(
            "input", "Input", "Input data"
        );

        public OutputParameter Output => OutputParameter.Tensor(
            "output", "Output", "Output data"
        );

        public InputParameter KernelInput => InputParameter.Tensor(
            "kernel_input", "Kernel Input", "Kernel input data"
        );

        public OutputParameter KernelOutput => OutputParameter.Tensor(
            "kernel_output", "Kernel Output", "Kernel output data"
        );

        /// <inheritdoc />
        public override string ToIdentifier() => "Recurrent";
    }

    /// <summary>
    /// Specifies a layer operation.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="KerasJsonBinding">The member name of the layer object</param>
    public sealed record Layer(NodeId Id, NodeInfo Info, string KerasJsonBinding)
        : Node(Id, NodeType.Layer, Info)
    {
        /// <summary>
        /// Layer has no arm in the Find methods either, so these two parameters are reachable only
        /// through the properties, and those lookups give null or an empty sequence.
        /// </summary>
        public InputParameter Input => InputParameter.Tensor(
            "input", "Input", "Input data"
        );

        public OutputParameter Output => OutputParameter.Tensor(
            "output", "Output", "Output data"
        );

        /// <inheritdoc />
        public override string ToIdentifier() => "UnitLayer";
    }

    /// <summary>
    /// Defines a parameterized node.
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Type">The node type</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="ParameterValueOverrides">
    /// Defines parameter value overrides for this node that will be applied as properties to the loaded node
    /// </param>
    public abstract record ParameterizedNode(
        NodeId Id,
        NodeType Type,
        NodeInfo Info,
        EntityCollection<ParameterId, object> ParameterValueOverrides
    ) : Node(Id, Type, Info);

    /// <summary>
    /// Builds a unit node with the specified unit ID and parameter override collection. The input and output parameter collections are built from
    /// the unit definition later
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="UnitId">The unit ID</param>
    /// <param name="ParameterValueOverrides">The override parameter values</param>
    public sealed record Unit(
        NodeId Id,
        NodeInfo Info,
        UnitId UnitId,
        EntityCollection<ParameterId, object> ParameterValueOverrides
    ) : ParameterizedNode(Id, NodeType.Unit, Info, ParameterValueOverrides)
    {
        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => $"Unit: {UnitId}";
    }

    /// <summary>
    /// Builds a managed code node and allows specifying custom user interface events
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="AssemblyName">The path to the assembly relative to where the CLI is located</param>
    /// <param name="ClassName">The class name this node resides in</param>
    /// <param name="MethodName">The method this node invokes</param>
    /// <param name="UiEvents">The user interface events this node supports, if any</param>
    /// <param name="Inputs">Node inputs</param>
    /// <param name="Outputs">Node outputs</param>
    /// <param name="ParameterValueOverrides">Default parameter value overrides</param>
    public sealed record DotNet(
        NodeId Id,
        NodeInfo Info,
        string AssemblyName,
        string ClassName,
        string MethodName,
        UiEvents UiEvents,
        EntityCollection<ParameterId, InputParameter> Inputs,
        EntityCollection<ParameterId, OutputParameter> Outputs,
        EntityCollection<ParameterId, object> ParameterValueOverrides
    ) : ParameterizedNode(Id, NodeType.DotNet, Info, ParameterValueOverrides)
    {
        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string UnitName => "Built In";

        /// <summary>
        /// Describes the node
        /// </summary>
        public string UnitDescription => "Node implemented in .Net";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => "Dotnet: " + ClassName + "." + MethodName;
    }

    /// <summary>
    /// Allows users to define parameters that can feed into other nodes
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="ExternalInput">The external input parameter</param>
    /// <param name="KerasJsonBinding">The member name of the layer object</param>
    public sealed record ParameterInput(NodeId Id, NodeInfo Info, InputParameter ExternalInput, string KerasJsonBinding)
        : Node(Id, NodeType.ParameterInput, Info)
    {
        /// <summary>
        /// The internal output parameter
        /// </summary>
        public OutputParameter Output =>
            OutputParameter.Create(ExternalInput.ValueType, "value", "Value", ExternalInput.Description);

        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string? UnitName => $"{ExternalInput.ValueType} Input";

        /// <summary>
        /// Describes the node
        /// </summary>
        public string UnitDescription => $"Defines a {ExternalInput.ValueType} value input parameter";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => $"{ExternalInput.ValueType}ParameterInput: {ExternalInput.Id.Name}";
    }

    /// <summary>
    /// Allows users to define parameters that can feed into other nodes
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="ValueType">The constant value type</param>
    /// <param name="Value">The value object defining the value</param>
    public sealed record Constant(NodeId Id, NodeInfo Info, ParameterValueType ValueType, object Value)
        : Node(Id, NodeType.Constant, Info)
    {
        /// <summary>
        /// The internal output parameter
        /// </summary>
        public OutputParameter Output => OutputParameter.Create(ValueType, "value", "Value", "Constant value");

        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string? UnitName => $"{ValueType} Constant";

        /// <summary>
        /// Describes the node
        /// </summary>
        public string UnitDescription => $"Defines a {ValueType} value constant";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => $"{ValueType} Constant";
    }

    /// <summary>
    /// Allows users to define parameters that can feed into other nodes
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="ExternalOutput">The external output parameter</param>
    public sealed record ParameterOutput(NodeId Id, NodeInfo Info, OutputParameter ExternalOutput)
        : Node(Id, NodeType.ParameterOutput, Info)
    {
        /// <summary>
        /// The internal input parameter
        /// </summary>
        public InputParameter Input =>
            InputParameter.Create(ExternalOutput.ValueType, "value", "Value", ExternalOutput.Description);

        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string? UnitName => $"{ExternalOutput.ValueType} Output";

        /// <summary>
        /// Describes the node
        /// </summary>
        public string UnitDescription => $"Defines a {ExternalOutput.ValueType} value output parameter";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => $"{ExternalOutput.ValueType}ParameterOutput: {ExternalOutput.Id.Name}";
    }

    /// <summary>
    /// Defines a list of predefined labels
    /// </summary>
    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="Width">The width of the labels</param>
    /// <param name="Height">The height of the labels</param>
    /// <param name="Labels">The list of labels</param>
    public sealed record LabelList(NodeId Id, NodeInfo Info, double Width, double Height, IImmutableList<string> Labels)
        : Node(Id, NodeType.LabelList, Info)
    {
        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string? UnitName => "Predefined Labels";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => "LabelList: [" + string.Join(",", Labels) + "]";
    }

    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="TargetFolder">The folder the images will be saved in.</param>
    /// <param name="FileNameTemplate">
    /// This template governs how the file should be named upon storage. It consists of a template
    /// file where the following tags can be included with square brackets. [Frame number],
    /// [Class label], [Timestamp]. Timestamp is formatted using System.DateTime.
    /// ToString();
    /// </param>
    /// <param name="BurstMode">Do not wait for user input in between images.</param>
    /// <param name="FileType">The JPG or RAW encoding to use.</param>
    /// <param name="SelectedCamera">Specifies the camera to shoot with.</param>
    /// <param name="SelectedCameraSettings">Overrides the camera settings for this node.</param>
    public sealed record ImageCollection(
        NodeId Id,
        NodeInfo Info,
        FileSystemPath TargetFolder,
        string FileNameTemplate,
        bool BurstMode,
        ImageFileType FileType,
        CameraId? SelectedCamera,
        CameraSettings SelectedCameraSettings
    ) : Node(Id, NodeType.ImageCollection, Info)
    {
        /// <summary>
        /// Defines the unit name
        /// </summary>
        public string? UnitName => "Image Collection";

        /// <summary>
        /// Prints this node in [Identifier] Identifier format
        /// </summary>
        public override string ToIdentifier() => $"ImageCollection: {TargetFolder}";
    }

    /// <param name="Id">The node instance ID</param>
    /// <param name="Info">Node information (position and display title)</param>
    /// <param name="BoardId">Specifies the hardware board that makes up this device</param>
    /// <param name="BoardName">The name of the hardware board</param>
    /// <param name="DeviceId">Specifies the device id</param>
    /// <param name="ParameterValueOverrides">The override parameter values</param>
    public sealed record Device(
        NodeId Id,
        NodeInfo Info,
        BoardId BoardId,
        string BoardName,
        DeviceId DeviceId,
        EntityCollection<ParameterId, object> ParameterValueOverrides
    ) : ParameterizedNode(Id, NodeType.Device, Info, ParameterValueOverrides)
    {
        /// <inheritdoc />
        public override string ToString() => $"[{Id}] Device: {BoardId.Id}.{DeviceId.Id}";
    }
}
