using System;
using System.Collections.Generic;

namespace Brirotra
{
    /// <summary>
    /// Represents incremental statistics on a 1D sample set
    /// </summary>
    public interface IRunningStatistics 
    {
        /// <summary>
        /// Number of samples pushed into calculation
        /// </summary>
        public Int64 Count { get; }

        /// <summary>
        /// Smallest value
        /// </summary>
        public Double Minimum { get; }

        /// <summary>
        /// Largest value
        /// </summary>
        public Double Maximum { get; }

        /// <summary>
        /// Arithmetic mean
        /// </summary>
        public Double Mean { get; }

        /// <summary>
        /// Variance (with one degree of freedom in the denominator).
        /// </summary>
        public Double Variance { get; }

        /// <summary>
        /// Population variance (Calculated by division by N and not N - 1)
        /// </summary>
        public Double PopulationVariance { get; }

        /// <summary>
        /// Standard deviation
        /// </summary>
        public Double StandardDeviation { get; }

        /// <summary>
        /// Standard deviation of the population
        /// </summary>
        public Double PopulationStandardDeviation { get; }


        /// <summary>
        /// Skewness of the observations
        /// </summary>
        public Double Skewness { get; }

        /// <summary>
        /// Skewness of the population
        /// </summary>
        public Double PopulationSkewness { get; }

        /// <summary>
        /// Kurtosis per 1prEN14737
        /// </summary>
        public Double Kurtosis { get; }

        /// <summary>
        /// Kurtosis (perhaps biased) per 1prEN14737
        /// </summary>
        public Double PopulationKurtosis { get; }

        /// <summary>
        /// Push a new floating point value into the calculation
        /// </summary>
        /// <param name="value">New value to add to statistics</param>
        void Push(Double value);

        /// <summary>
        /// Push a new statistics into this calculation (to combine results)
        /// </summary>
        /// <param name="other"></param>
        void Push(RunningStatistics other);

        /// <summary>
        /// Convenience method to Push all of an enumeration
        /// </summary>
        /// <param name="values"></param>
        void PushRange(IEnumerable<Double> values);

        /// <summary>
        /// Convenience method to Push all of an enumeration
        /// </summary>
        /// <param name="values"></param>
        void PushRange(IEnumerable<float> values);

        /// <summary>
        /// Clone the object
        /// </summary>
        /// <returns></returns>
        IRunningStatistics Clone();

        /// <summary>
        /// Restart all accumulators
        /// </summary>
        void Reset();
    }
}
