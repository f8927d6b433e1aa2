using System;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    /// <summary>
    /// All sessions of the database, with running totals of data length, label length and the
    /// label histogram; the totals are kept by the add and remove overrides.
    /// </summary>
    public class SessionCollection : ObservableHashSet<SessionViewModel>
    {
        public TimeSpan DataLength { get; private set; }

        public TimeSpan LabelLength { get; private set; }

        public SymbolHistogram Histogram { get; } = new SymbolHistogram();

        public override bool Add(SessionViewModel item)
        {
            if (item == null || Contains(item))
            {
                return false;
            }

            DataLength += item.DataLength;
            LabelLength += item.LabelLength;
            Histogram.Add(item.Histogram);
            return base.Add(item);
        }

        public override bool Remove(SessionViewModel item)
        {
            if (item == null || !Contains(item))
            {
                return false;
            }

            DataLength -= item.DataLength;
            LabelLength -= item.LabelLength;
            Histogram.Remove(item.Histogram);
            return base.Remove(item);
        }

        public override void Clear()
        {
            DataLength = TimeSpan.Zero;
            LabelLength = TimeSpan.Zero;
            Histogram.Clear();
            base.Clear();
        }
    }
}
