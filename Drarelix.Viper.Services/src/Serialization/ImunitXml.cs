/*
 * Reads and writes unit definition XML documents whose root is a Drarelix element carrying a
 * version attribute. Parsing takes the root's first child and resolves its unit id. It then hands
 * the element to the native or compound reader, chosen by element name. Writing wraps the element
 * from the matching writer in a fresh document before saving it to the stream.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Serialization.CompoundUnit;
using Drarelix.Viper.Services.Serialization.NativeUnit;

namespace Drarelix.Viper.Services.Serialization;

public static class ImunitXml
{
    /// <summary>
    /// Written as the root's version attribute by CreateEmptyDocument on every save; the parsing
    /// path never reads or checks it.
    /// </summary>
    public static Version Version = new(2, 0, 0, 0);

    public static async Task<Unit> ParseUnitAsync(Stream stream)
    {
        var doc = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        // Only the first child element of the Drarelix root is read; any later siblings are
        // ignored.
        var e = doc.XPathSelectElement("Drarelix/*") ?? throw new FormatException("Unit element missing");
        var unitId = ParseUnitId(e);

        return e.Name.LocalName switch
        {
            "Unit" or "Function" => NativeUnitXml.Parse(unitId, e),
            "Compound" => CompoundUnitXml.Parse(unitId, e),
            var name => throw new FormatException($"Unknown element '{name}'")
        };
    }

    public static async Task WriteCompoundUnitAsync(Stream stream, Unit.Compound unit)
    {
        var doc = CreateEmptyDocument();
        doc.Root.Add(CompoundUnitXml.GetXml(unit));
        await doc.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
    }

    public static async Task<Unit.Function> GenerateNativeUnitAsync(Stream stream, UnitId unitId, CodeFragmentRef fragmentRef, string? mainMethod, string unitName)
    {
        var e = NativeUnitXml.GenerateXml(unitId, fragmentRef, mainMethod, unitName);
        var doc = CreateEmptyDocument();
        doc.Root.Add(e);
        await doc.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
        // Parses the element that was just written, so the returned function reflects exactly what
        // was saved to the stream.
        return NativeUnitXml.Parse(unitId, e);
    }

    private static UnitId ParseUnitId(XElement element)
    {
        // The unit attribute wins over name when both are present. The chosen value goes through
        // the legacy key map before it becomes the id.
        var unitName = element.Attribute("unit")?.Value ?? element.Attribute("name")?.Value ?? throw new FormatException("Missing unit name");
        return new UnitId(LegacyUnitIdMap.ReplaceLegacyKey(unitName));
    }

    private static XDocument CreateEmptyDocument() => new(
        new XDeclaration("1.0", "UTF-8", "yes"),
        new XElement("Drarelix", new XAttribute("version", Version.ToString())));
}
