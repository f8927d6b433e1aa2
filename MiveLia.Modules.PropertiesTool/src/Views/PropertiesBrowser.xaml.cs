/*
 * Code-behind for the properties browser view. It wires the search box to a string filter and
 * keeps palette preset combo boxes in step with brush-valued properties. It also shows a lock
 * column only for targets marked with ShowLockablePropertyColumnAttribute. Lock toggles are bound
 * to a flag on the target object, and their checked and unchecked events record or clear the
 * property's value through PropertiesService under the target's group name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using QuaneniaSoftware.Windows.Controls.Editors;
using QuaneniaSoftware.Windows.Controls.Grids;
using MiveLia.Modules.PropertiesTool.Api;
using static MiveLia.Modules.PropertiesTool.Api.Services;
using MiveLia.Modules.PropertiesTool.Model;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.PropertiesTool.Views
{
    internal partial class PropertiesBrowser : UserControl
    {
        public PropertiesBrowser()
        {
            InitializeComponent();
        }

        private void FilterTextBox_OnTextChanged(object sender, AutoCompleteBoxEventArgs e)
        {
            // Blank or whitespace-only text turns off both the string filter and the grid's filter
            // state. The text is still copied into the filter's Value, so it is ready if the
            // filter is turned on again.
            _stringFilter.IsEnabled = propGrid.IsFilterActive = !string.IsNullOrWhiteSpace(filterTextBox.Text);
            _stringFilter.Value = filterTextBox.Text;
        }

        private void InitializeAdditionalLockColumn()
        {
            var column = new TreeListViewColumn
            {
                CellBorderThickness = new Thickness(0, 0, 1, 0),
                CellPadding = new Thickness(3, 0, 3, 0),
                CellTemplate = FindResource("PropertyLockTemplate") as DataTemplate,
                MinWidth = 16,
                Width = GridLength.Auto
            };

            // Inserting at index 1 puts the lock column directly after the first column.
            // OnRootItemChanged relies on this position when it later removes the column with
            // RemoveAt(1).
            propGrid.Columns.Insert(1, column);
        }

        private void PalettePresetLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is ComboBox cb) || !(cb.DataContext is ExtendedPropertyModel epm))
                return;

            // The index counts positions in MiveLiaHeatmapColorPalettes.All, so the combo box
            // items must be listed in the same order. If no palette matches, the selection is left
            // as it is.
            var index = 0;
            foreach (var palette in MiveLiaHeatmapColorPalettes.All)
            {
                if (ColorUtil.IsEqual(palette.Brush, epm.Value as System.Windows.Media.Brush))
                {
                    cb.SelectedIndex = index;
                    return;
                }
                index++;
            }
        }

        private void PalettePresetChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox cb) || !(cb.DataContext is ExtendedPropertyModel epm))
                return;
            // Clone gives the property its own brush, so later edits to it do not change the
            // shared preset. A null selection sets the value to null.
            epm.Value = (cb.SelectedItem as MiveLiaPalette)?.Brush.Clone();
        }

        /// <summary>
        /// Check if the active target is a lockable property target and create an additional column to display lock buttons if so.
        /// </summary>
        private void OnRootItemChanged(object sender, RoutedEventArgs e)
        {
            if (propGrid.DataObject?.GetType().GetCustomAttribute<ShowLockablePropertyColumnAttribute>() != null)
            {
                // The column counts act as a guard. With two columns the lock column is missing,
                // and with three it has already been added, so repeated root changes never add it
                // a second time.
                if (propGrid.Columns.Count == 2)
                    InitializeAdditionalLockColumn();
            }
            else if (propGrid.Columns.Count == 3) // We need to remove the additional column that has been added before.
                propGrid.Columns.RemoveAt(1);
        }

        private void OnPropertyLockButtonInitialized(object sender, EventArgs e)
        {
            var toggleButton = (ToggleButton) sender;
            var model = ((ExtendedPropertyModel) toggleButton.DataContext);
            // The lock flag's name comes from LockablePropertyAttribute on the property. A
            // property without the attribute leaves the toggle unbound.
            var lockableProperty = model?.PropertyDescriptor?.Attributes.OfType<LockablePropertyAttribute>().FirstOrDefault()?.LockedPropertyName;
            if(lockableProperty != null)
                toggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding($"Target.{lockableProperty}") {
                    Mode = BindingMode.TwoWay
                });
        }

        private void OnPropertyLocked(object sender, RoutedEventArgs e)
        {
            var toggleButton = (ToggleButton) sender;
            var model = ((ExtendedPropertyModel) toggleButton.DataContext);
            // The current value is stored under the target's group name and the property's
            // descriptor name. OnPropertyUnlocked clears the entry using the same key.
            var groupName = ShowLockablePropertyColumnAttribute.GetGroupName(model.Target);
            PropertiesService.LockProperty(groupName, model.PropertyDescriptor.Name, model.Value);
        }

        private void OnPropertyUnlocked(object sender, RoutedEventArgs e)
        {
            var toggleButton = (ToggleButton) sender;
            var model = ((ExtendedPropertyModel) toggleButton.DataContext);
            var groupName = ShowLockablePropertyColumnAttribute.GetGroupName(model.Target);
            PropertiesService.UnlockProperty(groupName, model.PropertyDescriptor.Name);
        }
    }
}
