/*
 * A text box whose Text is bound two-way to its own int Value property, formatted with the
 * invariant culture. The binding commits on every keystroke, and the validation rule stops text
 * that does not parse from reaching Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Globalization;

namespace MiveLia.Modules.ViperProject.Controls;

public class IntegerTextBox : TextBox
{
    private static readonly IValueConverter Converter = new Int32ToStringConverter();

    private static readonly ValidationRule ValidationRule = new Int32ValidationRule { ValidatesOnTargetUpdated = true };

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerTextBox), new FrameworkPropertyMetadata(0));

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public IntegerTextBox()
    {
        var binding = new Binding(nameof(Value))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            Converter = Converter,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            ValidatesOnNotifyDataErrors = true,
            ValidatesOnDataErrors = true,
            NotifyOnValidationError = true,
            ValidationRules = { ValidationRule }
        };
        SetBinding(TextBox.TextProperty, binding);
        SetResourceReference(StyleProperty, typeof(TextBox));
    }

    private class Int32ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int n)
            {
                // Invariant formatting, so 1234 shows as "1234" with no group separators.
                return n.ToString(CultureInfo.InvariantCulture);
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is String str && int.TryParse(str, out int n) ? n : Binding.DoNothing;
    }

    private class Int32ValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value?.ToString();
            // Blank text is accepted here; ConvertBack then cannot parse it, so clearing the box
            // leaves Value unchanged.
            return !string.IsNullOrWhiteSpace(str) && !int.TryParse(str, out _) ?
                new ValidationResult(false, $"Illegal integer format {str}") : ValidationResult.ValidResult;
        }
    }
}
