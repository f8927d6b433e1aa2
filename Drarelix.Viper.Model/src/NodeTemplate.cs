/*
 * Defines a closed set of immutable node blueprints, one nested record per kind, each holding only
 * the settings needed to build that kind of node. Instantiate turns a blueprint into a concrete
 * Node at a given id, owner unit and canvas position by pattern matching on the record kind. All
 * kinds share one NodeInfo built from the display name, enabled flag, owner and position.
 * Name-keyed input contracts on Expression and Assert go through ConvertInputs to become
 * ParameterId-keyed input parameters.
 */
using Brirotra;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Object;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Drarelix.Viper.Model;

public abstract record NodeTemplate
{
	public string DisplayName { get; init; }

	/// <summary>
	/// Being private, this constructor lets only the nested records derive, so no template kinds
	/// can be added outside this type.
	/// </summary>
	private NodeTemplate(string displayName)
	{
		DisplayName = displayName;
	}

	public sealed record class Expression(
		string DisplayName, 
		EntityCollection<string, ParameterValueContract> InputValueContracts, 
		ParameterValueType OutputValueType, 
		string ExpressionText)
		: NodeTemplate(DisplayName);
	public sealed record class Assert(
		string DisplayName,
		EntityCollection<string, ParameterValueContract> InputValueContracts,
		IImmutableList<AssertTest> Tests) : NodeTemplate(DisplayName);

	public sealed record class ParameterInput(string DisplayName, ParameterValueContract ValueContract) : NodeTemplate(DisplayName);

	/// <summary>
	/// A null Value is replaced by the default of the value type's contract when the node is
	/// instantiated.
	/// </summary>
	public sealed record Constant(string DisplayName, ParameterValueType ValueType, object? Value = null) : NodeTemplate(DisplayName);
	public sealed record ParameterOutput(string DisplayName, ParameterValueType ValueType) : NodeTemplate(DisplayName);

	/// <summary>
	/// ApiInput and ApiOutput have no display-name parameter; every instance is labelled "API
	/// Input" or "API Output".
	/// </summary>
	public sealed record ApiInput(
		string SourceParameterName,
		Shape Shape,
		ImValueType ValueType,
		double Frequency,
		string Description)
		: NodeTemplate("API Input");

	public sealed record ApiOutput(string SourceParameterName, string Description) : NodeTemplate("API Output");

	public sealed record LabelList(string DisplayName, double Width, double Height, ImmutableArray<string> Labels) : NodeTemplate(DisplayName);

	public sealed record ImageCollection(string DisplayName) : NodeTemplate(DisplayName);

	/// <summary>
	/// A null Parameters collection becomes an empty collection on instantiation.
	/// </summary>
	public sealed record Unit(string DisplayName, UnitId UnitId, EntityCollection<ParameterId, object>? Parameters = null) : NodeTemplate(DisplayName);

	public sealed record DotNet(
		string DisplayName,
		string? AssemblyName,
		string ClassName,
		string MethodName,
		UiEvents UiEvents,
		EntityCollection<ParameterId, InputParameter> Inputs,
		EntityCollection<ParameterId, OutputParameter> Outputs,
		EntityCollection<ParameterId, object?> ParameterValueOverrides)
		: NodeTemplate(DisplayName);

	public sealed record Device(
		string DisplayName,
		BoardId BoardId,
		string BoardName,
		DeviceId DeviceId,
		EntityCollection<ParameterId, object?> ParameterValueOverrides)
		: NodeTemplate(DisplayName);

	/// <summary>
	/// Collection passes a null display name and has no case in Instantiate, so instantiating it
	/// reaches the NotSupportedException arm.
	/// </summary>
	public sealed record Collection(ImmutableArray<NodeTemplate> Templates, ImmutableArray<ConnectionTemplate> Connections) : NodeTemplate(displayName: null!);

	/// <summary>
	/// Builds the node for this template; the caller supplies the id, the owning unit and the x and
	/// y position.
	/// </summary>
	public Node Instantiate(NodeId id, UnitId ownerUnitId, double x, double y, bool isEnabled = true)
	{
		var nodeInfo = new NodeInfo(DisplayName, isEnabled, ownerUnitId, new(x, y));
		// Some fields are derived during construction. Expression always gets a single output
		// named "output". Assert tests are keyed by their running count, so three tests get keys
		// 0, 1 and 2 in list order. ParameterInput and ParameterOutput take parameter ids from the
		// node id, so node "n7" yields "n7_input" or "n7_output". ImageCollection starts from
		// fixed defaults: a timestamped folder-name format, Jpg files and the flag turned off.
		return this switch
		{
			Expression (_, var ins, var value, var text) => new Node.Expression(id, nodeInfo, ConvertInputs(ins), OutputParameter.Create(value, "output", "Output"), text),
			Unit (_, var unitId, var parameters) => new Node.Unit(id, nodeInfo, unitId, parameters ?? EntityCollection<ParameterId, object>.Empty),
			Assert (_, var ins, var tests) => new Node.Assert(
				id,
				nodeInfo,
				ConvertInputs(ins),
				tests.Aggregate(EntityCollection<int, AssertTest>.Empty, (acc, t) => acc.Add(acc.Count, t))),
			ParameterInput (var displayName, var contract) => new Node.ParameterInput(id, nodeInfo, InputParameter.Create(contract, id.Id + "_input", displayName), null),
			ParameterOutput (var displayName, var valueType) => new Node.ParameterOutput(id, nodeInfo, OutputParameter.Create(valueType, id.Id + "_output", displayName)),
			LabelList (_, var width, var height, var labels) => new Node.LabelList(id, nodeInfo, width, height, labels),
			ImageCollection => new Node.ImageCollection(id, nodeInfo, default, "Images {0}_{1:yyyy-MM-dd--HH-mm-ss}", false, ImageFileType.Jpg, null, null),
			Constant(_, var valueType, var value) => new Node.Constant(id, nodeInfo, valueType, value ?? ParameterValueContract.FromValueType(valueType).GetDefaultValue()),
			ApiInput(var sourceParamName, var shape, var valueType, var frequency, var description) => new Node.ApiInput(id, nodeInfo, sourceParamName, description, shape, valueType, frequency),
			ApiOutput(var sourceParamName, var description) => new Node.ApiOutput(id, nodeInfo!, sourceParamName, description),
			DotNet (_, var assemblyName, var className, var methodName, var uiEvents, var inputs, var outputs, var parameterValueOverrides) => new Node.DotNet(id, nodeInfo!, assemblyName, className!, methodName!, uiEvents, inputs, outputs, parameterValueOverrides),
			Device (_, var boardId, var boardName, var deviceId, var parameterValueOverrides) => new Node.Device(id, nodeInfo, boardId, boardName, deviceId, parameterValueOverrides),
			_ => throw new NotSupportedException()
		};
	}

	/// <summary>
	/// Rekeys each contract by its name, which also becomes the parameter's id and display name, so
	/// {"a": c} becomes {ParameterId("a"): InputParameter(c, "a", "a")}. An empty input collection
	/// yields an empty collection.
	/// </summary>
	private static EntityCollection<ParameterId, InputParameter> ConvertInputs(EntityCollection<string, ParameterValueContract> inputs)
	{
		return inputs.Ids
			.Aggregate(
				EntityCollection<ParameterId, InputParameter>.Empty,
				(acc, name) => acc.Add(new ParameterId(name), InputParameter.Create(inputs.Entities[name], name, name)));
	}
}
