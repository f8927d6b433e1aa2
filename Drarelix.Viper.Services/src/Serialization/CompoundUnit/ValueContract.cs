/*
 * Converts parameter value contracts to and from XML child elements, with one Parse/Get pair for
 * each contract kind. ParseTypeValueContract reads the required type attribute and passes the
 * element to the matching parser. GetTypeValueContractXml picks a writer from the contract's
 * runtime type and returns child elements for the caller to place under its own element. Each pair
 * mirrors the other: a setting equal to the reader's fallback, such as a zero default number or a
 * false boolean, is left out when writing and comes back as that fallback when reading. Allowed
 * option lists go through XmlHelpers.ParseOneOf and GetOneOfXml with a text converter for each
 * type.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Drarelix.Viper.Model;
    using Drarelix.Viper.Services.Serialization.Helpers;

    class ValueContract
    {
        #region Xml Serialization

        /// <summary>
        /// Tensor contracts carry no settings here, so the element's content is ignored and an
        /// empty contract is returned; the matching writer yields nothing.
        /// </summary>
        public static ParameterValueContract.Tensor ParseTensorContract(XElement element)
        {
            return new ParameterValueContract.Tensor();
        }

        public static IEnumerable<XElement> GetTensorXml(ParameterValueContract.Tensor contract)
        {
            yield break;
        }

        public static ParameterValueContract.String ParseStringContract(XElement element)
        {
            // XPathSelectElement with a bare name looks only at direct children and takes the
            // first match, so a second DefaultValue child is ignored and an absent one leaves
            // defaultValue null.
            string defaultValue = element.XPathSelectElement("DefaultValue")?.Value;

            var options = XmlHelpers.ParseOneOf<string>(
                element, (x) => x);

            return new ParameterValueContract.String(defaultValue, options);
        }

        public static IEnumerable<XElement> GetStringXml(ParameterValueContract.String contract)
        {
            // Null and empty defaults are both left out, so a contract with an empty-string
            // default reads back with a null default.
            if (!String.IsNullOrEmpty(contract.DefaultValue))
            {
                yield return new XElement("DefaultValue", contract.DefaultValue);
            }

            if (contract.Options != null)
            {
                yield return XmlHelpers.GetOneOfXml(
                    contract.Options, (i) => i);
            }
        }

        /// <summary>
        /// File and directory references take no settings either, so their parsers and writers
        /// ignore the element content.
        /// </summary>
        public static ParameterValueContract.FileReference ParseFileReferenceContract(XElement element)
        {
            return new ParameterValueContract.FileReference();
        }

        public static IEnumerable<XElement> GetFileReferenceXml(ParameterValueContract.FileReference contract)
        {
            yield break;
        }

        public static ParameterValueContract.DirectoryReference ParseDirectoryReferenceContract(XElement element)
        {
            return new ParameterValueContract.DirectoryReference();
        }

        public static IEnumerable<XElement> GetDirectoryReferenceXml(ParameterValueContract.DirectoryReference contract)
        {
            yield break;
        }

        public static ParameterValueContract.Integer ParseIntegerContract(XElement element)
        {
            // Each value falls back when its child is absent: DefaultValue to 0, MinValue to
            // Int32.MinValue, MaxValue to Int32.MaxValue. An element holding only
            // <MaxValue>10</MaxValue> gives default 0 and the range Int32.MinValue to 10.
            int defaultValue = element.XPathSelectElement("DefaultValue")
                ?.Value.ParseInteger()
                 ?? 0;

            int minValue = element.XPathSelectElement("MinValue")
                ?.Value.ParseInteger()
                 ?? Int32.MinValue;

            int maxValue = element.XPathSelectElement("MaxValue")
                ?.Value.ParseInteger()
                 ?? Int32.MaxValue;

            // If ParseInteger cannot read an option's text, the whole parse stops with a
            // FormatException instead of skipping that option.
            var options = XmlHelpers.ParseOneOf<int>(
                element, (x) => x.ParseInteger() ?? throw new FormatException("Failed to parse integer"));

            return new ParameterValueContract.Integer(defaultValue, minValue, maxValue, options);
        }

        /// <summary>
        /// As an iterator, this builds no elements and reads no contract properties until the
        /// caller enumerates the result.
        /// </summary>
        public static IEnumerable<XElement> GetIntegerXml(ParameterValueContract.Integer contract)
        {
            // A default of 0 is omitted because the reader restores 0 when DefaultValue is
            // missing: default 0 writes no element and reads back as 0.
            if (contract.DefaultValue != 0)
            {
                yield return new XElement("DefaultValue", contract.DefaultValue);
            }

            // MinValue and MaxValue are nullable on the contract, and each is written only when it
            // holds a value.
            if (contract.MinValue.HasValue)
            {
                yield return new XElement("MinValue", contract.MinValue);
            }

            if (contract.MaxValue.HasValue)
            {
                yield return new XElement("MaxValue", contract.MaxValue);
            }

            if (contract.Options != null)
            {
                yield return XmlHelpers.GetOneOfXml(
                    contract.Options, (i) => i.ToString());
            }
        }

        public static ParameterValueContract.Real ParseDoubleContract(XElement element)
        {
            // Uses the same fallbacks as the integer parser, with Double.MinValue and
            // Double.MaxValue as the open ends of the range.
            double defaultValue = element.XPathSelectElement("DefaultValue")
                ?.Value.ParseDouble()
                 ?? 0;

            double minValue = element.XPathSelectElement("MinValue")
                ?.Value.ParseDouble()
                 ?? Double.MinValue;

            double maxValue = element.XPathSelectElement("MaxValue")
                ?.Value.ParseDouble()
                 ?? Double.MaxValue;

            var options = XmlHelpers.ParseOneOf<double>(
                element, (x) => x.ParseDouble() ?? throw new FormatException("Failed to parse real"));

            return new ParameterValueContract.Real(defaultValue, minValue, maxValue, options);
        }

        public static IEnumerable<XElement> GetDoubleXml(ParameterValueContract.Real contract)
        {
            if (contract.DefaultValue != 0)
            {
                yield return new XElement("DefaultValue", contract.DefaultValue);
            }

            if (contract.MinValue.HasValue)
            {
                yield return new XElement("MinValue", contract.MinValue);
            }

            if (contract.MaxValue.HasValue)
            {
                yield return new XElement("MaxValue", contract.MaxValue);
            }

            if (contract.Options != null)
            {
                // Options are formatted with the invariant culture, so 0.5 is written as "0.5" and
                // not in a locale form such as "0,5".
                yield return XmlHelpers.GetOneOfXml(
                    contract.Options, (i) => i.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static ParameterValueContract.Boolean ParseBooleanContract(XElement element)
        {
            // A missing DefaultValue means false, which is why GetBooleanXml writes the element
            // only for true.
            bool defaultValue = element.XPathSelectElement("DefaultValue")
                ?.Value.ParseBoolean()
                 ?? false;

            var options = XmlHelpers.ParseOneOf(
                element, (x) => x.ParseBoolean() ?? throw new FormatException("Failed to parse boolean"));

            return new ParameterValueContract.Boolean(defaultValue, options);
        }

        public static IEnumerable<XElement> GetBooleanXml(ParameterValueContract.Boolean contract)
        {
            // Only a true default is written, because false is the reader's fallback and needs no
            // element.
            if (contract.DefaultValue == true)
            {
                yield return new XElement("DefaultValue", contract.DefaultValue);
            }

            if (contract.Options != null)
            {
                yield return XmlHelpers.GetOneOfXml(
                    contract.Options, (i) => i.ToString());
            }
        }

        public static ParameterValueContract.Shape ParseShapeContract(XElement element)
        {
            // There is no fallback here, unlike the numeric parsers, so a missing DefaultValue
            // leaves the shape default null, and the writer then skips it.
            var defaultValue = element.XPathSelectElement("DefaultValue")
                ?.Value.ParseShape();

            var options = XmlHelpers.ParseOneOf(
                element, (x) => x.ParseShape() ?? throw new FormatException("Failed to parse shape"));

            return new ParameterValueContract.Shape(defaultValue, options);
        }

        public static IEnumerable<XElement> GetShapeXml(ParameterValueContract.Shape contract)
        {
            if (contract.DefaultValue != null)
            {
                // The default and the options both go through GetShapeString, so they share one
                // text form.
                yield return new XElement("DefaultValue", contract.DefaultValue.GetShapeString());
            }

            if (contract.Options != null)
            {
                yield return XmlHelpers.GetOneOfXml(
                    contract.Options, (i) => i.GetShapeString());
            }
        }

        public static ParameterValueContract.Regularizer ParseRegularizerContract(XElement element)
        {
            // A missing DefaultL1 or DefaultL2 falls back to 0.01 on its own, and a Regularizer is
            // always built, so the parsed contract's default is never null.
            double defaultL1 = element.XPathSelectElement("DefaultL1")
                ?.Value.ParseDouble()
                 ?? 0.01;

            double defaultL2 = element.XPathSelectElement("DefaultL2")
                ?.Value.ParseDouble()
                 ?? 0.01;

            return new ParameterValueContract.Regularizer(new Model.Regularizer(defaultL1, defaultL2));
        }

        public static IEnumerable<XElement> GetRegularizerXml(ParameterValueContract.Regularizer contract)
        {
            // L1 and L2 are written as a pair, even when they equal the reader's 0.01 fallback.
            if (contract.DefaultValue != null)
            {
                yield return new XElement("DefaultL1", contract.DefaultValue.L1);
                yield return new XElement("DefaultL2", contract.DefaultValue.L2);
            }
        }

        public static ParameterValueContract ParseTypeValueContract(XElement element)
        {
            // A missing type attribute, or a value for which ParseParameterValueType returns null,
            // throws a FormatException that names the element. For a <Parameter> element with no
            // type the message is "Attribute 'type' is required for <Parameter>-element.".
            var type = element.Attribute("type")?.Value.ParseParameterValueType()
                ?? throw new FormatException("Attribute 'type' is required for <" + element.Name.LocalName + ">-element.");

            // The same element is passed on, so each parser reads DefaultValue and the other
            // settings as its children. A type value with no arm here yields an Unknown contract,
            // not an error.
            return type switch
            {
                ParameterValueType.Tensor => ParseTensorContract(element),
                ParameterValueType.Integer => ParseIntegerContract(element),
                ParameterValueType.Real => ParseDoubleContract(element),
                ParameterValueType.Boolean => ParseBooleanContract(element),
                ParameterValueType.Shape => ParseShapeContract(element),
                ParameterValueType.String => ParseStringContract(element),
                ParameterValueType.FileReference => ParseFileReferenceContract(element),
                ParameterValueType.DirectoryReference => ParseDirectoryReferenceContract(element),
                ParameterValueType.Regularizer => ParseRegularizerContract(element),
                _ => new ParameterValueContract.Unknown(),
            };
        }

        public static IEnumerable<XElement> GetTypeValueContractXml(ParameterValueContract contract)
        {
            // This method is not an iterator, so a null or unmatched contract throws
            // ArgumentOutOfRangeException as soon as it is called. The chosen writer's elements
            // are produced only on enumeration, and Unknown contracts write no elements.
            return contract switch
            {
                ParameterValueContract.Boolean c => GetBooleanXml(c),
                ParameterValueContract.FileReference c => GetFileReferenceXml(c),
                ParameterValueContract.DirectoryReference c => GetDirectoryReferenceXml(c),
                ParameterValueContract.Integer c => GetIntegerXml(c),
                ParameterValueContract.Real c => GetDoubleXml(c),
                ParameterValueContract.Regularizer c => GetRegularizerXml(c),
                ParameterValueContract.Shape c => GetShapeXml(c),
                ParameterValueContract.String c => GetStringXml(c),
                ParameterValueContract.Tensor c => GetTensorXml(c),
                ParameterValueContract.Unknown => Enumerable.Empty<XElement>(),
                _ => throw new ArgumentOutOfRangeException(nameof(contract)),
            };
        }

        #endregion
    }
}
