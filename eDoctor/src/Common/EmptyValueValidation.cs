/*
 * WPF binding validation rule that rejects null and blank or whitespace-only strings, and accepts
 * every other value.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace eDoctor.Common
{
    public class EmptyValueValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string)
            {
                string str = value as string;
                // Trimming first means input such as "   " is treated as empty.
                if (str == null || str.Trim().Length == 0)
                {
                    return new ValidationResult(false, "Please enter some text");
                }
            }
            else
            if (value == null)
            {
                // A null value fails with an empty error message.
                return new ValidationResult(false, "");
            }        
            return new ValidationResult(true, null);
        }
    }
}
