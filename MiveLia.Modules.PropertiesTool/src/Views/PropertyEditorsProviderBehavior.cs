/*
 * Connects a PropertyGrid to a bindable sequence of PropertyEditor objects, mirroring that
 * sequence into the grid's own PropertyEditors collection. Editors are added on attach and
 * whenever the bound sequence is replaced, and removed on detach or replacement. If the sequence
 * implements INotifyCollectionChanged, individual adds, removes and resets are applied to the grid
 * as well. addedPropertyEditors records what this behavior inserted, so a Reset, which carries no
 * old items, can still be undone.
 */
using QuaneniaSoftware.Windows.Controls.Grids;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using Microsoft.Xaml.Behaviors;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.PropertiesTool.Views
{
    class PropertyEditorsProviderBehavior : Behavior<PropertyGrid>
    {
        /// <summary>
        /// The change callback handles rebinding. Before attach, AssociatedObject is null and the
        /// callback does nothing, so OnAttached adds the current value instead.
        /// </summary>
        public static readonly DependencyProperty PropertyEditorsProperty =
            DependencyProperty.Register
            (
                nameof(PropertyEditors),
                typeof(IEnumerable<PropertyEditor>),
                typeof(PropertyEditorsProviderBehavior),
                new FrameworkPropertyMetadata(OnPropertyEditorsChanged)
            );

        // Editors this behavior has put into the grid, so a Reset can take them out again.
        private readonly List<PropertyEditor> addedPropertyEditors = new();

        public IEnumerable<PropertyEditor> PropertyEditors
        {
            get => (IEnumerable<PropertyEditor>)GetValue(PropertyEditorsProperty);
            set => SetValue(PropertyEditorsProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // A value bound before attach reaches the grid only here.
            if (PropertyEditors is IEnumerable<PropertyEditor> propertyEditors)
            {
                AddPropertyEditors(propertyEditors);
                SubscribeToCollectionChanged(propertyEditors);
            }
        }

        protected override void OnDetaching()
        {
            if (PropertyEditors is IEnumerable<PropertyEditor> propertyEditors)
            {
                // The collection is unsubscribed first, so no further change events arrive while
                // editors are being removed.
                UnsubscribeFromCollectionChanged(propertyEditors);
                RemovePropertyEditors(propertyEditors);
            }

            base.OnDetaching();
        }

        private static void OnPropertyEditorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Ignored while detached; the next OnAttached picks up the current value.
            if (d is PropertyEditorsProviderBehavior behavior && behavior.AssociatedObject is not null)
            {
                if (e.OldValue is IEnumerable<PropertyEditor> oldPropertyEditors)
                {
                    behavior.UnsubscribeFromCollectionChanged(oldPropertyEditors);
                    behavior.RemovePropertyEditors(oldPropertyEditors);
                }

                if (e.NewValue is IEnumerable<PropertyEditor> newPropertyEditors)
                {
                    behavior.AddPropertyEditors(newPropertyEditors);
                    behavior.SubscribeToCollectionChanged(newPropertyEditors);
                }
            }
        }

        private void OnPropertyEditorsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no old items, so every editor added here is removed and the current
            // contents are added again.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A copy is taken because RemovePropertyEditors also removes from
                // addedPropertyEditors while it iterates.
                RemovePropertyEditors(addedPropertyEditors.ToList());
                // The sender is the changed collection, and its current contents are re-added.
                if (sender is IEnumerable<PropertyEditor> currentPropertyEditors)
                {
                    AddPropertyEditors(currentPropertyEditors);
                }
                return;
            }

            // Replace and Move carry both old and new items, so they are handled as a removal
            // followed by an addition; the editor's position in the grid is not kept.
            if (e.OldItems is IList oldItems)
            {
                RemovePropertyEditors(oldItems.OfType<PropertyEditor>());
            }

            if (e.NewItems is IList newItems)
            {
                AddPropertyEditors(newItems.OfType<PropertyEditor>());
            }
        }

        private void SubscribeToCollectionChanged(IEnumerable<PropertyEditor> propertyEditors)
        {
            if (propertyEditors is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged += OnPropertyEditorsCollectionChanged;
            }
        }

        private void UnsubscribeFromCollectionChanged(IEnumerable<PropertyEditor> propertyEditors)
        {
            if (propertyEditors is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged -= OnPropertyEditorsCollectionChanged;
            }
        }

        private void AddPropertyEditors(IEnumerable<PropertyEditor> propertyEditors)
        {
            foreach (var propertyEditor in propertyEditors)
            {
                // Relies on being attached; every caller runs only once AssociatedObject is set.
                AssociatedObject!.PropertyEditors.Add(propertyEditor);
                addedPropertyEditors.Add(propertyEditor);
            }
        }

        private void RemovePropertyEditors(IEnumerable<PropertyEditor> propertyEditors)
        {
            foreach (var propertyEditor in propertyEditors)
            {
                AssociatedObject!.PropertyEditors.Remove(propertyEditor);
                // List.Remove drops only the first occurrence, so an editor added twice is tracked
                // twice.
                addedPropertyEditors.Remove(propertyEditor);
            }
        }
    }
}
