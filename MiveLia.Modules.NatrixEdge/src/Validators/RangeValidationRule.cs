using System.Globalization;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Validators
{
	class RangeValidationRule : ValidationRule
	{
		public double MinValue { get; set; }
		public double MaxValue { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string errorHelpMessage = $"Must be between {MinValue} and {MaxValue}";
			// Parsing uses the culture the binding converts with, so the checked number matches the
			// stored one. A null value throws here.
			if (!double.TryParse(value.ToString(), NumberStyles.Number, cultureInfo, out double result))
			{
				return new ValidationResult(false, "Not a number");
			}
			// Both bounds are inclusive. MinValue and MaxValue default to 0, so an unset rule
			// accepts only 0.
			if (result < MinValue)
			{
				return new ValidationResult(false, $"Too small. {errorHelpMessage}");
			}
			if (result > MaxValue)
			{
				return new ValidationResult(false, $"Too large. {errorHelpMessage}");
			}
			return ValidationResult.ValidResult;
		}
	}
}
