/*
 * Declares the evaluation data formats and a build step that records an input format and an output
 * format. Each format is saved as an attribute holding the enum member name.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    /// <summary>
    /// Write stores members by their names, so renaming one changes what Write emits and can break
    /// reading projects saved with the old name.
    /// </summary>
    public enum EvalDataFormat
    {
        Data,
        Text,
        Wave,
        NPY,
        NPZ,
    }

    [Description("Convert data files format.")]
    [DisplayName("Additional Evaluation")]
    [XmlElementName("ConvertEvaluationData")]
    public class ConvertEvaluationDataBuildStep : IBuildStep
    {
        [Description("Read evaluation data in given format."), DisplayName("Input file format")]
        public EvalDataFormat InputFormat { get; set; }

        [Description("Write evaluation data in given format."), DisplayName("Output file format")]
        public EvalDataFormat OutputFormat { get; set; }

        public ConvertEvaluationDataBuildStep()
        {
        }

        public ConvertEvaluationDataBuildStep(EvalDataFormat input, EvalDataFormat output)
        {
            this.InputFormat = input;
            this.OutputFormat = output;
        }

        public void Write(XmlElement element)
        {
            element.SetAttribute("input", InputFormat.ToString());
            element.SetAttribute("output", OutputFormat.ToString());
        }

        public void Read(XmlElement element)
        {
            // Input is read before output, so a missing 'input' throws before 'output' is
            // examined, and OutputFormat keeps its previous value.
            InputFormat =  element.GetEnumAttribute<EvalDataFormat>("input", null, () => throw new FormatException("Element requires attribute 'input'"));
            OutputFormat = element.GetEnumAttribute<EvalDataFormat>("output", null, () => throw new FormatException("Element requires attribute 'output'"));
        }
    }
}
