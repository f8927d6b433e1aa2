using System;

namespace Brirotra.ConfusionMatrix
{
    /// <summary>
    /// Representation of a session file *.session
    /// </summary>
    public class ConfusionSession : SessionFileBase
    {
        /// <summary>
        /// Predicted symbol as printed by us in the .csv file
        /// </summary>
        public string PredictedSymbol { get; }

        /// <summary>
        /// Actual symbol as printed by us in the .csv file
        /// </summary>
        public string ActualSymbol { get; }

        /// <summary>
        /// Score (probability or softmax value from classifier) as printed by us in the .csv file
        /// </summary>
        public double Score { get; }

        /// <summary>
        /// Start time of the event in seconds
        /// </summary>
        public double Start { get; }

        /// <summary>
        /// Duration of the event in seconds
        /// </summary>
        public double Duration { get; }

        /// <summary>
        /// Confidence value of the event (internally used to calulate confidence matrix).
        /// </summary>
        public double Confidence { get; }

        /// <summary>
        /// Confidence defaults to 0 here, whereas the CSV loader defaults to 1.
        /// </summary>
        public ConfusionSession(string predictedSymbol, string actualSymbol, double score, double start, double duration, string session = default, double confidence = 0)
        {
            PredictedSymbol = predictedSymbol;
            ActualSymbol = actualSymbol;
            Score = score;
            Start = start;
            Duration = duration;
            if (session != default)
            {
                // Session text is "id:name"; without a colon neither SessionId nor SessionName is
                // set, and text after a second colon is dropped.
                var parts = session.Split(':');
                if (parts.Length > 1)
                {
                    SessionId = parts[0];
                    SessionName = parts[1];
                }
            }
            Confidence = confidence;
        }
    }
}
