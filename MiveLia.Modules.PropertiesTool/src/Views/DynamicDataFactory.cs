/*
 * Property-grid data factory that builds ExtendedPropertyModel instances in place of the default
 * models. It decides which properties are read-only by using each model's own IsReadOnly value.
 * When the first selected object implements IDynamicPropertyStateProvider, it lets that object
 * adjust each category as the category is created. MutableDataFactoryRequest exists so that a
 * single request option can be changed while all the others are passed on as they are.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.PropertiesTool.Model;

namespace MiveLia.Modules.PropertiesTool.Views
{
    internal class DynamicDataFactory : TypeDescriptorFactory
    {
        /// <summary>
        /// Every property row is built as an ExtendedPropertyModel. The browser's code-behind
        /// relies on this when it casts each row's DataContext to that type.
        /// </summary>
        protected override IPropertyModel CreatePropertyModel(object target, PropertyDescriptor propertyDescriptor, IDataFactoryRequest request)
        {
            return new ExtendedPropertyModel(target, propertyDescriptor);
        }

        /// <summary>
        /// If read-only properties are hidden, the base factory is asked for all properties,
        /// read-only ones included, and the list is then filtered by each model's IsReadOnly. For
        /// example, a request with AreReadOnlyPropertiesBrowsable false is copied with the flag set
        /// to true. The base returns every model, and only the writable ones are kept. A null
        /// result from the base is passed through as null.
        /// </summary>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            if (request.AreReadOnlyPropertiesBrowsable)
                return base.GetPropertyModels(dataObject, request);

            var newRequest = new MutableDataFactoryRequest(request)
            {
                AreReadOnlyPropertiesBrowsable = true
            };

            var models = base.GetPropertyModels(dataObject, newRequest);
            return models?
                .Where(p => !p.IsReadOnly)
                .ToList();
        }

        protected override ICategoryModel CreateCategoryModel(string name, IDataFactoryRequest request)
        {
            var categoryModel = base.CreateCategoryModel(name, request);
            // Only the first selected data object is asked. The callback runs only when the base
            // created a concrete CategoryModel.
            if (categoryModel is CategoryModel cm && request.DataObjects?[0] is IDynamicPropertyStateProvider propertyStateProvider)
                propertyStateProvider.OnCategoryModelCreated(cm);
            
            return categoryModel;
        }

        /// <summary>
        /// Copies every member of an incoming request into settable properties, so that one flag
        /// can be overridden while all other options stay the same as the caller's.
        /// </summary>
        private class MutableDataFactoryRequest : IDataFactoryRequest
        {
            public MutableDataFactoryRequest(IDataFactoryRequest request)
            {
                AreAttachedPropertiesBrowsable = request.AreAttachedPropertiesBrowsable;
                AreCategoriesAutoExpanded = request.AreCategoriesAutoExpanded;
                AreInheritedPropertiesBrowsable = request.AreInheritedPropertiesBrowsable;
                AreNestedCategoriesSupported = request.AreNestedCategoriesSupported;
                ArePropertiesAutoExpanded = request.ArePropertiesAutoExpanded;
                AreReadOnlyPropertiesBrowsable = request.AreReadOnlyPropertiesBrowsable;
                BrowsableAttributes = request.BrowsableAttributes;
                CategoryEditors = request.CategoryEditors;
                CollectionPropertyDisplayMode = request.CollectionPropertyDisplayMode;
                DataObjects = request.DataObjects;
                IsCategorized = request.IsCategorized;
                IsHostReadOnly = request.IsHostReadOnly;
                MiscCategoryName = request.MiscCategoryName;
                Parent = request.Parent;
                Properties = request.Properties;
                PropertyExpandability = request.PropertyExpandability;
                SortComparer = request.SortComparer;
                Source = request.Source;
                Tag = request.Tag;
            }

            public bool AreAttachedPropertiesBrowsable { get; set; }

            public bool AreCategoriesAutoExpanded { get; set; }

            public bool AreInheritedPropertiesBrowsable { get; set; }

            public bool AreNestedCategoriesSupported { get; set; }

            public bool ArePropertiesAutoExpanded { get; set; }

            public bool AreReadOnlyPropertiesBrowsable { get; set; }

            public IEnumerable<Attribute> BrowsableAttributes { get; set; }

            public IEnumerable<CategoryEditor> CategoryEditors { get; set; }

            public CollectionPropertyDisplayMode CollectionPropertyDisplayMode { get; set; }

            public IList<object> DataObjects { get; set; }

            public bool IsCategorized { get; set; }

            public bool IsHostReadOnly { get; set; }

            public string MiscCategoryName { get; set; }

            public IDataModel Parent { get; set; }

            public IEnumerable<IPropertyModel> Properties { get; set; }

            public PropertyExpandability PropertyExpandability { get; set; }

            public DataModelSortComparer SortComparer { get; set; }

            public object Source { get; set; }

            public object Tag { get; set; }
        }
    }
}
