/*
 * Resolves a style resource for a multi-binding whose first value is the element to search from
 * and whose second value is either a resource key string or a CellStyle. A CellStyle is mapped to
 * a fixed key, and the lookup walks the element's resource tree.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MiveLia.ConfusionMatrixControls.ViewModels;
using Brushes = System.Windows.Media.Brushes;

namespace MiveLia.ConfusionMatrixControls.Converters {
  public class StyleConverter : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // A binding with too few values, a non-element first value or an unknown second value yields
      // null.
      if (values.Length < 2) {
        return null;
      }

      if (!(values[0] is FrameworkElement element)) {
        return null;
      }

      string resourceName;
      if (values[1] is string valueStr) {
        resourceName = valueStr;
      } else if (values[1] is CellStyle style) {
        switch (style) {
          case CellStyle.Header:
            resourceName = "HeaderStyle";
            break;
          case CellStyle.Value:
            resourceName = "ValueStyle";
            break;
          default:
            return null;
        }
      } else {
        return null;
      }

      // TryFindResource returns null rather than throwing when the key is not found.
      return element.TryFindResource(resourceName);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
