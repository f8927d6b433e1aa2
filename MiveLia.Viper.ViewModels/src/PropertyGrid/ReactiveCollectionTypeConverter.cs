/*
 * Lets a property grid show a ReactiveCollection<T> as an expandable row. The row text summarizes
 * the item count, and each item becomes a child property. The collection-editing members of
 * ICollectionTypeConverter refuse additions: CanAddItem and AddItem return false and CreateItem
 * returns null. Values that are not a ReactiveCollection<T>, or targets other than string, fall
 * through to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class ReactiveCollectionTypeConverter<T> : TypeConverter, ICollectionTypeConverter
{
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        if (destinationType == typeof(string) && value is ReactiveCollection<T> collection)
        {
            // Zero items gives "Empty" and three gives "3 Items"; the text is not adjusted for a
            // single item, which yields "1 Items".
            var count = collection.Values.Count;
            if (count == 0)
                return "Empty";

            return $"{count} Items";
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext? context, object? value, Attribute[]? attributes)
    {
        if (value is ReactiveCollection<T> collection)
        {
            // OfType<object> drops null items, so the index i counts only non-null values; with
            // values [a, null, b], b gets index 1.
            return new PropertyDescriptorCollection(
                collection
                    .Values
                    .OfType<object>()
                    .Select((e, i) => new EnumerablePropertyDescriptor(collection, e, i, attributes))
                    .ToArray());
        }

        return base.GetProperties(context, value, attributes);
    }

    public override bool GetPropertiesSupported(ITypeDescriptorContext? context)
    {
        // Returning true makes the grid ask for child properties of any value, and non-collection
        // values are then handled by base.GetProperties.
        return true;
    }

    public bool AddItem(IPropertyModel propertyModel, object item)
    {
        return false;
    }

    public bool CanAddItem(IPropertyModel propertyModel)
    {
        return false;
    }

    public object? CreateItem(IPropertyModel propertyModel)
    {
        return null;
    }
}
