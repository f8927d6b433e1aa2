using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using MiveLia.Modules.SolutionExplorer.Api;
using Prism.Mvvm;

namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// An entry of the recent workspace or document lists.
/// </summary>
internal class DocumentReference : BindableBase, IDocumentReference
{
    private string _description;
    private bool _isPinned;
    private DateTime _lastOpenedDateTime;

    public string Name { get; init; }
    public Uri Location { get; init; }
    public ImageSource ImageSourceLarge { get; init; }
    public ImageSource ImageSourceSmall { get; init; }

    public string Description { get => _description; set => SetProperty(ref _description, value); }
    public bool IsPinned { get => _isPinned; set => SetProperty(ref _isPinned, value); }
    public DateTime LastOpenedDateTime { get => _lastOpenedDateTime; set => SetProperty(ref _lastOpenedDateTime, value); }
}

/// <summary>
/// A recent list: newest first, one entry per location (adding a location again moves it to the
/// top, keeping its pin).
/// </summary>
internal class DocumentReferenceCollection : ObservableCollection<IDocumentReference>
{
    protected override void InsertItem(int index, IDocumentReference item)
    {
        for (var i = Count - 1; i >= 0; i--)
        {
            if (this[i].Location == item.Location)
            {
                item.IsPinned |= this[i].IsPinned;
                RemoveAt(i);
            }
        }

        // Entries are kept newest first; loading adds them in stored order with their times.
        index = 0;
        while (index < Count && this[index].LastOpenedDateTime > item.LastOpenedDateTime)
            index++;
        base.InsertItem(index, item);
    }
}
