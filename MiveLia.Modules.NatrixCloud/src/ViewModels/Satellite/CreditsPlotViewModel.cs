/*
 * Draws a team's credit history with OxyPlot. Sync passes the subscription's credit entries to
 * UpdatePlot. UpdatePlot makes one time slice for each distinct entry time, plus one for the
 * current time, and turns those slices into series. Non-negative entries build a stepped Total
 * Credits line, and negative entries that carry a user build per-user usage areas. ClearPlot
 * replaces _seriesByName on every update, GetOrCreateSeries fills it again, and the finished set
 * replaces PlotModel's series at the end.
 */
using MiveLia.Modules.NatrixCloud.Api;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{

    class CreditsPlotViewModel : BindableBase
    {
        /// <summary>
        /// Series keyed by title. It is null until the first UpdatePlot, which calls ClearPlot
        /// before any lookup, so GetOrCreateSeries can't be used earlier.
        /// </summary>
        Dictionary<string, LineSeries> _seriesByName;

        public PlotModel PlotModel { get; }

        /// <summary>
        /// One point in time. Credits is the sum of all non-negative entries at or before Time.
        /// Usage[i] is the usage of user i plus that of every user with a higher index.
        /// </summary>
        class DateTimeSlice
        {
            public override string ToString()
            {
                return Time.ToString() + " : " + string.Join(", ", Usage);
            }

            public DateTime Time;
            public int Credits;
            public int[] Usage;
        }

        public CreditsPlotViewModel()
        {
            // The border is drawn only on the left and bottom edges, because OxyThickness takes
            // left, top, right and bottom.
            var model = new PlotModel
            {
                TextColor = OxyColor.FromArgb(255, 200, 200, 200),
                PlotAreaBorderColor = OxyColor.FromArgb(255, 200, 200, 200),
                PlotAreaBorderThickness = new OxyThickness(2, 0, 0, 2)
            };

            // The value axis stays fixed; only the time axis below it can be zoomed and panned.
            var leftAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                TicklineColor = OxyColor.FromArgb(255, 255, 255, 255),
                IsZoomEnabled = false,
                IsPanEnabled = false,
            };

            var bottomAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                TicklineColor = OxyColor.FromArgb(255, 255, 255, 255),
                IsZoomEnabled = true,
                IsPanEnabled = true,
            };

            model.Axes.Add(leftAxis);
            model.Axes.Add(bottomAxis);

            PlotModel = model;
        }

        public void Sync(CloudTeam team)
        {
            // Plot
            var sub = team.Subscription;

            UpdatePlot(sub.CreditUsage);
        }

        void ClearPlot()
        {
            _seriesByName = new Dictionary<string, LineSeries>();
        }

        /// <summary>
        /// Returns the series with this title and creates it on first request. step picks a
        /// StairStepSeries over an AreaSeries and matters only when the series is created.
        /// </summary>
        LineSeries GetOrCreateSeries(string name, bool step = false)
        {
            if (!_seriesByName.TryGetValue(name, out LineSeries series))
            {
                if (step)
                {
                    series = new StairStepSeries();
                }
                else
                {
                    series = new AreaSeries();
                }
                series.Title = name;
                _seriesByName.Add(name, series);
            }
            return series;
        }

        void AddDataPoint(string name, DateTime time, int value)
        {
            var series = GetOrCreateSeries(name);
            // Converts the DateTime to the double that OxyPlot's DateTimeAxis uses for positions.
            var timeInOle = Axis.ToDouble(time);
            series.Points.Add(new DataPoint(timeInOle, value));
        }

        void UpdatePlot(IEnumerable<CreditUsage> data)
        {
            var slices = new List<DateTimeSlice>();
            var users = Array.Empty<string>();
            if (data != null)
            {
                var now = DateTime.UtcNow;
                // Materialises the data once, so the input sequence is not enumerated again for
                // each query below.
                var items = data as CreditUsage[] ?? data.ToArray();
                // create time slices
                var events = items.Select(x => x.TimeUtc).Concat(new[] { now }).OrderBy(x => x).Distinct().ToList();

                // gather all users with decreasing credits
                users = items.Where(x => x.User != null && x.Credits < 0).Select(x => x.User).Distinct().ToArray();

                // create a lookup from user name to user index
                var indexByUser = users.Select((user, index) => new { user, index })
                    .ToDictionary(x => x.user, x => x.index);

                // Events are sorted, distinct and include the current time, so the last slice
                // holds totals up to now. For example, entries at 10:00 and 12:00 read at 15:00
                // give three slices.
                foreach (var @event in events)
                {
                    // 1 slice for each event
                    slices.Add(new DateTimeSlice
                    {
                        Time = @event,
                        Usage = new int[users.Length] // each slice has the usage all all the users
                    });
                }

                // Each entry is added to every slice at or after its time, which makes every slice
                // a running total rather than an amount for one interval.
                foreach (var credit in items)
                {
                    // Total Credits sums only non-negative entries; negative entries go into Usage
                    // instead.
                    if (credit.Credits >= 0)  // assume this is an event not a team action
                    {
                        // add the total credits for each slice that follows (slices are ordered 
                        // by time) and it increment the total credits, etc.
                        foreach (var slice in slices.Where(x => x.Time >= credit.TimeUtc))
                        {
                            slice.Credits += credit.Credits;
                        }
                    }
                    else
                    {
                        // find the user index 
                        if (credit.User == null)
                        {
                            // Entries without a user are skipped. They were also left out of
                            // users, so no index exists for them.
                            continue;
                        }
                        // The lookup always succeeds here, because users holds every non-null user
                        // that has a negative entry.
                        var userIndex = indexByUser[credit.User];

                        // add the credit to the total  
                        foreach (var slice in slices.Where(x => x.Time >= credit.TimeUtc))
                        {
                            // add expence to all users on 
                            // earlier users for plotting later usage
                            for (int i=0; i <= userIndex; i++)
                            {
                                // Adding to indices 0 through userIndex nests the areas. With
                                // users A (0) and B (1), A spending 5 and B spending 3 gives
                                // Usage[0] = 8 and Usage[1] = 3, so A's area is the outer sum.
                                slice.Usage[i] += -credit.Credits;
                            }
                        }
                    }
                }
            }
            // update plot data
            ClearPlot();

            // Created first with step set, so AddDataPoint finds it and does not make an
            // AreaSeries. With no data, this leaves one empty Total Credits series.
            GetOrCreateSeries("Total Credits", true);

            foreach (var slice in slices)
            {
                AddDataPoint("Total Credits", slice.Time, slice.Credits);
                for (int i = 0; i < users.Length; i++)
                {
                    // Every user gets a point at every slice, including zeros before their first
                    // expense, so all areas share the same time points.
                    AddDataPoint(users[i], slice.Time, slice.Usage[i]);
                }
            }

            // update plot view
            PlotModel.Series.Clear();
            // The series set is rebuilt from scratch, so users who no longer appear drop out of
            // the plot.
            foreach (var series in _seriesByName.Values)
            {
                PlotModel.Series.Add(series);
            }

            // Passing true makes OxyPlot update its data before redrawing.
            PlotModel.InvalidatePlot(true);
        }
    }
}
