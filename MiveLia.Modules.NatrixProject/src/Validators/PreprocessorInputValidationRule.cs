/*
 * A WPF validation rule for a preprocessor input shape: the text must parse through Shape.TryParse
 * and have one or two dimensions, each greater than zero. For example, "[4,8]" passes, while
 * "[4,0]" and "[2,2,2]" fail.
 */
using System.Globalization;
using System.Windows.Controls;
using Drarelix.Natrix.Object;

namespace MiveLia.Modules.NatrixProject.Validators
{
    public class PreprocessorInputValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value?.ToString();
            if (!Shape.TryParse(text, out Shape shape) || shape == null)
            {
                return new ValidationResult(false, $"Illegal shape format ({text})");
            }

            if (shape.Count < 1 || shape.Count > 2)
            {
                return new ValidationResult(false, $"Illegal shape ({text}) preprocessor input shape must be 1D => [n] or 2D => [n,n]");
            }

            foreach (var n in shape)
            {
                // Negative sizes fail here too and get the same message as zero.
                if (n <= 0)
                {
                    return new ValidationResult(false, $"Illegal shape ({text}) one or more dimensions is equal to zero");
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
