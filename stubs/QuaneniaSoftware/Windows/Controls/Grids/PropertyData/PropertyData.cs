// Stand-in for QuaneniaSoftware.Windows.Controls.Grids.PropertyData (the suite's property grid data
// models and factories).
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;

namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyData
{
    public enum CollectionPropertyDisplayMode
    {
        Default,
        EditableInline,
        None
    }

    public enum PropertyExpandability
    {
        Default,
        Never,
        Always
    }

    /// <summary>
    /// Orders the models of a property grid by name.
    /// </summary>
    public class DataModelSortComparer : IComparer<IDataModel>
    {
        public int Compare(IDataModel x, IDataModel y) => string.Compare(x?.Name, y?.Name, StringComparison.CurrentCulture);
    }

    public interface IDataModel : INotifyPropertyChanged
    {
        string Name { get; }
        IDataModel Parent { get; set; }
        bool IsExpanded { get; set; }
    }

    public interface ICategoryModel : IDataModel
    {
    }

    public interface IPropertyModel : IDataModel
    {
        string Category { get; }
        string Description { get; }
        string DisplayName { get; }
        bool IsReadOnly { get; }
        object Target { get; }
        object Value { get; set; }
        Type ValueType { get; }
    }

    /// <summary>
    /// Base of the data models: name, parent and change notification.
    /// </summary>
    public abstract class DataModelBase : IDataModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Name { get; }

        public IDataModel Parent { get; set; }

        public bool IsExpanded { get; set; }

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class CategoryModel : DataModelBase, ICategoryModel
    {
        private readonly string _name;

        public CategoryModel(string name)
        {
            _name = name;
        }

        public override string Name => _name;
    }

    public abstract class CachedPropertyModelBase : DataModelBase, IPropertyModel
    {
        public abstract string Category { get; }
        public abstract string Description { get; }
        public abstract string DisplayName { get; }
        public abstract bool IsReadOnly { get; }
        public abstract object Target { get; }
        public abstract object Value { get; set; }
        public abstract Type ValueType { get; }
    }

    /// <summary>
    /// A property of an object, read and written through its <see cref="PropertyDescriptor"/>.
    /// </summary>
    public class PropertyDescriptorPropertyModel : CachedPropertyModelBase
    {
        private readonly object _target;

        public PropertyDescriptorPropertyModel(object target, PropertyDescriptor propertyDescriptor)
        {
            _target = target;
            PropertyDescriptor = propertyDescriptor;
        }

        public PropertyDescriptor PropertyDescriptor { get; }

        public override string Name => PropertyDescriptor.Name;
        public override string Category => PropertyDescriptor.Category;
        public override string Description => PropertyDescriptor.Description;
        public override string DisplayName => PropertyDescriptor.DisplayName;
        public override bool IsReadOnly => PropertyDescriptor.IsReadOnly;
        public override object Target => _target;
        public override Type ValueType => PropertyDescriptor.PropertyType;

        public override object Value
        {
            get => PropertyDescriptor.GetValue(_target);
            set
            {
                PropertyDescriptor.SetValue(_target, value);
                NotifyPropertyChanged(nameof(Value));
            }
        }
    }

    /// <summary>
    /// What a property grid asks a data factory for.
    /// </summary>
    public interface IDataFactoryRequest
    {
        bool AreAttachedPropertiesBrowsable { get; }
        bool AreCategoriesAutoExpanded { get; }
        bool AreInheritedPropertiesBrowsable { get; }
        bool AreNestedCategoriesSupported { get; }
        bool ArePropertiesAutoExpanded { get; }
        bool AreReadOnlyPropertiesBrowsable { get; }
        IEnumerable<Attribute> BrowsableAttributes { get; }
        IEnumerable<CategoryEditor> CategoryEditors { get; }
        CollectionPropertyDisplayMode CollectionPropertyDisplayMode { get; }
        IList<object> DataObjects { get; }
        bool IsCategorized { get; }
        bool IsHostReadOnly { get; }
        string MiscCategoryName { get; }
        IDataModel Parent { get; }
        IEnumerable<IPropertyModel> Properties { get; }
        PropertyExpandability PropertyExpandability { get; }
        DataModelSortComparer SortComparer { get; }
        object Source { get; }
        object Tag { get; }
    }

    public interface IDataFactory
    {
        IList<IPropertyModel> GetPropertyModels(IDataFactoryRequest request);
    }

    /// <summary>
    /// Makes property models from the type descriptor of the first data object.
    /// </summary>
    public class TypeDescriptorFactory : IDataFactory
    {
        public IList<IPropertyModel> GetPropertyModels(IDataFactoryRequest request)
            => request.DataObjects?.Count > 0 ? GetPropertyModels(request.DataObjects[0], request) : new List<IPropertyModel>();

        protected virtual IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var attributes = request.BrowsableAttributes?.ToArray() ?? new Attribute[] { BrowsableAttribute.Yes };
            return TypeDescriptor.GetProperties(dataObject, attributes).Cast<PropertyDescriptor>()
                .Where(p => request.AreReadOnlyPropertiesBrowsable || !p.IsReadOnly)
                .Select(p => CreatePropertyModel(dataObject, p, request))
                .Where(m => m != null)
                .ToList();
        }

        protected virtual IPropertyModel CreatePropertyModel(object target, PropertyDescriptor propertyDescriptor, IDataFactoryRequest request)
            => new PropertyDescriptorPropertyModel(target, propertyDescriptor);

        protected virtual ICategoryModel CreateCategoryModel(string name, IDataFactoryRequest request) => new CategoryModel(name);
    }
}
