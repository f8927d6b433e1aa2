/*
 * Maps a bound value to one of two settable brushes for one-way WPF bindings; the constructor
 * gives white for false and orange for true.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Brirotra.ConfusionMatrix;

namespace MiveLia.ConfusionMatrixControls.Converters {
  public class BooleanToBrushConverter : IValueConverter {
    public Brush TrueBrush { get; set; }

    public Brush FalseBrush { get; set; }

    public BooleanToBrushConverter() {
      FalseBrush = new SolidColorBrush(Colors.White);
      TrueBrush = new SolidColorBrush(Colors.Orange);
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Only a boxed true selects TrueBrush; null, false and any non-boolean value fall through to
      // FalseBrush.
      return Equals(value, true) ? TrueBrush : FalseBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Conversion runs one way only, so a two-way binding that writes back throws here.
      throw new NotSupportedException();
    }
  }
}
