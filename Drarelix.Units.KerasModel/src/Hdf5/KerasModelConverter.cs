/*
 * Converts a JSON array of Keras layer definitions into UnitLayer objects. ParseNetwork reads each
 * entry's config.name and passes the entry to ParseJsonLayer. ParseJsonLayer looks up class_name
 * through the resolver and, depending on whether the unit is a function unit or a compound unit,
 * builds a dictionary that maps parameter names to values through one of the two GetValues
 * overloads. Both overloads walk the unit's declared parameters or nodes. They read values from
 * the layer JSON through Primitive, at paths given by each binding, and fall back to contract
 * defaults. Weight data comes from the kernel delegate, keyed by the layer name. Nested layer
 * parameters recurse into ParseJsonLayer and keep the outer layer's name.
 */
namespace Drarelix.Units.KerasModel.Hdf5;

using Brirotra;
using Brirotra.Xml;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

public class KerasModelConverter
{
    /// <summary>
    /// The returned array keeps the order of the input array, one UnitLayer per JSON entry.
    /// </summary>
    public static UnitLayer[] ParseNetwork(IUnitResolver resolver, JArray layers, FetchKernel kernel)
    {
        var result = new List<UnitLayer>();

        foreach (var l in layers)
        {
            // Passing true makes SelectToken throw when an entry has no config.name, so every
            // layer must carry a name. That name is later used to fetch its kernels.
            var layerName = l.SelectToken("config.name", true)!.Value<string>()!;
            var layer     = ParseJsonLayer(resolver, kernel, l, layerName);

            result.Add(layer);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Get layer from Keras layer definition.
    /// </summary>
    /// <param name="json">Keras layer definition.</param>
    /// <returns>Brirotra layer.</returns>
    /// <exception cref="ArgumentException">Unknown layer type.</exception>
    private static UnitLayer ParseJsonLayer(IUnitResolver resolver, FetchKernel kernel, JToken json, string layerName)
    {
        var type = (string?)json["class_name"];
        var unit = resolver.GetUnitFromKerasName<Unit>(type!);

        if (unit == null)
        {
            throw new ArgumentException($"Unknown layer '{type}'. You can add your own layer implementations.");
        }

        // Function units and compound units describe their parameters differently, so each goes to
        // its own GetValues overload. Any other Unit subtype throws DrarelixException.
        if (unit is Unit.Function native)
        {
            return new UnitLayer(unit, GetValues(native, resolver, kernel, json, layerName));
        }
        if (unit is Unit.Compound compound)
        {
            return new UnitLayer(unit, GetValues(compound, resolver, kernel, json, layerName));
        }
        throw new DrarelixException($"Unknown unit type {unit.GetType()}");
    }

    /// <summary>
    /// Only parameter-input nodes with an external input and kernel nodes produce entries; every
    /// other node is skipped through continue. Two nodes with the same parameter name make
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    private static Dictionary<string, object?> GetValues(Unit.Compound compound, IUnitResolver resolver, FetchKernel kernel, JToken json, string layerName)
    {
        var values = new Dictionary<string, object?>();

        foreach (var node in compound.Nodes)
        {
            object? value = null;
            string? paramName = null;

            switch (node)
            {
                // The inner switch either sets paramName and breaks out to the Add below, or
                // leaves this node out through continue.
                case Node.ParameterInput input when input.ExternalInput != null:
                {
                    var contract = input.ExternalInput.ValueContract;

                    switch (contract)
                    {
                        case ParameterValueContract.Boolean boolean:
                            paramName = input.ExternalInput.Id.Name;
                            // The binding may be empty, because Primitive returns the contract
                            // default for a blank path and also for a path that matches nothing.
                            value = Primitive(json, input.KerasJsonBinding!, boolean.DefaultValue);
                            break;
                        case ParameterValueContract.Real real:
                            paramName = input.ExternalInput.Id.Name;
                            value = Primitive(json, input.KerasJsonBinding!, real.DefaultValue);
                            break;
                        case ParameterValueContract.Integer integer:
                            paramName = input.ExternalInput.Id.Name;
                            value = Primitive(json, input.KerasJsonBinding!, integer.DefaultValue);
                            break;
                        case ParameterValueContract.String enumValue:
                            paramName = input.ExternalInput.Id.Name;
                            value = Primitive(json, input.KerasJsonBinding!, enumValue.DefaultValue);
                            break;
                        case ParameterValueContract.Shape shape:
                            paramName = input.ExternalInput.Id.Name;
                            // A blank binding uses the contract default. Otherwise, null children
                            // of the selected array are dropped: a Keras batch_input_shape of
                            // [null, 28, 28, 1] becomes Shape(28, 28, 1).
                            value = string.IsNullOrWhiteSpace(input.KerasJsonBinding)
                                ? shape.DefaultValue
                                : new Shape(json.SelectToken(input.KerasJsonBinding)!
                                                .Where(x => x.Type != JTokenType.Null)
                                                .Values<int>()
                                                .ToArray());
                            break;
                        // A regularizer contract is added under its parameter name with a null
                        // value.
                        case ParameterValueContract.Regularizer:
                            paramName = input.ExternalInput.Id.Name;
                            break;
                        // Contract types not listed here add no entry at all, unlike a
                        // regularizer, which adds a null one.
                        default:
                            continue;
                    }

                    break;
                }
                case Node.Kernel kernelNode:
                    paramName = kernelNode.ExternalParameterName;
                    // The delegate receives this layer's name and the node's resource name, and
                    // whatever it returns is stored under the node's external parameter name.
                    value = kernel(layerName, kernelNode.ResourceName);
                    break;
                default:
                    continue;
            }

            // Every path that reaches this line has set paramName, so the null-forgiving operator
            // only silences the compiler.
            values.Add(paramName!, value);
        }

        return values;
    }

    /// <summary>
    /// Every declared parameter gets an entry in declaration order, unless an unsupported kind
    /// throws first.
    /// </summary>
    private static Dictionary<string, object?> GetValues(Unit.Function native, IUnitResolver resolver, FetchKernel kernel, JToken json, string layerName)
    {
        var values = new Dictionary<string, object?>();

        foreach (var p in native.Parameters)
        {
            object? value = null;
            {
                switch (p)
                {
                    // These kinds are not read from JSON and are stored with a null value.
                    case FunctionUnitParameter.External:
                    case FunctionUnitParameter.Handle:
                    case FunctionUnitParameter.Expression:
                    case FunctionUnitParameter.Stream:
                    case FunctionUnitParameter.InputSocket:
                    case FunctionUnitParameter.OutputSocket:
                    case FunctionUnitParameter.ReturnSocket:
                        break;

                    case FunctionUnitParameter.BooleanOption boolean:
                        value = Primitive(json, boolean.Info.JsonBinding, boolean.Contract.DefaultValue);
                        break;
                    case FunctionUnitParameter.DoubleOption @double:
                        value = Primitive(json, @double.Info.JsonBinding, @double.Contract.DefaultValue);
                        break;
                    case FunctionUnitParameter.Int32Option int32:
                        value = Primitive(json, int32.Info.JsonBinding, int32.Contract.DefaultValue);
                        break;
                    case FunctionUnitParameter.FileOption file:
                        // File and directory options have no contract default, so a missing or
                        // blank binding gives null.
                        value = Primitive<string?>(json, file.Info.JsonBinding, null);
                        break;
                    case FunctionUnitParameter.DirectoryOption directory:
                        value = Primitive<string?>(json, directory.Info.JsonBinding, null);
                        break;
                    case FunctionUnitParameter.StringOption @string when @string.Contract.Options == null:
                        value = Primitive(json, @string.Info.JsonBinding, @string.Contract.DefaultValue);
                        break;
                    case FunctionUnitParameter.StringOption @string when @string.Contract.Options != null:
                        {
                            // The JSON value is matched against the option list with object
                            // Equals, and the stored value is the matching option's Value. A text
                            // read through Primitive therefore has to equal an option value of the
                            // same type.
                            var selectedOption = Primitive(json, @string.Info.JsonBinding, @string.Contract.DefaultValue);
                            var selected = @string.Contract.Options.Options.SingleOrDefault(x => Equals(x.Value, selectedOption));

                            value = selected!.Value;
                        }

                        break;
                    case FunctionUnitParameter.Layer model:
                    {
                        // A nested layer must name its JSON path. Passing true to SelectToken also
                        // makes a path that matches nothing throw, rather than yielding null.
                        if (string.IsNullOrWhiteSpace(model.Info.JsonBinding))
                        {
                            throw new FormatException("JSON binding attribute is required.");
                        }
                        var layerJson = json.SelectToken(model.Info.JsonBinding, true)!;

                        // The recursion reuses the outer layerName, so kernels of a wrapped layer
                        // are fetched under the wrapping layer's name.
                        value = ParseJsonLayer(resolver, kernel, layerJson, layerName);
                        break;
                    }
                    case FunctionUnitParameter.Kernel ker:
                        value = kernel(layerName, ker.ResourceKey);
                        break;
                    case FunctionUnitParameter.ShapeOption shape:
                    {
                        if (string.IsNullOrWhiteSpace(shape.Info.JsonBinding))
                        {
                            value = shape.Contract.DefaultValue;
                            break;
                        }

                        value = new Shape(json.SelectToken(shape.Info.JsonBinding)!
                            .Where(x => x.Type != JTokenType.Null)
                            .Values<int>()
                            .ToArray());

                        break;
                    }
                    case FunctionUnitParameter.RegularizerOption node:
                    {
                        if (string.IsNullOrWhiteSpace(node.Info.JsonBinding))
                        {
                            value = node.Contract.DefaultValue;
                            break;
                        }

                        // The binding points at a Keras regularizer object, and l1 and l2 are read
                        // from its config. A missing factor counts as 0.
                        var l1 = json.SelectToken(node.Info.JsonBinding + ".config.l1")?.Value<double>() ?? 0;
                        var l2 = json.SelectToken(node.Info.JsonBinding + ".config.l2")?.Value<double>() ?? 0;

                        // Two zero factors mean no regularization and store null. For example,
                        // {"config":{"l2":0.01}} gives Regularizer(0, 0.01).
                        if (l1 == 0 && l2 == 0)
                        {
                            value = null;
                        }
                        else
                        {
                            value = new Regularizer(l1, l2);
                        }

                        break;
                    }
                    default:
                        // The message names the runtime parameter type, so an unhandled kind is
                        // easy to spot.
                        throw new NotSupportedException("Unsupported parameter type " + p.GetType().Name);
                }
            }

            if (native.Parameters.Any(x => x.Info.Name == p.Info.Name))
            {
                // Dictionary.Add throws ArgumentException if two parameters share a name.
                values.Add(p.Info.Name, value);
            }
        }

        return values;
    }

    /// <summary>
    /// Reads a value at a JSON path. An empty path or a path that matches nothing gives the
    /// caller's default.
    /// </summary>
    private static T? Primitive<T>(JToken? json, string? jsonPath, T? defaultValue)
    {
        if (string.IsNullOrWhiteSpace(jsonPath))
        {
            return defaultValue;
        }

        // Callers must pass a token whenever the path is non-blank; only a blank path returns
        // before json is used.
        var jToken = json!.SelectToken(jsonPath);

        if (jToken == null)
        {
            return defaultValue;
        }

        // JToken.ToObject<object>() will return contents wrapped in a JToken
        if (typeof(T) == typeof(string))
        {
            // ToString yields the raw text of a string value, e.g. relu rather than "relu". For a
            // number or a container it yields that token's text form.
            return (T)(object)jToken.ToString();
        }

        if (jToken.HasValues)
        {
            // A container must hold exactly one value, or Single throws: [5] read as int gives 5,
            // while [] or [1, 2] fails.
            return jToken.Values<T>().Single();
        }
        return jToken.Value<T>();
    }
}
