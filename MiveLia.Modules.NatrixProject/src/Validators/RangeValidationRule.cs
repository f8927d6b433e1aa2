/*
 * A WPF validation rule that checks a bound value is a number between MinValue and MaxValue, with
 * both bounds included. Values below the range get "Too small.", values above get "Too large.",
 * and each message adds the range text.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Validators
{
    public class RangeValidationRule : ValidationRule
    {
        /// <summary>
        /// Both bounds default to 0 when not set, so the rule then accepts only zero.
        /// </summary>
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string errorMessage = string.Format("Must be between {0} and {1}", MinValue, MaxValue);
            // Parses with the culture the binding converts with, so the checked number matches the
            // stored one; a null value throws here.
            if (!double.TryParse(value.ToString(), NumberStyles.Number, cultureInfo, out double res))
            {
                return new ValidationResult(false, "Not a number");
            }

            // Example with MinValue 1 and MaxValue 10: "0.5" fails here, "10" passes both checks,
            // and "10.01" fails below.
            if (res < MinValue)
            {
                return new ValidationResult(false, "Too small. " + errorMessage);
            }

            if (res > MaxValue)
            {
                return new ValidationResult(false, "Too large. " + errorMessage);
            }

            return ValidationResult.ValidResult;
        }
    }
}
