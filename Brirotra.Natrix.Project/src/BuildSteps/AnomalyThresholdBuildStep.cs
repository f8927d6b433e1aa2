/*
 * Build step holding one anomaly threshold rate, which Write and Read store as a single
 * 'threshold' attribute on the step's XML element.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("Percentage of the mean absolute error (MAE) data range. A sample with an MAE over this threshold will be considered an anomaly. Tune this to make your model more/less sensitive to anomalies")]
    [DisplayName("Anomaly Threshold")]
    [XmlElementName("AnomalyThreshold")]
    public class AnomalyThresholdBuildStep : IBuildStep
    {
        [Description("Threshold value to detect anomaly."), DisplayName("Threshold")]
        public double ThresholdRate { get; set; }

        public AnomalyThresholdBuildStep()
        {
        }

        public AnomalyThresholdBuildStep(double threshold)
        {
            ThresholdRate = threshold;
        }

        public void Write(XmlElement element)
        {
            // Invariant culture makes the stored text independent of the machine's culture, so a
            // rate such as 0.25 is never written as "0,25".
            element.SetAttribute("threshold", ThresholdRate.ToString(CultureInfo.InvariantCulture));
        }

        public void Read(XmlElement element)
        {
            // The fallback callback throws FormatException, so an element without a usable
            // 'threshold' stops reading and does not leave a silent default rate.
            ThresholdRate = element.GetDoubleAttribute("threshold", null, () => throw new FormatException("MaeLoss requires attribute 'threshold'"));
        }
    }
}
