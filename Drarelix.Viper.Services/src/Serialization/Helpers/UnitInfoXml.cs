/*
 * Reads and writes the descriptive parts of a unit: display name and path, node style,
 * description, JSON class, contracts, tags, UI events, a virtual content factory and dynamic
 * include expressions. Parse finds each part by XPath relative to the unit element and uses a
 * default for each part that is absent. GetXml yields attributes and child elements for the caller
 * to add, leaving out empty or default parts. While parsing, an unknown tag, or a contract or
 * dynamic include missing a required attribute, throws FormatException.
 */
using Drarelix.Viper.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Viper.Services.Serialization.CompoundUnit;
using Brirotra;

namespace Drarelix.Viper.Services.Serialization.Helpers
{
    internal static class UnitInfoXml
    {
        public static UnitInfo Parse(UnitId unitId, XElement element)
        {
            // DisplayName and DisplayPath stay null when their elements are absent.
            string displayName = element.XPathSelectElement("DisplayName")?.Value.TrimLines();
            string displayPath = element.XPathSelectElement("DisplayPath")?.Value.TrimLines();
            // The path gets exactly one leading slash and no trailing one: both "units/math/" and
            // "//units/math" become "/units/math".
            if (displayPath != null) displayPath = "/" + displayPath.Trim('/');
            NodeStyle style = ParseNodeStyle(element.XPathSelectElement("NodeStyle"));
            HyperText.Container description = HyperTextXml.Parse(unitId, element.XPathSelectElement("Description"));
            string? jsonClass = element.Attribute("jsonClass")?.Value;
            // Only Assert children of Contracts are read, but every element under Tags is read, so
            // one unknown tag name fails the whole parse.
            IImmutableList<Contract> contracts = element.XPathSelectElements("Contracts/Assert").Select(ParseContract).ToImmutableArray();
            IImmutableList<UnitTag> tags = element.XPathSelectElements("Tags/*").Select(ParseTag).ToImmutableArray();
            UiEvents uiEvents = Drarelix.Viper.Services.Serialization.CompoundUnit.XmlHelpers.ParseUiEvents(element);
            WeakMethod virtualFactory = ParseVirtualFactory(element);
            IImmutableList<string> dynamicIncludeExpressions = element.XPathSelectElements("DynamicIncludes/DynamicInclude").Select(ParseDynamicIncludeExpression).ToImmutableArray();
            return new UnitInfo(displayName, displayPath, description, jsonClass, style, contracts, tags, uiEvents,
                virtualFactory,
                dynamicIncludeExpressions);
        }
        /// <summary>
        /// Returns null when VirtualContent is absent or when any of assembly, class or method is
        /// missing or whitespace, so a partly filled element is dropped without an error.
        /// </summary>
        private static WeakMethod? ParseVirtualFactory(XElement element)
        {
            var node = element.XPathSelectElement("VirtualContent");
            if (node == null)
            {
                return null;
            }

            var assembly = node.Attribute("assembly")?.Value;
            var className = node.Attribute("class")?.Value;
            var methodName = node.Attribute("method")?.Value;
            if (string.IsNullOrWhiteSpace(assembly) || string.IsNullOrWhiteSpace(className) ||
                string.IsNullOrWhiteSpace(methodName))
            {
                return null;
            }

            return new WeakMethod(assembly, className, methodName);
        }
        /// <summary>
        /// Parts are yielded in a fixed order with the jsonClass attribute first. Empty or
        /// whitespace strings, a None style, null documentation, null UI events, a null factory and
        /// empty lists produce nothing.
        /// </summary>
        public static IEnumerable<XObject> GetXml(UnitInfo info)
        {
            if (!string.IsNullOrWhiteSpace(info.KerasName))
                yield return new XAttribute("jsonClass", info.KerasName);

            if (!string.IsNullOrWhiteSpace(info.DisplayName))
                yield return new XElement("DisplayName", info.DisplayName);

            if (!string.IsNullOrWhiteSpace(info.DisplayPath))
                yield return new XElement("DisplayPath", info.DisplayPath);

            // The style is written as the enum value's text in a base attribute; ParseNodeStyle
            // lower-cases it, so Compact reads back as compact.
            if (info.Style.Attributes != UnitNodeStyleAttributes.None)
                yield return CreateNodeStyleElement(info.Style);

            if (info.Documentation != null)
                yield return HyperTextXml.GetXml(info.Documentation);

            if (info.Contracts.Any())
                yield return CreateContractsElement(info.Contracts);

            if (info.DynamicIncludeExpressions.Any())
                yield return CreateDynamicIncludeExpressionsElement(info.DynamicIncludeExpressions);

            if (info.Tags.Any())
                yield return CreateTagsElement(info.Tags);

            if (info.UiEvents != null)
                yield return Drarelix.Viper.Services.Serialization.CompoundUnit.XmlHelpers.CreateUiEventsElement(info.UiEvents);

            if (info.VirtualFactory != null)
                yield return new XElement("VirtualContent",
                    new XAttribute("assembly", info.VirtualFactory.AssemblyName),
                    new XAttribute("class", info.VirtualFactory.ClassName),
                    new XAttribute("method", info.VirtualFactory.MethodName));
        }

