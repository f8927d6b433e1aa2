/*
 * Build step for computing a confusion matrix. It has no settings, so Read and Write leave the
 * element untouched.
 */
using System.ComponentModel;
using System.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Compute confusion matrix")]
    [DisplayName("Confusion Matrix")]
    [XmlElementName("ConfusionMatrix")]
    public class ConfusionMatrixBuildStep : IBuildStep
    {
        public ConfusionMatrixBuildStep()
        {
        }

        public void Read(XmlElement element)
        {
        }

        public void Write(XmlElement element)
        {
        }
    }
}
