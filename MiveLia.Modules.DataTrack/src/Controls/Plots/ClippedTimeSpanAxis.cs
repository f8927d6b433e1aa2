/*
 * Trims the interval an OxyPlot time-span axis places ticks in to the seconds covered by
 * ClampTicks, then lets the base axis compute the ticks.
 */
using Brirotra;
using OxyPlot.Axes;
using System.Collections.Generic;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    class ClippedTimeSpanAxis : TimeSpanAxis
    {
        public TimeInterval ClampTicks { get; set; }

        protected override IList<double> CreateTickValues(double from, double to, double step, int maxTicks = 1000)
        {
            // Zero disables clamping; otherwise from -5 with ClampTicks starting at 0 s becomes 0.
            if(ClampTicks != TimeInterval.Zero)
            {
                if (from < ClampTicks.Begin.TotalSeconds) from = ClampTicks.Begin.TotalSeconds;
                if (to > ClampTicks.End.TotalSeconds) to = ClampTicks.End.TotalSeconds;
            }

            return base.CreateTickValues(from, to, step, maxTicks);
        }
    }
}
