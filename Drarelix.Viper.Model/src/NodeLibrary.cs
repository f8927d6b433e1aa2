/*
 * Builds an immutable catalogue of placeable node types, keyed by path and name. Every add method
 * returns a new library and leaves the current one unchanged. Callers start from Empty and chain
 * AddBuiltInNodes, AddDevelopmentNodes and AddUnitLibrary, each extending the result of the
 * previous call. All the private helpers lead into AddEntry. It derives the dictionary key and
 * stores a NodeLibraryEntry with the display path, name, icon file and the NodeTemplate a node is
 * created from. Unit-backed entries are filtered by tags and feature flags before they are added.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using GalnoZo.Embryo.Entities;


namespace Drarelix.Viper.Model;

/// <summary>
/// The record is never changed in place, since updates go through `with` in AddEntry. An instance
/// already handed out keeps its entries while new libraries are built from it.
/// </summary>
public record NodeLibrary(IImmutableDictionary<string, NodeLibraryEntry> Entries)
{
    /// <summary>
    /// Shared starting point with no entries; because adds return new instances, this static itself
    /// never gains entries.
    /// </summary>
    public static readonly NodeLibrary Empty = new(ImmutableDictionary<string, NodeLibraryEntry>.Empty);
    /// <summary>
    /// Registers a fixed set of nodes: eight parameter inputs, one tensor output, an assert, a
    /// free-form expression, twenty example expressions, a label list, a constant and an image
    /// collection. Names must stay unique within a path, because AddEntry rejects a repeated key
    /// that has a different entry.
    /// </summary>
    public NodeLibrary AddBuiltInNodes()
    {
        // In each call the first argument is the folder and the second the entry name, so this
        // call's key becomes "/Data Interfaces/Input Types/Input Tensor". The free-form Expression
        // entry starts with empty text, an Unknown return type and one Unknown input. The label
        // array is wrapped by ImmutableCollectionsMarshal without a copy, and nothing else holds a
        // reference to it.
        return AddParameterInput("/Data Interfaces/Input Types", "Input Tensor", "Untitled Tensor", "InputTensor_64x.png", ParameterValueContract.Tensor.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input Integer", "Untitled Integer", "InputInteger_64x.png", ParameterValueContract.Integer.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input Real", "Untitled Real", "InputReal_64x.png", ParameterValueContract.Real.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input String", "Untitled String", "InputString_64x.png", ParameterValueContract.String.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input File", "Untitled File", "InputFile_64x.png", ParameterValueContract.FileReference.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input Directory", "Untitled Directory", "InputFile_64x.png", ParameterValueContract.DirectoryReference.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input Boolean", "Untitled Boolean", "InputBoolean_64x.png", ParameterValueContract.Boolean.Default)
            .AddParameterInput("/Data Interfaces/Input Types", "Input Shape", "Untitled Shape", "InputShape_64x.png", ParameterValueContract.Shape.Default)
            .AddParameterOutput("/Data Interfaces/Output Types", "Output Tensor", "Untitled Output", "OutputNode_64x.png", ParameterValueType.Tensor)
            .AddAssert("/Utilities/Expressions", "Assert", null, "Input0 != Input1", "{Input0} is not equal to {Input1}", ("Input0", ParameterValueContract.Integer.Default), ("Input1", ParameterValueContract.Integer.Default))
            .AddExpression("/Utilities/Expressions", "Expression", null, string.Empty, ParameterValueType.Unknown, ("Unknown", new ParameterValueContract.Unknown()))
            .AddSampleExpression("/Utilities/Expressions/Examples/Tensor", "Tensor frequency", "Input.rate", ParameterValueType.Real, ("Input", ParameterValueContract.Tensor.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Tensor", "Tensor Shape", "Input.shape", ParameterValueType.Shape, ("Input", ParameterValueContract.Tensor.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Tensor", "Tensor Rank", "Input.shape.count", ParameterValueType.Integer, ("Input", ParameterValueContract.Tensor.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Tensor", "Tensor Size", "Input.shape.flat", ParameterValueType.Integer, ("Input", ParameterValueContract.Tensor.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Add", "A+B", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Sub", "A-B", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Div", "A/B", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Mul", "A*B", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Abs", "Input.abs", ParameterValueType.Real, ("Input", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Max", "A.max(B)", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Min", "A.min(B)", ParameterValueType.Real, ("A", ParameterValueContract.Real.Default), ("B", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Pow", "X.pow(Power)", ParameterValueType.Real, ("X", ParameterValueContract.Real.Default), ("Power", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Log", "X.log(Base)", ParameterValueType.Real, ("X", ParameterValueContract.Real.Default), ("Base", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Floor", "Input.floor", ParameterValueType.Integer, ("Input", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Ceil", "Input.ceil", ParameterValueType.Integer, ("Input", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Round", "Input.round", ParameterValueType.Integer, ("Input", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Math", "Trunc", "Input.trunc", ParameterValueType.Integer, ("Input", ParameterValueContract.Real.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Shape", "Shape Rank", "Shape.count", ParameterValueType.Integer, ("Shape", ParameterValueContract.Shape.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Shape", "Shape Size", "Shape.flat", ParameterValueType.Integer, ("Shape", ParameterValueContract.Shape.Default))
            .AddSampleExpression("/Utilities/Expressions/Examples/Shape", "Shape Axis", "Shape.size(Axis)", ParameterValueType.Integer, ("Shape", ParameterValueContract.Shape.Default), ("Axis", ParameterValueContract.Integer.Default))
            .AddEntry("/Annotation", "Predefined Labels", "DataNode_64x.png", new NodeTemplate.LabelList("Predefined Labels", 120d, 120d, ImmutableCollectionsMarshal.AsImmutableArray(new string[] {"MyLabel1", "MyLabel2"})))
            .AddEntry("/Utilities/Expressions", "Constant Value", "InputTensor_64x.png", new NodeTemplate.Constant("My Value", ParameterValueType.Integer, null))
            .AddEntry("/Data Collection", "Image Collection", "DataNode_64x.png", new NodeTemplate.ImageCollection("Image collection"));
    }

    /// <summary>
    /// Returns this same instance, so chaining it adds no entries.
    /// </summary>
    public NodeLibrary AddDevelopmentNodes()
    {
        return this;
    }

    /// <summary>
    /// A unit is kept unless at least one of its tags is a HideInLibrary tag.
    /// </summary>
    private static bool ShowInLibrary(Unit unit) => !unit.Info.Tags.OfType<UnitTag.HideInLibrary>().Any();
    /// <summary>
    /// Units without an Experimental tag always pass; tagged units pass only when
    /// experimentalFeaturesEnabled is true.
    /// </summary>
    private static bool ShowExperimental(Unit unit, bool experimentalFeaturesEnabled) =>
        !unit.Info.Tags.OfType<UnitTag.Experimental>().Any() || experimentalFeaturesEnabled;

    /// <summary>
    /// Same rule as ShowExperimental, applied to DebugBuild tags and debugBuildFeaturesEnabled.
    /// </summary>
    private static bool ShowDebugBuild(Unit unit, bool debugBuildFeaturesEnabled) =>
        !unit.Info.Tags.OfType<UnitTag.DebugBuild>().Any() || debugBuildFeaturesEnabled;

    /// <summary>
    /// Adds one entry for each unit that passes every filter, each with a Unit template that refers
    /// to the unit by its id.
    /// </summary>
    public NodeLibrary AddUnitLibrary(
        UnitLibrary library,
        bool experimentalFeaturesEnabled,
        bool debugBuildFeaturesEnabled)
    {
        // Units with a null or empty display path or display name are skipped. Aggregate seeds
        // with this library and passes each result into the next AddEntry, so if no unit passes,
        // this same instance is returned. Compound units get the compound icon and all others the
        // native icon. Two accepted units with the same path and name produce the same key, and
        // AddEntry then throws unless their entries compare equal.
        return library.Units.Values
            .Where(u =>
                !string.IsNullOrEmpty(u.Info.DisplayPath) &&
                !string.IsNullOrEmpty(u.Info.DisplayName) &&
                ShowInLibrary(u) &&
                ShowExperimental(u, experimentalFeaturesEnabled) &&
                ShowDebugBuild(u, debugBuildFeaturesEnabled))
            .Aggregate(this, (lib, u) => lib
                .AddEntry(u.Info.DisplayPath, u.Info.DisplayName, u is Unit.Compound ? "CompoundNode_64x.png" : "NativeNode_64x.png", new NodeTemplate.Unit(null, u.Id, null)));
    }

    /// <summary>
    /// Builds an Assert template whose inputs are the given name/contract pairs, with exactly one
    /// test that pairs the test expression with its error message.
    /// </summary>
    private NodeLibrary AddAssert(
        string path,
        string name,
        string? defaultNodeName,
        string testExpression,
        string errorMessage,
        params (string, ParameterValueContract)[] inputs)
    {
        return AddEntry(
            path,
            name,
            "ExpressionNode_64x.png",
            new NodeTemplate.Assert(defaultNodeName, EntityCollection<string, ParameterValueContract>.Empty.AddRange(inputs), ImmutableArray.Create(new AssertTest(testExpression, errorMessage))));
    }

    /// <summary>
    /// Builds an Expression template from the named inputs, the declared return type and the
    /// expression text; defaultNodeName may be null, as the built-in Expression entry passes.
    /// </summary>
    private NodeLibrary AddExpression(
        string path,
        string name,
        string? defaultNodeName,
        string expression,
        ParameterValueType returns,
        params (string, ParameterValueContract)[] inputs)
    {
        return AddEntry(
            path,
            name,
            "ExpressionNode_64x.png",
            new NodeTemplate.Expression(defaultNodeName, EntityCollection<string, ParameterValueContract>.Empty.AddRange(inputs), returns, expression));
    }

    private NodeLibrary AddSampleExpression(
        string path,
        string name,
        string expression,
        ParameterValueType returns,
        params (string, ParameterValueContract)[] inputs)
    {
        // Passes the entry name as the default node name as well, so the "Add" example creates a
        // node already named "Add".
        return AddExpression(path, name, name, expression, returns, inputs);
    }

    /// <summary>
    /// userName becomes the template's first argument (for example "Untitled Tensor"), and
    /// valueContract sets the value the input accepts.
    /// </summary>
    private NodeLibrary AddParameterInput(string path, string name, string userName, string icon, ParameterValueContract valueContract) =>
        AddEntry(path, name, icon, new NodeTemplate.ParameterInput(userName, valueContract));

    /// <summary>
    /// Unlike inputs, an output takes only a value type, not a contract with a default.
    /// </summary>
    private NodeLibrary AddParameterOutput(string path, string name, string userName, string icon, ParameterValueType valueType) =>
        AddEntry(path, name, icon, new NodeTemplate.ParameterOutput(userName, valueType));

    private NodeLibrary AddEntry(string path, string name, string icon, NodeTemplate nodeTemplate)
    {
        // The key is path + "/" + name; for example "/Annotation" and "Predefined Labels" give
        // "/Annotation/Predefined Labels", while the entry keeps path and name as separate fields.
        // With the ImmutableDictionary that Empty uses, Add throws ArgumentException when the key
        // already holds a different value, and returns the dictionary unchanged when the value is
        // equal.
        return this with
        {
            Entries = this.Entries.Add(
                path + "/" + name, new NodeLibraryEntry(path, name, icon, nodeTemplate))
        };
    }
}

/// <summary>
/// One catalogue item: folder path, display name, icon file name and the template a node is created
/// from.
/// </summary>
public sealed record NodeLibraryEntry(string Path, string Name, string Icon, NodeTemplate NodeTemplate);
