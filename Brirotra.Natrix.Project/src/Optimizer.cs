/*
 * Holds the learning rate and weight decay and reads and writes them as child elements. NaN marks
 * a value as unset, so it is left out when written.
 */
using Brirotra.Xml;
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public class Optimizer
    {
        public double LearningRate { get; set; }

        public double WeightDecay { get; set; }

        public Optimizer()
        {
            // These defaults, 0.001 and 0.0001, are also what ParseXml keeps when an element is
            // missing.
            LearningRate = 1e-3;
            WeightDecay = 1e-4;
        }

        public Optimizer(double learningRate, double weightDecay)
        {
            LearningRate = learningRate;
            WeightDecay = weightDecay;
        }

        /// <summary>
        /// True when at least one value is set, which includes the defaults.
        /// </summary>
        public bool Any() { return !double.IsNaN(LearningRate) || !double.IsNaN(WeightDecay); }

        public void ParseXml(XmlElement element)
        {
            if (element == null) return;

            LearningRate = element.GetDoubleValue("LearningRate", () => LearningRate);
            WeightDecay = element.GetDoubleValue("WeightDecay", () => WeightDecay);
        }

        public void UpdateXml(XmlElement element)
        {
            element.RemoveAll();

            if (!double.IsNaN(LearningRate))
            {
                // Invariant culture keeps the decimal point, so 0.001 is written "0.001" even
                // under a culture that uses commas.
                element.AddElement("LearningRate").InnerText = LearningRate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if (!double.IsNaN(WeightDecay))
            {
                element.AddElement("WeightDecay").InnerText = WeightDecay.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
