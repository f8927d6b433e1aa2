/*
 * Build step for calculating the MAE loss. It has no settings, so Read and Write leave the XML
 * element untouched.
 */
using System.ComponentModel;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Calculating the MAE loss for eg anomaly detection projects.")]
    [DisplayName("Mean Absolute Error Loss")]
    [XmlElementName("MaeLoss")]
    public class MaeLossBuildStep : IBuildStep
    {
        public MaeLossBuildStep()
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
