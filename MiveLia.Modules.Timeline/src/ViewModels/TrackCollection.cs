/*
 * Holds track view models plus a view sorted by ascending SortOrder, so tracks are reordered by
 * changing SortOrder values rather than by moving items. MoveUp and MoveDown look up a track's
 * neighbour in that sorted view, then swap or adjust the two orders. Insertion raises a new
 * track's order to the first unused value at or above its own.
 */
using MiveLia.Modules.Timeline.Api;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace MiveLia.Modules.Timeline.ViewModels
{
    internal class TrackCollection : ObservableCollection<ITrackViewModel>, ITrackList
    {
        public ICollectionView Sorted { get; }

        public TrackCollection()
        {
            var collection = CollectionViewSource.GetDefaultView(this);
            // The default view belongs to the collection itself, so bindings to this collection
            // share this sort.
            collection.SortDescriptions.Add(new SortDescription(nameof(ITrackViewModel.SortOrder), ListSortDirection.Ascending));
            Sorted = collection;
        }

        public void MoveUp(ITrackViewModel item)
        {
            // Neighbours come from the sorted view, not from insertion order, so index 0 holds the
            // lowest SortOrder.
            var list = Sorted.OfType<ITrackViewModel>().ToList();
            
            int currentIndex = list.IndexOf(item);
            if (currentIndex <= 0)
            {
                return;
            }

            var next = list[currentIndex - 1];

            // When the moving track is locked, the displaced neighbour is locked as well.
            if (item.SortOrderLocked)
            {
                next.SortOrderLocked = true;
            }

            // Swapping equal values would change nothing, so if both are 5 the item becomes 4 and
            // sorts ahead of the neighbour.
            if(next.SortOrder == item.SortOrder)
            {
                item.SortOrder = next.SortOrder - 1;
                return;
            }
            
            (next.SortOrder, item.SortOrder) = (item.SortOrder, next.SortOrder);

            // Re-sorts the view so that the swapped orders take effect.
            Sorted.Refresh();

        }

        public void MoveDown(ITrackViewModel item)
        {
            var list = Sorted.OfType<ITrackViewModel>().ToList();

            int currentIndex = list.IndexOf(item);
            // Nothing is done when the item is absent (index -1) or is already last.
            if (currentIndex < 0 || currentIndex == list.Count - 1)
            {
                return;
            }

            var next = list[currentIndex + 1];

            if (item.SortOrderLocked)
            {
                next.SortOrderLocked = true;
            }

            // If both orders are 5, the item becomes 6 and sorts after the neighbour.
            if (next.SortOrder == item.SortOrder)
            {
                item.SortOrder = next.SortOrder + 1;
                return;
            }

            (next.SortOrder, item.SortOrder) = (item.SortOrder, next.SortOrder);

            Sorted.Refresh();

        }

        protected override void InsertItem(int index, ITrackViewModel item)
        {
            int order = item.SortOrder;

            // Keeps orders unique: if a new track has order 2 and orders 2 and 3 are taken, it
            // gets 4.
            while (this.Any(x => x.SortOrder == order))
            {
                order++;
            }
            
            item.SortOrder = order;

            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            // Items are removed one at a time from the end, so each removal raises its own Remove
            // notification instead of a single reset.
            CheckReentrancy();
            while (Count > 0)
            {
                RemoveAt(Count - 1);
            }
        }
    }
}
