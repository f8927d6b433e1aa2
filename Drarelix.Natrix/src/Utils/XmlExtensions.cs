/*
 * Reads Shape values from an XML element's text or from one of its attributes, optionally after
 * moving to the single node selected by an XPath. A blank or missing value yields the default
 * factory's result, or null without one. Text that does not parse throws FormatException.
 */
using Drarelix.Natrix.Object;
using System;
using System.Xml;

namespace Drarelix.Natrix.Utils
{
    public static class XmlExtensions
    {
        public static Shape GetShapeValue(this XmlElement root, string xpath = null, Func<Shape> defaultValue = null)
        {
            if (xpath != null)
            {
                // An XPath that matches nothing leaves root null, which falls through to the
                // default. A match that is not an element fails the cast.
                root = (XmlElement)root.SelectSingleNode(xpath);
            }
            var value = root?.InnerText;
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue?.Invoke() ?? null;
            }
            if (!Shape.TryParse(value, out var shape))
            {
                throw new FormatException("Unable to parse shape value '" + value + "' for XML element " + xpath);
            }
            return shape;
        }

        public static Shape GetShapeAttribute(this XmlElement root, string attribute, string xpath = null, Func<Shape> defaultValue = null)
        {
            if (xpath != null)
            {
                root = (XmlElement)root.SelectSingleNode(xpath);
            }
            // A missing attribute, or a missing element, gives null here and so falls back to the
            // default.
            var value = root?.Attributes?[attribute]?.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue?.Invoke() ?? null;
            }

            if (!Shape.TryParse(value, out var shape))
            {
                throw new FormatException("Unable to shape value '" + value + "' for node " + xpath);
            }
            return shape;
        }
    }
}
