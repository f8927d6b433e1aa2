/*
 * Accepts a C prefix only when it is non-blank, entirely uppercase and ends with an underscore,
 * and reports only the first rule broken.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Validators
{
	class CPrefixValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var cPrefix = value?.ToString();
			if (string.IsNullOrWhiteSpace(cPrefix))
			{
				return new ValidationResult(false, "C Prefix can't be empty");
			}
			// Digits and underscores have no case, so a prefix such as "MY_NET2_" passes this
			// check.
			if (cPrefix.ToUpper() != cPrefix)
			{
				return new ValidationResult(false, "C Prefix must be UPPERCASE");
			}
			if (!cPrefix.EndsWith("_"))
			{
				return new ValidationResult(false, "C Prefix must end with _");
			}
			return ValidationResult.ValidResult;
		}
	}
}
