/*
 * A WPF validation rule for model names: it rejects blank input, then anything outside ASCII
 * letters, digits, underscore and dash, then any character the file system forbids in file names.
 * The first failing check supplies the message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Validators
{
    public class ModelNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value turns into a null name and is reported as empty.
            var name = value?.ToString();

            if (string.IsNullOrWhiteSpace(name))
            {
                return new ValidationResult(false, "Name can't be empty");
            }

            if (!Regex.IsMatch(name, "^[0-9a-zA-Z_-]+$"))
            {
                return new ValidationResult(false, "Name can only contain letters, numbers, under score and dash");
            }

            if (name.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                return new ValidationResult(false, "Name contain invalid characters");
            }

            return ValidationResult.ValidResult;
        }
    }
}
