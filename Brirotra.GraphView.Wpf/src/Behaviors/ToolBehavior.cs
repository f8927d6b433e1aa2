/*
 * Base for tools attached to a GraphControl that are switched on and off through IsActive.
 * Attaching, detaching and changes to IsActive all go through Activate and Deactivate, whose
 * _isActive check runs OnActivated and OnDeactivating once per transition. An IsActive value set
 * before attaching takes effect in OnAttached, and detaching always deactivates.
 */
using System.Windows;
using Brirotra.GraphView.Wpf.Controls;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public abstract class ToolBehavior<TBehavior> : Microsoft.Xaml.Behaviors.Behavior<GraphControl>
        where TBehavior : ToolBehavior<TBehavior>
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive),
            typeof(bool),
            typeof(ToolBehavior<TBehavior>),
            new FrameworkPropertyMetadata(false, OnIsActiveChanged));

        /// <summary>
        /// Tracks whether OnActivated has run; it can differ from IsActive while detached.
        /// </summary>
        private bool _isActive;

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (IsActive)
            {
                Activate();
            }
        }

        protected override void OnDetaching()
        {
            Deactivate();
            base.OnDetaching();
        }

        protected abstract void OnActivated();

        protected abstract void OnDeactivating();

        private void Activate()
        {
            if (!_isActive)
            {
                _isActive = true;
                OnActivated();
            }
        }

        private void Deactivate()
        {
            if (_isActive)
            {
                // The hook runs before the flag is cleared, so the tool still counts as active
                // during it.
                OnDeactivating();
                _isActive = false;
            }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changes made while detached are ignored here and picked up by OnAttached.
            if (d is ToolBehavior<TBehavior> tool && tool.AssociatedObject != null)
            {
                if (tool.IsActive)
                {
                    tool.Activate();
                }
                else
                {
                    tool.Deactivate();
                }
            }
        }
    }
}
