/*
 * Shows each item of a ReactiveCollection as a grid property named by its index, such as "[0]" for
 * the first. GetValue returns the captured item only for the owning collection, and SetValue
 * discards writes. No command is consulted for removal.
 */
using System;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class ReactiveCollectionTypeConverter<T> : TypeConverter, ICollectionTypeConverter
{
    partial class EnumerablePropertyDescriptor : SimplePropertyDescriptor, ICollectionItemPropertyDescriptor
    {
        private readonly ReactiveCollection<T> _collection;
        private readonly object _item;

        public EnumerablePropertyDescriptor(ReactiveCollection<T> collection, object item, int index, Attribute[] attributes)
            : base(collection.GetType(), $"[{index}]", item.GetType(), attributes)
        {
            _collection = collection;
            _item = item;
        }

        public override bool IsReadOnly => false;

        public override object GetValue(object component) => component == (object)_collection ? _item : default;
        public override void SetValue(object component, object value) { }

        /// <summary>
        /// Removal is never offered, and Remove reports failure without touching the list.
        /// </summary>
        public bool CanRemove => false;
        public bool Remove() => false;
    }
}
