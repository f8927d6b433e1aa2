/*
 * Build step requesting regression evaluation metrics. It has no parameters, so Read and Write are
 * empty and nothing beyond its element is stored.
 */
using System.Xml;
using System.ComponentModel;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Regression evaluations metrics should be calculated.")]
    [DisplayName("Regression Evaluations")]
    [XmlElementName("RegressionEvaluations")]
    public class RegressionEvaluationsBuildStep : IBuildStep
    {
        public RegressionEvaluationsBuildStep()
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
