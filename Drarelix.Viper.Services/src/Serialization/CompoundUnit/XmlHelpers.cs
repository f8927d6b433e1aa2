/*
 * Converts between XML and the model values shared by the compound-unit node serializers: node and
 * parameter ids, descriptions, UI event hooks, typed parameter values and option lists. Most
 * readers have a matching writer that uses the same element and attribute names. Parameter values
 * are tagged by element name: GetParameterValueXml picks the tag from the runtime type, and
 * TryParseParameterValue and ParameterValueIsOfType dispatch on it. UI events are parsed starting
 * from the owning element and descending into <UiEvents>, while CreateUiEventsElement returns the
 * <UiEvents> element itself for the caller to attach. Every member is static and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.XPath;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Services.Serialization.Helpers;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit;

internal class XmlHelpers
{
    public static NodeId ParseNodeId(XElement element)
    {
        // The error text names <Node> whatever element is actually being read.
        var id = element.Attribute("id")?.Value ?? throw new FormatException("Attribute 'id' is required for <Node>-element.");
        return new NodeId(id);
    }

    public static ParameterId ParseParameterId(XElement element)
    {
        var param = element.Attribute("param")?.Value ?? throw new FormatException($"Attribute 'param' is required for <{element.Name.LocalName}>-element.");
        return new ParameterId(param);
    }

    public static string? ParseDescription(XElement element)
    {
        // An attribute wins over a child <Description> element when both exist; null means neither
        // is present.
        return element.Attribute("description")?.Value ??
               element.XPathSelectElement("Description")?.Value;
    }

    /// <summary>
    /// Takes the element that contains &lt;UiEvents&gt;, not &lt;UiEvents&gt; itself. It returns
    /// null both for a null element and when no menu item, open command or update handler is found,
    /// so an empty &lt;UiEvents/&gt; reads as null.
    /// </summary>
    public static UiEvents? ParseUiEvents(XElement? element)
    {
        if (element == null)
        {
            return null;
        }

        var contextMenuItems = element.XPathSelectElements("UiEvents/ContextMenuItem").Select(ParseNodeContextMenuItem).ToImmutableArray();
        var openNodeCommand = ParseOpenNodeCommand(element.XPathSelectElement("UiEvents/OpenNodeCommand"));
        var updateUiHandler = ParseUpdateUiHandler(element.XPathSelectElement("UiEvents/UpdateUiHandler"));
        if (!contextMenuItems.Any() && openNodeCommand == null && updateUiHandler == null)
        {
            return null;
        }

        return new UiEvents(contextMenuItems, openNodeCommand, updateUiHandler);
    }

    public static XElement CreateUiEventsElement(UiEvents uiEvents)
    {
        var element = new XElement("UiEvents");
        if (uiEvents.OpenNodeCommand != null)
        {
            element.Add(new XElement("OpenNodeCommand",
                CreateUiCommandElement(uiEvents.OpenNodeCommand)));
        }

        // The deconstructing pattern matches only a non-null handler, so an absent handler writes
        // no element.
        if (uiEvents.UpdateUiHandler is var (assemblyName, className, methodName))
        {
            element.Add(new XElement("UpdateUiHandler",
                new XAttribute("assembly", assemblyName),
                new XAttribute("class", className),
                new XAttribute("method", methodName)));
        }

        foreach (var item in uiEvents.NodeContextMenuItems)
        {
            element.Add(new XElement("ContextMenuItem",
                new XAttribute("text", item.DisplayName),
                CreateUiCommandElement(item.Command)));
        }

        return element;
    }

    /// <summary>
    /// The command is read from a &lt;UiCommand&gt; child of the &lt;ContextMenuItem&gt;, the same
    /// layout CreateUiEventsElement writes.
    /// </summary>
    private static UiContextMenuItem ParseNodeContextMenuItem(XElement element)
    {
        var text = element.Attribute("text")?.Value ?? throw new FormatException("Attribute 'text' is required for <ContextMenuItem>-element.");
        var command = ParseUiCommand(element);
        return new UiContextMenuItem(text, command);
    }

    private static UiCommand? ParseOpenNodeCommand(XElement? element)
    {
        return element == null ? null : ParseUiCommand(element);
    }

    private static UpdateUiHandler? ParseUpdateUiHandler(XElement? element)
    {
        if (element == null)
        {
            return null;
        }

        var assemblyName = element.Attribute("assembly")?.Value ?? throw new FormatException($"Attribute 'assembly' is required for <{element.Name}>-element.");
        var className = element.Attribute("class")?.Value ?? throw new FormatException($"Attribute 'class' is required for <{element.Name}>-element.");
        var methodName = element.Attribute("method")?.Value ?? throw new FormatException($"Attribute 'method' is required for <{element.Name}>-element.");
        return new UpdateUiHandler(assemblyName, className, methodName);
    }

    /// <summary>
    /// Looks for a &lt;UiCommand&gt; child of the given element. assembly, class and executeMethod
    /// are required, while canExecuteMethod may be null. Error messages name the outer element
    /// rather than &lt;UiCommand&gt;.
    /// </summary>
    private static UiCommand ParseUiCommand(XElement element)
    {
        var commandElement = element.XPathSelectElement("UiCommand") ?? throw new FormatException("Missing UiCommand element");
        var assemblyName = commandElement.Attribute("assembly")?.Value ?? throw new FormatException($"Attribute 'assembly' is required for <{element.Name}>-element.");
        var className = commandElement.Attribute("class")?.Value ?? throw new FormatException($"Attribute 'class' is required for <{element.Name}>-element.");
        var executeMethodName = commandElement.Attribute("executeMethod")?.Value ?? throw new FormatException($"Attribute 'executeMethod' is required for <{element.Name}>-element.");
        var canExecuteMethodName = commandElement.Attribute("canExecuteMethod")?.Value;
        return new UiCommand(assemblyName, className, executeMethodName, canExecuteMethodName);
    }

    private static XElement CreateUiCommandElement(UiCommand command)
    {
        var element = new XElement("UiCommand",
            new XAttribute("assembly", command.AssemblyName),
            new XAttribute("class", command.ClassName),
            new XAttribute("executeMethod", command.ExecuteMethodName));
        // canExecuteMethod is written only when set, matching its optional read in ParseUiCommand.
        if (command.CanExecuteMethodName != null)
        {
            element.Add(new XAttribute("canExecuteMethod", command.CanExecuteMethodName));
        }

        return element;
    }

    /// <summary>
    /// Returns true for every recognised tag, even when the parsed value is null, and false with a
    /// null value for any other tag. This lets NullArgument be told apart from an unknown element.
    /// Unparseable integers, doubles and booleans fall back to 0, 0d and false instead of failing.
    /// </summary>
    public static bool TryParseParameterValue(XElement element, out object? value)
    {
        var (parsed, result) = element.Name.LocalName switch
        {
            "Int32Argument" => (true, (object?) element.Value.ParseInteger() ?? 0),
            "DoubleArgument" => (true, (object?) element.Value.ParseDouble() ?? 0d),
            "StringArgument" => (true, (object?) element.Value),
            "BooleanArgument" => (true, (object?) element.Value.ParseBoolean() ?? false),
            "RegularizerArgument" => (true, (object?) (element.Attribute("l1")?.Value.ParseDouble() is { } l1 && element.Attribute("l2")?.Value.ParseDouble() is { } l2 ? new Regularizer(l1, l2) : null)),
            "ShapeArgument" => (true, (object?) element.Value.ParseShape()),
            "NullArgument" => (true, (object?) null),
            "TensorArgument" => (true, (object?) element.Value.ParseBase64(
                element.Attribute("valueType")?.Value.ParseImValueType() ??
                throw new FormatException("Failed to parse tensor value type"),
                element.Attribute("shape")?.Value.ParseShape() ??
                throw new FormatException("Failed to parse tensor shape"))),
            "SettingsArgument" => (true,
                (object?) element.XPathSelectElements("Item").ToDictionary(x => x.Attribute("key")?.Value ?? "missing_key", x => x.Value)),
            _ => (false, null)
        };

        value = result;
        return parsed;
    }

    /// <summary>
    /// Only the eight tags listed here can match. Any other name, SettingsArgument included, gives
    /// false. NullArgument pairs with ParameterValueType.Unknown.
    /// </summary>
    public static bool ParameterValueIsOfType(XElement element, ParameterValueType type)
    {
        return element.Name.LocalName switch
        {
            "Int32Argument" => type == ParameterValueType.Integer,
            "DoubleArgument" => type == ParameterValueType.Real,
            "StringArgument" => type is ParameterValueType.String,
            "BooleanArgument" => type == ParameterValueType.Boolean,
            "RegularizerArgument" => type == ParameterValueType.Regularizer,
            "ShapeArgument" => type == ParameterValueType.Shape,
            "NullArgument" => type is ParameterValueType.Unknown,
            "TensorArgument" => type is ParameterValueType.Tensor,
            _ => false
        };
    }

    /// <summary>
    /// A float is written as DoubleArgument, so it reads back as a double. Ints and bools rely on
    /// LINQ to XML's invariant conversion, giving text such as "42" and "true". A type outside
    /// these cases throws NotSupportedException.
    /// </summary>
    public static XElement GetParameterValueXml(object? value)
    {
        return value switch
        {
            null => new XElement("NullArgument"),
            int i => new XElement("Int32Argument", i),
            double d => new XElement("DoubleArgument", d.ToString(CultureInfo.InvariantCulture)),
            float f => new XElement("DoubleArgument", f.ToString(CultureInfo.InvariantCulture)),
            string s => new XElement("StringArgument", s),
            bool b => new XElement("BooleanArgument", b),
            Shape shape => new XElement("ShapeArgument", shape.GetShapeString()),
            Regularizer regularizer => new XElement("RegularizerArgument",
              new XAttribute("l1",regularizer.L1.ToString(CultureInfo.InvariantCulture)),
              new XAttribute("l2",regularizer.L2.ToString(CultureInfo.InvariantCulture))),
            Array array => GetTensorArgument(array),
            IDictionary<string, string> settings => new XElement("SettingsArgument", settings
                .Select(kvp => new XElement("Item", new XAttribute("key", kvp.Key)) { Value = kvp.Value })),
            _ => throw new NotSupportedException($"Unknown type {value.GetType()}")
        };
    }

    /// <summary>
    /// Encodes the array's raw bytes in memory order as base64 and records the value type and shape
    /// needed to rebuild it. For example, a 2×3 array whose element type is 4 bytes wide gives 6 ×
    /// 4 = 24 bytes, which becomes 32 base64 characters.
    /// </summary>
    private static XElement GetTensorArgument(Array array)
    {
        var valueType = array.GetValueType();
        var rawData = new byte[array.Length * Marshal.SizeOf(valueType.GetCliType())];
        Buffer.BlockCopy(array, 0, rawData, 0, rawData.Length);
        var base64String = Convert.ToBase64String(rawData);
        return new XElement("TensorArgument",
            new XAttribute("valueType", valueType.GetShortName()),
            new XAttribute("shape", new Shape(array).GetShapeString()),
            new XAttribute("encoding", "base64"),
            base64String);
    }

    /// <summary>
    /// Returns null only when there is no &lt;OneOf&gt; child, so an empty &lt;OneOf&gt; yields an
    /// empty option list. Items lacking text get an empty display name, and any exception from
    /// convert propagates.
    /// </summary>
    public static ValueOptions<T>? ParseOneOf<T>(XElement element, Func<string, T> convert)
    {
        var oneOf = element.XPathSelectElement("OneOf");
        if (oneOf != null)
        {
            var options = new List<ValueOption<T>>();
            foreach (var item in oneOf.XPathSelectElements("Item"))
            {
                var displayName = item.Attribute("text")?.Value ?? string.Empty;
                var value = convert(item.Value);
                options.Add(new ValueOption<T>(displayName, value));
            }

            return new ValueOptions<T>(options.ToImmutableArray());
        }

        return null;
    }

    /// <summary>
    /// Produces the same OneOf/Item/text layout that ParseOneOf reads, using convert to turn each
    /// value into element text.
    /// </summary>
    public static XElement GetOneOfXml<T>(ValueOptions<T> options, Func<T, string> convert)
    {
        var oneOf = new XElement("OneOf");
        foreach (var item in options.Options)
        {
            oneOf.Add(new XElement("Item",
                new XAttribute("text", item.DisplayName),
                convert(item.Value)));
        }
        return oneOf;
    }
}
