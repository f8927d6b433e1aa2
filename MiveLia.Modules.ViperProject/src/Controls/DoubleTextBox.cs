/*
 * A text box whose Text is bound two-way to its own double Value property, formatting and parsing
 * with the invariant culture so "." is the decimal separator whatever the user's locale. The
 * constructor builds that binding once. Edits reach Value only when focus leaves the box and the
 * validation rule passes; text that cannot be parsed leaves Value at its old number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MiveLia.Modules.ViperProject.Controls;

public class DoubleTextBox : TextBox
{
    /// <summary>
    /// Shared by every instance; the converter keeps no state.
    /// </summary>
    private static readonly IValueConverter Converter = new DoubleToStringConverter();

    /// <summary>
    /// ValidatesOnTargetUpdated also runs the rule when a new Value pushes text into the box, not
    /// only on user edits.
    /// </summary>
    private static readonly ValidationRule ValidationRule = new DoubleValidationRule { ValidatesOnTargetUpdated = true };

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(DoubleTextBox), new FrameworkPropertyMetadata(0d));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public DoubleTextBox()
    {
        var binding = new Binding(nameof(Value))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            Converter = Converter,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            ValidatesOnNotifyDataErrors = true,
            ValidatesOnDataErrors = true,
            NotifyOnValidationError = true,
            ValidationRules = { ValidationRule }
        };
        SetBinding(TextBox.TextProperty, binding);
        // An implicit style keyed by TextBox is not applied to a subclass on its own; the resource
        // reference makes this box follow that style, including later replacements of it.
        SetResourceReference(StyleProperty, typeof(TextBox));

    }

    private class DoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double n)
            {
                // 1.5 is shown as "1.5" even where the current culture uses a comma.
                return n.ToString(CultureInfo.InvariantCulture);
            }

            return Binding.DoNothing;
        }

        /// <summary>
        /// NumberStyles.Float accepts a sign, a decimal point and an exponent but not thousands
        /// separators, so "-2.5e3" gives -2500. A failed parse returns DoNothing and Value is left
        /// unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is String str && double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : Binding.DoNothing;
    }

    private class DoubleValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value?.ToString();
            // Blank text passes the rule; ConvertBack cannot parse it, so Value keeps its old
            // number.
            if (!string.IsNullOrWhiteSpace(str))
            {
                // "3." parses as 3 but is still rejected, so a number still being typed is not
                // committed.
                if (str.EndsWith(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) || !double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    return new ValidationResult(false, $"Illegal decimal format {str}");
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
