/*
 * Defines the model container formats and a build step that records which format the model is
 * converted to. The format is stored by name as the 'target' attribute.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    /// <summary>
    /// ONNX is the only member, so it is also the default (0) TargetFormat of a step made with the
    /// parameterless constructor.
    /// </summary>
    public enum ModelFileContainerType
    {
        /// <summary>
        /// Open neural network exchange format.
        /// </summary>
        ONNX,
    }

    [Description("Convert file format")]
    [DisplayName("Convert Model File Format")]
    [XmlElementName("ConvertModel")]
    public class ConvertModelBuildStep : IBuildStep
    {
        [Description("Format to save model as."), DisplayName("Target format")]
        public ModelFileContainerType TargetFormat { get; set; }

        public ConvertModelBuildStep()
        {
        }

        public ConvertModelBuildStep(ModelFileContainerType target)
        {
            this.TargetFormat = target;
        }

        public void Write(XmlElement element)
        {
            element.SetAttribute("target", TargetFormat.ToString());
        }

        public void Read(XmlElement element)
        {
            TargetFormat = element.GetEnumAttribute<ModelFileContainerType>("target", null, () => throw new FormatException("ConvertModel requires attribute 'target'"));
        }
    }
}
