/*
 * Lets XAML bind a collection of category editors onto a PropertyGrid, which only exposes a
 * CategoryEditors list to add to. Editors enter the grid in three ways: when the behavior
 * attaches, when the bound property is replaced, and through CollectionChanged events if the bound
 * collection raises them. Every editor the behavior adds is recorded in its own list, so it can
 * later remove exactly those editors. Editors placed in the grid by other code are left alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Grids;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using Microsoft.Xaml.Behaviors;

namespace MiveLia.Modules.PropertiesTool.Views
{
    internal class CategoryEditorsProviderBehavior : Behavior<PropertyGrid>
    {
        public static readonly DependencyProperty CategoryEditorsProperty =
            DependencyProperty.Register(
                nameof(CategoryEditors),
                typeof(IEnumerable<CategoryEditor>),
                typeof(CategoryEditorsProviderBehavior),
                new FrameworkPropertyMetadata(null, OnCategoryEditorsChanged));

        /// <summary>
        /// Records the editors this behavior put into the grid. A Reset event carries no OldItems,
        /// so this list is the only record of what has to be taken out again.
        /// </summary>
        private readonly List<CategoryEditor> _addedCategoryEditors = new List<CategoryEditor>();

        public IEnumerable<CategoryEditor> CategoryEditors
        {
            get => (IEnumerable<CategoryEditor>) GetValue(CategoryEditorsProperty);
            set => SetValue(CategoryEditorsProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            var categoryEditors = CategoryEditors;
            if (categoryEditors != null)
            {
                AddCategoryEditors(categoryEditors);
                SubscribeToCollectionChanged(categoryEditors);
            }
        }

        protected override void OnDetaching()
        {
            var categoryEditors = CategoryEditors;
            if (categoryEditors != null)
            {
                UnsubscribeFromCollectionChanged(categoryEditors);
                RemoveCategoryEditors(categoryEditors);
            }

            base.OnDetaching();
        }

        /// <summary>
        /// Changes made before attachment are ignored here, because OnAttached reads the current
        /// value at that point. The old collection is unsubscribed before its editors are removed,
        /// so a late event from it cannot add them back.
        /// </summary>
        private static void OnCategoryEditorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CategoryEditorsProviderBehavior behavior) || behavior.AssociatedObject == null)
                return;

            if (e.OldValue is IEnumerable<CategoryEditor> oldCategoryEditors)
            {
                behavior.UnsubscribeFromCollectionChanged(oldCategoryEditors);
                behavior.RemoveCategoryEditors(oldCategoryEditors);
            }

            if (e.NewValue is IEnumerable<CategoryEditor> newCategoryEditors)
            {
                behavior.AddCategoryEditors(newCategoryEditors);
                behavior.SubscribeToCollectionChanged(newCategoryEditors);
            }
        }

        /// <summary>
        /// On Reset, every tracked editor is removed and the grid is rebuilt from the sender's
        /// current contents. A copy of the list is made with ToList because RemoveCategoryEditors
        /// changes the list while looping over it. A Replace event removes OldItems before adding
        /// NewItems.
        /// </summary>
        private void OnCategoryEditorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveCategoryEditors(_addedCategoryEditors.ToList());
                AddCategoryEditors(((IEnumerable) sender).OfType<CategoryEditor>());
                return;
            }

            var oldCategoryEditors = e.OldItems;
            if (oldCategoryEditors != null)
                RemoveCategoryEditors(oldCategoryEditors.OfType<CategoryEditor>());

            var newCategoryEditors = e.NewItems;
            if (newCategoryEditors != null)
                AddCategoryEditors(newCategoryEditors.OfType<CategoryEditor>());
        }

        private void SubscribeToCollectionChanged(IEnumerable<CategoryEditor> categoryEditors)
        {
            if (categoryEditors is INotifyCollectionChanged notifyCollectionChanged)
                notifyCollectionChanged.CollectionChanged += OnCategoryEditorsCollectionChanged;
        }

        private void UnsubscribeFromCollectionChanged(IEnumerable<CategoryEditor> categoryEditors)
        {
            if (categoryEditors is INotifyCollectionChanged notifyCollectionChanged)
                notifyCollectionChanged.CollectionChanged -= OnCategoryEditorsCollectionChanged;
        }

        /// <summary>
        /// No duplicate check is made. If the same editor is added twice, it is stored twice in
        /// both the grid and the tracking list.
        /// </summary>
        private void AddCategoryEditors(IEnumerable<CategoryEditor> categoryEditors)
        {
            foreach (var categoryEditor in categoryEditors)
            {
                AssociatedObject.CategoryEditors.Add(categoryEditor);
                _addedCategoryEditors.Add(categoryEditor);
            }
        }

        /// <summary>
        /// List.Remove takes out only the first match, so an editor added twice needs two removals
        /// to leave the grid.
        /// </summary>
        private void RemoveCategoryEditors(IEnumerable<CategoryEditor> categoryEditors)
        {
            foreach (var categoryEditor in categoryEditors)
            {
                AssociatedObject.CategoryEditors.Remove(categoryEditor);
                _addedCategoryEditors.Remove(categoryEditor);
            }
        }
    }
}
