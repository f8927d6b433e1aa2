/*
 * Invalidates the root's children when LegacyDeviceNodeServiceEnabled changes, so the node
 * explorer adapter recomputes its top level from that flag.
 */
using QuaneniaSoftware.Windows.Controls.Grids;
using MiveLia.Shell.Api.Services;
using Microsoft.Xaml.Behaviors;
using System.ComponentModel;

namespace MiveLia.Modules.ViperProject.Views.ToolWindows
{
    internal class InvalidateChildrenBehavior : Behavior<TreeListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            Services.PreferencesService.PropertyChanged += OnPreferencesPropertyChanged;
        }

        protected override void OnDetaching()
        {
            // Unsubscribing stops the shared service from holding a detached tree.
            Services.PreferencesService.PropertyChanged -= OnPreferencesPropertyChanged;
            base.OnDetaching();
        }

        private void OnPreferencesPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPreferencesService.LegacyDeviceNodeServiceEnabled))
            {
                AssociatedObject?.InvalidateChildren(AssociatedObject.RootItem);
            }
        }
    }
}
