/*
 * Build step for training the network. It has no settings, so Read and Write store nothing beyond
 * the element itself.
 */
using System.ComponentModel;
using System.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Train neural network.")]
    [DisplayName("Model Training")]
    [XmlElementName("Training")]
    public class TrainingBuildStep : IBuildStep
    {
        public TrainingBuildStep()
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