        /// <summary>
        /// A DynamicInclude without a value attribute throws; an empty value is accepted and kept.
        /// </summary>
        private static string ParseDynamicIncludeExpression(XElement element)
        {
            string? value = element.Attribute("value")?.Value;
            if (value == null)
            {
                throw new FormatException("<DynamicInclude> element requires a 'value' attribute");
            }

            return value;
        }

        private static XElement CreateDynamicIncludeExpressionsElement(IEnumerable<string> includeExpressions)
        {
            XElement element = new XElement("DynamicIncludes");
            foreach (string item in includeExpressions)
            {
                // Each expression becomes its own DynamicInclude element, in list order.
                element.Add(new XElement("DynamicInclude", new XAttribute("value", item)));
            }

            return element;
        }

        private static NodeStyle ParseNodeStyle(XElement? element)
        {
            // No NodeStyle element means no style attributes.
            if (element == null)
                return new NodeStyle(UnitNodeStyleAttributes.None);

            UnitNodeStyleAttributes attributes = UnitNodeStyleAttributes.None;
            // Matching is case-insensitive. A missing base attribute or any other value leaves the
            // style at None, and at most one flag is set.
            switch (element.Attribute("base")?.Value.ToLower())
            {
                case "compact": attributes |= UnitNodeStyleAttributes.Compact; break;
                case "dataset": attributes |= UnitNodeStyleAttributes.Dataset; break;
            }

            return new NodeStyle(attributes);
        }

        private static XElement CreateNodeStyleElement(NodeStyle style)
        {
            return new XElement("NodeStyle", new XAttribute("base", style.Attributes));
        }

        private static Contract ParseContract(XElement element)
        {
            if (element.Name.LocalName != "Assert")
                throw new FormatException("Unknown contract type " + element.Name.LocalName);

            // Both test and error are required. test becomes the contract's expression and error
            // its message, which is how CreateContractsElement writes them back.
            string test = element.Attribute("test")?.Value ?? throw new FormatException("<Assert> element requires a 'test' attribute");
            string error = element.Attribute("error")?.Value ?? throw new FormatException("<Assert> element requires a 'error' attribute");

            return new Contract(test, error);
        }

        private static XElement CreateContractsElement(IEnumerable<Contract> contracts)
        {
            var element = new XElement("Contracts");
            foreach (Contract contract in contracts)
            {
                element.Add(new XElement("Assert",
                    new XAttribute("test", contract.Expression),
                    new XAttribute("error", contract.Message)));
            }

            return element;
        }

        private static UnitTag ParseTag(XElement element)
        {
            // The tag kind comes from the element name alone, matched case-sensitively; a tag
            // element's attributes and content are ignored.
            switch (element.Name.LocalName)
            {
                case "ExcludeFromApiCodeGen": return new UnitTag.ExcludeFromApiCodeGen();
                case "HideInLibrary": return new UnitTag.HideInLibrary();
                case "ContextPushData": return new UnitTag.ContextPushData();
                case "Experimental": return new UnitTag.Experimental();
                case "RecordingDevice": return new UnitTag.RecordingDevice();
                case "Track": return new UnitTag.Track();
                case "DatasetGen": return new UnitTag.DatasetGen();
                case "DebugBuild": return new UnitTag.DebugBuild();
                default: throw new FormatException("Unknown tag type " + element.Name.LocalName);
            }
        }

        /// <summary>
        /// Every tag kind that ParseTag accepts can be written; any other tag throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static XElement CreateTagsElement(IEnumerable<UnitTag> tags)
        {
            var element = new XElement("Tags");
            foreach (UnitTag tag in tags)
            {
                // Each tag becomes an empty element with the same name ParseTag expects, so
                // written tags read back as the same kinds.
                element.Add(tag switch
                {
                    UnitTag.ExcludeFromApiCodeGen _ => new XElement("ExcludeFromApiCodeGen"),
                    UnitTag.HideInLibrary _ => new XElement("HideInLibrary"),
                    UnitTag.ContextPushData _ => new XElement("ContextPushData"),
                    UnitTag.Experimental _ => new XElement("Experimental"),
                    UnitTag.RecordingDevice _ => new XElement("RecordingDevice"),
                    UnitTag.Track _ => new XElement("Track"),
                    UnitTag.DatasetGen _ => new XElement("DatasetGen"),
                    UnitTag.DebugBuild _ => new XElement("DebugBuild"),
                    _ => throw new ArgumentOutOfRangeException(nameof(tag))
                });
            }

            return element;
        }
    }
}
