/*
 * Keeps a running count, minimum, maximum, mean and sums of the 2nd to 4th powers of deviations
 * from that mean, so statistics come out without storing samples. Values are added one at a time
 * by Push(Double) or by merging another instance's state with Push(RunningStatistics); Clone,
 * Reset and merging all go through CopyFrom, which copies the whole state.
 */
using System;
using System.Collections.Generic;

namespace Brirotra
{
    /// <summary>
    /// Incremental statistics on a 1D sample set, from the running central moments.
    /// </summary>
    public class RunningStatistics : IRunningStatistics
    {
        private Int64 _n;
        /// <summary>
        /// _m1 is the mean; _m2, _m3 and _m4 are sums of squared, cubed and fourth-power deviations
        /// from it, not yet divided by the count.
        /// </summary>
        private Double _m1, _m2, _m3, _m4;
        /// <summary>
        /// Start at the opposite infinities so the first pushed value replaces both bounds.
        /// </summary>
        private Double _min = Double.PositiveInfinity;
        private Double _max = Double.NegativeInfinity;

        public Int64 Count => _n;
        public Double Minimum => _n > 0 ? _min : Double.NaN;
        public Double Maximum => _n > 0 ? _max : Double.NaN;
        public Double Mean => _n > 0 ? _m1 : Double.NaN;
        /// <summary>
        /// Sample variance divides by n-1, e.g. after pushing 2 and 4, _m2 is 2, giving 2, while
        /// PopulationVariance gives 2/2 = 1.
        /// </summary>
        public Double Variance => _n < 2 ? Double.NaN : _m2 / (_n - 1);
        public Double PopulationVariance => _n < 1 ? Double.NaN : _m2 / _n;
        public Double StandardDeviation => Math.Sqrt(Variance);
        public Double PopulationStandardDeviation => Math.Sqrt(PopulationVariance);

        public Double Skewness => _n < 3 ? Double.NaN : (_n * _m3 * Math.Sqrt(_m2 / (_n - 1)) / (_m2 * _m2 * (_n - 2))) * (_n - 1);

        public Double PopulationSkewness => _n < 2 ? Double.NaN : Math.Sqrt(_n) * _m3 / Math.Pow(_m2, 1.5);

        public Double Kurtosis => _n < 4 ? Double.NaN : ((Double)_n * _n - 1) / ((_n - 2) * (_n - 3)) * (_n * _m4 / (_m2 * _m2) - 3 + 6.0 / (_n + 1));

        public Double PopulationKurtosis => _n < 3 ? Double.NaN : _n * _m4 / (_m2 * _m2) - 3.0;

        public void Push(Double value)
        {
            _n++;
            // d is the distance of the new value from the old mean, s its share of the mean shift;
            // for 2 then 4, the second push has n=2, d=2, s=1, t=2, so the mean becomes 3 and _m2
            // becomes 2.
            Double d = value - _m1;
            Double s = d / _n;
            Double s2 = s * s;
            Double t = d * s * (_n - 1);
            _m1 += s;
            // _m4 is updated before _m3, and _m3 before _m2, because each update reads the old
            // values of the lower moments.
            _m4 += t * s2 * (_n * _n - 3 * _n + 3) + 6 * s2 * _m2 - 4 * s * _m3;
            _m3 += t * s * (_n - 2) - 3 * s * _m2;
            _m2 += t;
            if (value < _min) _min = value;
            if (value > _max) _max = value;
        }

        public void Push(RunningStatistics other)
        {
            // Merging an empty set changes nothing, and into an empty set it simply takes the
            // other's state.
            if (other._n == 0) return;
            if (_n == 0)
            {
                CopyFrom(other);
                return;
            }
            Int64 n = _n + other._n;
            // Combined moments add both sets' sums plus correction terms from the gap d between
            // the two means, weighted by the sample counts.
            Double d = other._m1 - _m1;
            Double d2 = d * d, d3 = d2 * d, d4 = d2 * d2;
            Double na = _n, nb = other._n;
            Double m1 = (na * _m1 + nb * other._m1) / n;
            Double m2 = _m2 + other._m2 + d2 * na * nb / n;
            Double m3 = _m3 + other._m3 + d3 * na * nb * (na - nb) / ((Double)n * n)
                        + 3 * d * (na * other._m2 - nb * _m2) / n;
            Double m4 = _m4 + other._m4 + d4 * na * nb * (na * na - na * nb + nb * nb) / ((Double)n * n * n)
                        + 6 * d2 * (na * na * other._m2 + nb * nb * _m2) / ((Double)n * n)
                        + 4 * d * (na * other._m3 - nb * _m3) / n;
            _n = n; _m1 = m1; _m2 = m2; _m3 = m3; _m4 = m4;
            _min = Math.Min(_min, other._min);
            _max = Math.Max(_max, other._max);
        }

        public void PushRange(IEnumerable<Double> values)
        {
            foreach (var v in values) Push(v);
        }

        public void PushRange(IEnumerable<float> values)
        {
            foreach (var v in values) Push(v);
        }

        public IRunningStatistics Clone()
        {
            var clone = new RunningStatistics();
            clone.CopyFrom(this);
            return clone;
        }

        public void Reset()
        {
            // A fresh instance holds zero count and moments and infinite bounds, so copying it
            // restores the start state.
            CopyFrom(new RunningStatistics());
        }

        private void CopyFrom(RunningStatistics other)
        {
            _n = other._n; _m1 = other._m1; _m2 = other._m2; _m3 = other._m3; _m4 = other._m4;
            _min = other._min; _max = other._max;
        }
    }
}
