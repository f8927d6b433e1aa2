/*
 * Shows each item of an EditableReactiveCollection as a grid property named by its index. Index 3,
 * for example, becomes "[3]". The descriptor holds one item and hands it back only for its own
 * collection. Writes are ignored. Removal goes through the collection's RemoveCommand and runs
 * only when that command's CanExecute accepts the item.
 */
using System;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class EditableReactiveCollectionTypeConverter<T> : TypeConverter, ICollectionTypeConverter
{
    partial class EnumerablePropertyDescriptor : SimplePropertyDescriptor, ICollectionItemPropertyDescriptor
    {
        private readonly EditableReactiveCollection<T> _collection;
        private readonly object _item;

        public EnumerablePropertyDescriptor(EditableReactiveCollection<T> collection, object item, int index, Attribute[] attributes)
            : base(collection.GetType(), $"[{index}]", item.GetType(), attributes)
        {
            _collection = collection;
            _item = item;
        }

        public override bool IsReadOnly => false;

        /// <summary>
        /// Any component other than the owning collection gets default, which is null here, rather
        /// than the item.
        /// </summary>
        public override object GetValue(object component) => component == (object)_collection ? _item : default;
        public override void SetValue(object component, object value) { }

        public bool CanRemove
        {
            get
            {
                try
                {
                    // The CanExecuteChanged handler is attached only while CanExecute runs, and
                    // the finally block detaches it even if CanExecute throws.
                    _collection.RemoveCommand.CanExecuteChanged += OnCanExecuteChanged;
                    return _collection.RemoveCommand.CanExecute(_item);
                }
                finally
                {
                    _collection.RemoveCommand.CanExecuteChanged -= OnCanExecuteChanged;
                }
            }
        }
        /// <summary>
        /// Returns false without executing when the command refuses the item, and true only after
        /// Execute has run.
        /// </summary>
        public bool Remove()
        {
            try
            {
                // The handler stays attached across both CanExecute and Execute and is detached in
                // finally on every path.
                _collection.RemoveCommand.CanExecuteChanged += OnCanExecuteChanged;
                if (_collection.RemoveCommand.CanExecute(_item))
                {
                    _collection.RemoveCommand.Execute(_item);
                    return true;
                }
                else
                    return false;
            }
            finally
            {
                _collection.RemoveCommand.CanExecuteChanged -= OnCanExecuteChanged;
            }
        }
    }
}
