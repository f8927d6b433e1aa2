/*
 * Holds shared, preallocated event arguments for "Count" change notifications and an empty object
 * array, so notifiers can reuse them instead of allocating each time.
 */
using System;
using System.ComponentModel;

namespace Brirotra.Natrix.DatabaseControls.ViewModels;

internal static class ObservableHashSetSingletons
{
    public static readonly PropertyChangedEventArgs CountPropertyChanged = new PropertyChangedEventArgs("Count");
    public static readonly PropertyChangingEventArgs CountPropertyChanging = new PropertyChangingEventArgs("Count");
    public static readonly object[] NoItems = Array.Empty<object>();
}
