/*
 * Holds image-augmentation settings as numbers with defaults and copies them to and from child
 * elements of an XML element named after each property. ParseXml and UpdateXml must use the same
 * element names for a saved set to read back unchanged. Fractional values such as 0.015 are
 * written with the invariant culture so they always use a '.' decimal separator whatever the
 * machine's locale. Only CopyPasteMode is stored as an enum name. Every other value is a double.
 */
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project;

public class ImageAugmentation
{
    public double Degrees { get; set; }
    public double Translate { get; set; } = 0.1;
    public double Scale { get; set; } = 0.5;
    public double Shear { get; set; }
    public double FlipLeftRight { get; set; } = 0.5;
    public double FlipUpDown { get; set; }
    public double Perspective { get; set; }
    public double Bgr { get; set; }
    public double Mosaic { get; set; } = 1;
    public double Mixup { get; set; }
    public CopyPasteMode CopyPasteMode { get; set; }
    public double CopyPaste { get; set; }
    public double HsvSaturation { get; set; } = 0.7;
    public double HsvValue { get; set; } = 0.4;
    public double HsvHue { get; set; } = 0.015;

    /// <summary>
    /// Updates the properties in place from the matching child elements. Each read gets a callback
    /// that returns the property's current value, which is offered as the fallback for that
    /// setting.
    /// </summary>
    public void ParseXml(XmlElement element)
    {
        // A null element leaves every property as it was, so the defaults or earlier values stay.
        if (element == null)
        {
            return;
        }
        Degrees = element.GetDoubleValue("Degrees", () => Degrees);
        Translate = element.GetDoubleValue("Translate", () => Translate);
        Scale = element.GetDoubleValue("Scale", () => Scale);
        Shear = element.GetDoubleValue("Shear", () => Shear);
        FlipLeftRight = element.GetDoubleValue("FlipLeftRight", () => FlipLeftRight);
        FlipUpDown = element.GetDoubleValue("FlipUpDown", () => FlipUpDown);
        Perspective = element.GetDoubleValue("Perspective", () => Perspective);
        Bgr = element.GetDoubleValue("Bgr", () => Bgr);
        Mosaic = element.GetDoubleValue("Mosaic", () => Mosaic);
        Mixup = element.GetDoubleValue("Mixup", () => Mixup);
        // The mode is read as an enum by name, matching the name that UpdateXml writes.
        CopyPasteMode = element.GetEnumValue("CopyPasteMode", () => CopyPasteMode);
        CopyPaste = element.GetDoubleValue("CopyPaste", () => CopyPaste);
        HsvSaturation = element.GetDoubleValue("HsvSaturation", () => HsvSaturation);
        HsvValue = element.GetDoubleValue("HsvValue", () => HsvValue);
        HsvHue = element.GetDoubleValue("HsvHue", () => HsvHue);
    }

    /// <summary>
    /// Rewrites the element from scratch, with one child per property in the same order as
    /// ParseXml.
    /// </summary>
    public void UpdateXml(XmlElement element)
    {
        // RemoveAll clears existing children and attributes, so calling this twice on the same
        // element does not duplicate the entries.
        element.RemoveAll();
        // InvariantCulture keeps the text locale-independent, so, for example, 0.5 is not written
        // as "0,5" on a German system, which would not read back as the same number.
        element.AddElement("Degrees").InnerText = Degrees.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Translate").InnerText = Translate.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Scale").InnerText = Scale.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Shear").InnerText = Shear.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("FlipLeftRight").InnerText = FlipLeftRight.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("FlipUpDown").InnerText = FlipUpDown.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Perspective").InnerText = Perspective.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Bgr").InnerText = Bgr.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Mosaic").InnerText = Mosaic.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("Mixup").InnerText = Mixup.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The enum's name is written, not its numeric value.
        element.AddElement("CopyPasteMode").InnerText = CopyPasteMode.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("CopyPaste").InnerText = CopyPaste.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("HsvSaturation").InnerText = HsvSaturation.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("HsvValue").InnerText = HsvValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        element.AddElement("HsvHue").InnerText = HsvHue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
