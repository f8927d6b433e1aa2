// Stand-in for the suite's property grid (QuaneniaSoftware.Windows.Controls.Grids).
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using QuaneniaSoftware.Windows.Data.Filtering;

namespace QuaneniaSoftware.Windows.Controls.Grids
{
    public class PropertyGrid : TreeListBox
    {
        public static readonly DependencyProperty DataObjectProperty = DependencyProperty.Register(
            nameof(DataObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty IsFilterActiveProperty = DependencyProperty.Register(
            nameof(IsFilterActive), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(false));

        public static readonly DependencyProperty DataFactoryProperty = DependencyProperty.Register(
            nameof(DataFactory), typeof(IDataFactory), typeof(PropertyGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty DataFilterProperty = DependencyProperty.Register(
            nameof(DataFilter), typeof(IDataFilter), typeof(PropertyGrid), new PropertyMetadata(null));

        public object DataObject
        {
            get => GetValue(DataObjectProperty);
            set => SetValue(DataObjectProperty, value);
        }

        public bool IsFilterActive
        {
            get => (bool)GetValue(IsFilterActiveProperty);
            set => SetValue(IsFilterActiveProperty, value);
        }

        public IDataFactory DataFactory
        {
            get => (IDataFactory)GetValue(DataFactoryProperty);
            set => SetValue(DataFactoryProperty, value);
        }

        public IDataFilter DataFilter
        {
            get => (IDataFilter)GetValue(DataFilterProperty);
            set => SetValue(DataFilterProperty, value);
        }

        public PropertyEditorCollection PropertyEditors { get; } = new PropertyEditorCollection();

        public CategoryEditorCollection CategoryEditors { get; } = new CategoryEditorCollection();
    }
}
