/*
 * Tests the list views built on ReactiveViewModel: a list bound to an observable of immutable
 * snapshots, Sort, Filter and Page views over that list, and a list of item view models. Each test
 * pushes whole snapshots through a Subject and checks that the view follows the latest one.
 */
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalnoZo.Embryo.ReactiveUI;

namespace Embryo.Tests;

public class CollectionViewTests
{
    private class ListViewModel : ReactiveViewModel
    {
        /// <summary>
        /// A scheduler can be passed in so a test controls when queued work runs.
        /// </summary>
        public ListViewModel(IScheduler scheduler = null) : base(scheduler) { }

        public IReactiveList<T> Bind<T>(IObservable<IImmutableList<T>> values) => BindList(values);

        /// <summary>
        /// The matcher decides when an existing item view model is kept for a value in a new
        /// snapshot. Values without a match get a new view model from the factory.
        /// </summary>
        public IReactiveList<ItemViewModel> BindItems(IObservable<IImmutableList<int>> values) =>
            BindListAsViewModels(values, v => new ItemViewModel(v), (vm, v) => vm.Value == v);
    }

    private class ItemViewModel : ReactiveViewModel
    {
        public ItemViewModel(int value)
        {
            Value = value;
            // Lets the test observe whether the list disposed this item.
            AddDisposable(System.Reactive.Disposables.Disposable.Create(() => IsDisposed = true));
        }

        public int Value { get; }

        public bool IsDisposed { get; private set; }
    }

    private class Keyed : INotifyPropertyChanged
    {
        private int _key;

        /// <summary>
        /// PropertyChanged is raised on every set, which the sort test relies on when it changes
        /// keys.
        /// </summary>
        public int Key { get => _key; set { _key = value; PropertyChanged?.Invoke(this, new(nameof(Key))); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    private readonly Subject<IImmutableList<int>> _values = new();
    private readonly ListViewModel _viewModel = new();

    /// <summary>
    /// Each call sends a complete new snapshot that replaces the previous contents, rather than
    /// appending to them.
    /// </summary>
    private void Push(params int[] values) => _values.OnNext(values.ToImmutableList());

    [Fact]
    public void Sorted_OrdersTheSourceAndFollowsIt()
    {
        // The comparer is reversed, so the view sorts in descending order.
        var sorted = _viewModel.Bind(_values).Sort((x, y) => y.CompareTo(x));

        Push(1, 3, 2);
        Assert.Equal(new[] { 3, 2, 1 }, sorted);

        Push(1, 4);
        // The new snapshot replaces the old one, so 3 and 2 disappear and the order becomes 4, 1.
        Assert.Equal(new[] { 4, 1 }, sorted);
    }

    [Fact]
    public void Sorted_EventsMatchTheContents_WhenSeveralChangesAreQueued()
    {
        // HistoricalScheduler runs queued work only when Start is called, so several changes can
        // pile up before the view handles them.
        var scheduler = new HistoricalScheduler();
        var (a, b, c) = (new Keyed { Key = 1 }, new Keyed { Key = 2 }, new Keyed { Key = 3 });
        var sorted = new ListViewModel(scheduler).Bind(Observable.Return(ImmutableList.Create(a, b, c)))
            .Sort((x, y) => x.Key.CompareTo(y.Key));
        var mirror = new List<Keyed>();
        // Replays each event onto mirror. A Reset copies the whole view, and any other event is
        // treated as a move. The assertion inside the handler checks that the contents already
        // match after each single event, not only at the end.
        sorted.CollectionChanged += (_, e) =>
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                mirror = sorted.ToList();
            }
            else
            {
                mirror.RemoveAt(e.OldStartingIndex);
                mirror.Insert(e.NewStartingIndex, (Keyed)e.NewItems[0]);
            }

            Assert.Equal(sorted, mirror);
        };
        scheduler.Start();

        // Keys change from 1, 2, 3 to 4, 5, 3 while both changes are queued, so the final order is
        // c (3), a (4), b (5).
        a.Key = 4;
        b.Key = 5;
        scheduler.Start();
        Assert.Equal(new[] { c, a, b }, mirror);
    }

    [Fact]
    public void Filtered_ShowsNothingUntilParameters_ThenTheItemsThatPass()
    {
        var threshold = new Subject<int>();
        var filtered = _viewModel.Bind(_values).Filter(threshold, (t, x) => x > t);

        Push(1, 3, 2);
        // No threshold has arrived yet, so nothing is shown although the source holds three items.
        Assert.Empty(filtered);

        threshold.OnNext(1);
        // With threshold 1, the values 3 and 2 pass and 1 is hidden. SourceCount still counts all
        // 3 items.
        Assert.Equal(new[] { 3, 2 }, filtered);
        Assert.True(filtered.HasHiddenItems);
        Assert.Equal(3, filtered.SourceCount);

        // The new snapshot reuses the last threshold, 1. The value 5 passes, so nothing is hidden.
        Push(5);
        Assert.Equal(new[] { 5 }, filtered);
        Assert.False(filtered.HasHiddenItems);
    }

    [Fact]
    public void Paged_ShowsOnePageAndWhatLiesAroundIt()
    {
        var page = new Subject<int>();
        var paged = _viewModel.Bind(_values).Page(page, 2);

        Push(1, 2, 3, 4, 5);
        // Before any page number arrives, the first page of size 2 is shown.
        Assert.Equal(new[] { 1, 2 }, paged);
        Assert.False(paged.HasHiddenItemsBefore);
        Assert.True(paged.HasHiddenItemsAfter);

        // Pages count from 0, so page 2 of size 2 starts at index 4 and leaves only 5.
        page.OnNext(2);
        Assert.Equal(new[] { 5 }, paged);
        Assert.True(paged.HasHiddenItemsBefore);
        Assert.False(paged.HasHiddenItemsAfter);
    }

    [Fact]
    public void ViewModelList_KeepsMatchedItems_AndDisposesDroppedOnes()
    {
        var items = _viewModel.BindItems(_values);

        Push(1, 2);
        var (one, two) = (items.First(), items.Last());

        // The view model for 2 is matched and reused, now at the front. The one for 1 is dropped
        // and disposed, and 3 gets a new view model.
        Push(2, 3);
        Assert.Same(two, items.First());
        Assert.Equal(new[] { 2, 3 }, items.Select(i => i.Value));
        Assert.True(one.IsDisposed);
        Assert.False(two.IsDisposed);
    }
}
