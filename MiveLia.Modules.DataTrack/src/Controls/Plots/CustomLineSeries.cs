using OxyPlot;
using OxyPlot.Series;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// A line series that can merge dense samples: each group of samples added with
    /// <see cref="AddPointWithMaxAggregation"/> becomes the one point of the group with the largest value.
    /// </summary>
    internal class CustomLineSeries : LineSeries
    {
        private DataPoint? _groupMax;
        private int _groupCount;

        /// <summary>
        /// Samples added through aggregation since the last clear, merged or not.
        /// </summary>
        public int AggregatedPointCount { get; private set; }

        /// <summary>
        /// Starts a new group for the samples that follow.
        /// </summary>
        public void BeginAddPoints()
        {
            _groupMax = null;
            _groupCount = 0;
        }

        /// <summary>
        /// Adds a sample to the current group; a group of count samples is written as its maximum.
        /// </summary>
        public void AddPointWithMaxAggregation(DataPoint point, int count)
        {
            AggregatedPointCount++;
            if (_groupMax is not { } max || point.Y > max.Y)
                _groupMax = point;

            if (++_groupCount >= count)
                EndAddPoints();
        }

        /// <summary>
        /// Writes the maximum of an unfinished group.
        /// </summary>
        public void EndAddPoints()
        {
            if (_groupMax is { } max)
                Points.Add(max);
            BeginAddPoints();
        }

        public void ClearPoints()
        {
            Points.Clear();
            AggregatedPointCount = 0;
            BeginAddPoints();
        }
    }
}
