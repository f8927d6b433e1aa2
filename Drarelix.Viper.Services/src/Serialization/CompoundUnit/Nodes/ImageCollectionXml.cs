/*
 * Converts an image-capture node to and from an ImageCollectionNode XML element. Parse reads
 * optional attributes with fallbacks and an optional CameraSettings child. GetXml writes the same
 * attribute names back, so a saved node reloads with the same values.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Brirotra;
    using Drarelix.Viper.Model;
    using Drarelix.Viper.Model.HardwareDevices.Cameras;
    using static Drarelix.Viper.Model.Node;
    using Drarelix.Viper.Services.Serialization.Helpers;

    class ImageCollectionXml
    {
        public static ImageCollection Parse(UnitId ownerUnitId, XElement element)
        {
            var info = NodeInfoXml.Parse(element, ownerUnitId);
            var nodeId = XmlHelpers.ParseNodeId(element);

            var folder = element.Attribute("folder")?.Value;
            var filename = element.Attribute("filename")?.Value ?? string.Empty;
            // A missing or unparseable value gives false. bool.TryParse ignores case, so the
            // "True" or "False" written by GetXml reads back correctly.
            var burstMode = bool.TryParse(element.Attribute("burstMode")?.Value ?? "false", out var parsedBurst) && parsedBurst;
            // A missing filetype attribute yields the enum's default value.
            var fileType = (ImageFileType)(element.Attribute("filetype")?.Value.ParseEnum<ImageFileType>() ?? default(ImageFileType));
            var sinkFolder = new FileSystemPath(folder ?? string.Empty);

            // A missing device attribute still gives a CameraId, built from an empty string rather
            // than null.
            var camera = element.Attribute("device")?.Value ?? string.Empty;
            var settingsElement = element.XPathSelectElement("CameraSettings");
            CameraSettings? settings = null;
            // Settings are kept only when both width and height parse as integers. For example,
            // width="640" with no height leaves settings null, so the node reloads without camera
            // settings.
            if (settingsElement is not null)
            {
                if (int.TryParse(settingsElement.Attribute("width")?.Value, out int width))
                {
                    if(int.TryParse(settingsElement.Attribute("height")?.Value, out int height))
                    {
                        settings = new CameraSettings(width, height);
                    }
                }
            }

            return new ImageCollection(nodeId, info, sinkFolder, filename, burstMode, fileType, new CameraId(camera), settings);
        }

        /// <summary>
        /// Writes the attributes in a fixed order, adds a CameraSettings child only when settings
        /// exist, and then appends the items from NodeInfoXml.
        /// </summary>
        public static XElement GetXml(ImageCollection node)
        {
            // <ImageCollectionNode id="e8bfc249" folder="Y:\" filename="training.jpg" device="">
            var xml = new XElement(
                "ImageCollectionNode",
                    new XAttribute("id", node.Id),
                    new XAttribute("device", node.SelectedCamera?.Id ?? string.Empty),
                    new XAttribute("folder", node.TargetFolder.Path ?? string.Empty),
                    new XAttribute("filename", node.FileNameTemplate),
                    new XAttribute("filetype", node.FileType.ToString()),
                    new XAttribute("burstMode", node.BurstMode.ToString())
                );

            var settings = node.SelectedCameraSettings;

            if (settings is not null)
            {
                var settingsXml = new XElement("CameraSettings",
                    new XAttribute("width", settings.Width),
                    new XAttribute("height", node.SelectedCameraSettings.Height));

                xml.Add(settingsXml);
            }

            foreach (var info in NodeInfoXml.GetXml(node.Info))
                xml.Add(info);

            return xml;
        }
    }
}
