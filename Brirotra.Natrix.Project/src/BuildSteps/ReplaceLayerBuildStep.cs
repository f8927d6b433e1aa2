/*
 * Build step naming a source layer type and a target layer type for a replacement. The two names
 * are stored as the 'source' and 'target' attributes of its element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Replace one layer with another")]
    [DisplayName("Replace Layer")]
    [XmlElementName("ReplaceLayer")]
    public class ReplaceLayerBuildStep : IBuildStep
    {
        [Description("Write me!")]
        [DisplayName("From Type")]
        public string SourceLayerType { get; set; }

        [Description("Write me!")]
        [DisplayName("To Type")]
        public string TargetLayerType { get; set; }

        /// <summary>
        /// Leaves both type names null until Read or the setters fill them.
        /// </summary>
        public ReplaceLayerBuildStep()
        {
        }

        public ReplaceLayerBuildStep(string source, string target)
        {
            this.SourceLayerType = source;
            this.TargetLayerType = target;
        }

        public void Read(XmlElement element)
        {
            // Both names are plain strings with no check against known layer types. Source is read
            // first, so a missing 'source' fails before 'target' is looked at.
            SourceLayerType = element.GetStringAttribute("source", null, () => throw new FormatException("ReplaceLayer requires attribute 'source'"));
            TargetLayerType = element.GetStringAttribute("target", null, () => throw new FormatException("ReplaceLayer requires attribute 'target'"));
        }

        public void Write(XmlElement element)
        {
            element.SetAttribute("source", SourceLayerType);
            element.SetAttribute("target", TargetLayerType);
        }
    }
}
