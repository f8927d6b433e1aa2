/*
 * Picks one of the brushes set on its properties according to a ParameterValueType, so each kind
 * of parameter can be shown in its own color. It converts one way only.
 */
using Drarelix.Viper.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MiveLia.Modules.ViperProject.Converters;

public class ParameterValueTypeToBrushConverter : IValueConverter
{
    /// <summary>
    /// Each brush stays null until assigned, and a null brush is returned as is for its type.
    /// </summary>
    public Brush Tensor { get; set; }
    public Brush Integer { get; set; }
    public Brush Real { get; set; }
    public Brush Boolean { get; set; }
    public Brush Shape { get; set; }
    public Brush String { get; set; }
    public Brush Regularizer { get; set; }
    public Brush File { get; set; }
    public Brush Directory { get; set; }
    public Brush Unknown { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ParameterValueType)
        {
            switch ((ParameterValueType)value)
            {
                case ParameterValueType.Tensor:
                    return Tensor;
                case ParameterValueType.Integer:
                    return Integer;
                case ParameterValueType.Real:
                    return Real;
                case ParameterValueType.Boolean:
                    return Boolean;
                case ParameterValueType.Shape:
                    return Shape;
                case ParameterValueType.String:
                    return String;
                // Here the enum names differ from the property names: FileReference uses File and
                // DirectoryReference uses Directory.
                case ParameterValueType.FileReference:
                    return File;
                case ParameterValueType.DirectoryReference:
                    return Directory;
                case ParameterValueType.Regularizer:
                    return Regularizer;
                case ParameterValueType.Unknown:
                    return Unknown;
            }
        }

        // Null, a value that is not a ParameterValueType, or an enum value with no case gives
        // UnsetValue, so the binding falls back to its FallbackValue or the target property's
        // default.
        return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Throws, so this converter suits only one-way bindings.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
