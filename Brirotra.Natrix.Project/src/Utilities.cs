/*
 * Finds the dominant frequency among samples while tolerating small deviations between them.
 */
using System;
using System.Collections.Generic;

namespace Brirotra.Natrix.Project
{
    public static class Utilities
    {
        /// <summary>
        /// Counts each distinct frequency, scores every nonzero one by the counts lying within
        /// modeTolerance of it relative to its own value, and returns the top scorer. Example with
        /// tolerance 0.05: for 100, 100, 103, 200, both 100 and 103 score 3 and 200 scores 1, so
        /// 100 wins if the dictionary yields it first. No input, or only zeros, returns 0.
        /// </summary>
        public static double GetClusteredModeFrequency(IEnumerable<uint> frequencies, double modeTolerance = 0.05)
        {
            Dictionary<uint, uint> hist = new Dictionary<uint, uint>();

            foreach (uint frequency in frequencies)
            {
                _ = hist.TryGetValue(frequency, out uint count);
                hist[frequency] = count + 1;
            }

            Dictionary<uint, uint> freqs = new Dictionary<uint, uint>();

            foreach (KeyValuePair<uint, uint> entry in hist)
            {
                if (entry.Key > 0)
                {
                    freqs.Add(entry.Key, 0);

                    foreach (KeyValuePair<uint, uint> entry2 in hist)
                    {
                        double d = (double)Math.Abs((int)entry.Key - (int)entry2.Key) / (double)(int)entry.Key;

                        if (d >= 0 && d < modeTolerance)
                        {
                            freqs[entry.Key] += entry2.Value;
                        }
                    }
                }
            }

            uint mode = 0;
            uint modeCount = 0;

            foreach (KeyValuePair<uint, uint> entry in freqs)
            {
                // The comparison is strictly greater, so a tie keeps the earlier entry.
                if (entry.Value > modeCount)
                {
                    mode = entry.Key;
                    modeCount = entry.Value;
                }
            }

            return mode;
        }
    }
}
