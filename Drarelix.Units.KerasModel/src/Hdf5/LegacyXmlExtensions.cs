/*
 * Adds a Shape reader for XML elements. A null element or blank text returns the optional default
 * factory's result, or null, and text Shape.TryParse rejects throws FormatException.
 */
namespace Drarelix.Units.KerasModel.Hdf5;

using Brirotra;
using Brirotra.Xml;
using System.Xml;

static class LegacyXmlExtensions
{
    public static Shape? GetShapeValue(this XmlElement? root, Func<Shape?>? defaultValue = null)
    {
        var text = root?.InnerText;

        if (string.IsNullOrWhiteSpace(text))
        {
            return defaultValue?.Invoke();
        }
        if (!Shape.TryParse(text, out var result))
        {
            throw new FormatException("Unable to parse shape value '" + text + "' for XML element " + root?.Name);
        }
        return result;
    }
}
