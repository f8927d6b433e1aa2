/*
 * Lets a property grid show an EditableReactiveCollection<T> as an expandable entry. ConvertTo
 * gives the collapsed summary text, and GetProperties gives one child descriptor per non-null
 * item. The ICollectionTypeConverter members add items through the collection's AddCommand, and
 * that command creates the item itself, so CreateItem returns nothing. AddItem and CanAddItem each
 * attach the no-op OnCanExecuteChanged handler only for the length of their own call.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class EditableReactiveCollectionTypeConverter<T> : TypeConverter, ICollectionTypeConverter
{
    /// <summary>
    /// Only String is added as a target type; any other type is left to the base converter.
    /// </summary>
    public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(String) || base.CanConvertTo(context, destinationType);
    }

    public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
    {
        if (destinationType == typeof(String))
        {
            if (value is EditableReactiveCollection<T> collection)
            {
                var count = collection.Values.Count;

                // A collection with 0 values reads "Empty", and one with 3 reads "3 Items". Any
                // other value or target type falls through to the base conversion.
                if (count is 0)
                {
                    return "Empty";
                }

                return $"{count} Items";
            }
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, Object value, Attribute[] attributes)
    {
        if (value is EditableReactiveCollection<T> collection)
        {
            // OfType<Object> drops null elements, so the index given to each descriptor is its
            // position among the non-null values. It matches the position in Values only when no
            // nulls are present.
            var properties =
                collection
                    .Values
                    .OfType<Object>()
                    .Select((e, i) => new EnumerablePropertyDescriptor(collection, e, i, attributes))
                    .ToArray();

            return new PropertyDescriptorCollection(properties);
        }

        return base.GetProperties(context, value, attributes);
    }

    public override Boolean GetPropertiesSupported(ITypeDescriptorContext context)
    {
        // Required to return additional PropertyDescriptors in GetProperties
        return true;
    }

    public Boolean AddItem(IPropertyModel? propertyModel, Object? item)
    {
        if (propertyModel is not null &&
            propertyModel.Value is EditableReactiveCollection<T> collection)
        {
            // The using block removes the handler when it ends, whether through the return inside
            // it, by falling through, or by an exception from CanExecute or Execute.
            using (Disposable.Create(() => collection.AddCommand.CanExecuteChanged -= OnCanExecuteChanged))
            {
                collection.AddCommand.CanExecuteChanged += OnCanExecuteChanged;

                // Returns true only when the command allowed the add and ran. Otherwise, or when
                // the model holds no such collection, the result is false.
                if (collection.AddCommand.CanExecute(null))
                {
                    collection.AddCommand.Execute(null);
                    return true;
                }
            }
        }

        return false;
    }

    public Boolean CanAddItem(IPropertyModel? propertyModel)
    {
        if (propertyModel is not null &&
            propertyModel.Value is EditableReactiveCollection<T> collection)
        {
            using (Disposable.Create(() => collection.AddCommand.CanExecuteChanged -= OnCanExecuteChanged))
            {
                collection.AddCommand.CanExecuteChanged += OnCanExecuteChanged;
                return collection.AddCommand.CanExecute(null);
            }
        }

        return false;
    }

    public Object? CreateItem(IPropertyModel? propertyModel)
    {
        // The item is created by actual 'add' command
        return null;
    }

    private static void OnCanExecuteChanged(Object? sender, EventArgs e)
    {
        // OnCanExecuteChanged comes from dynamically added event handler, but it has to exists
    }
}
