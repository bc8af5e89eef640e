/*
 * Validation rule that passes a value only when it is a string naming an existing directory;
 * otherwise it fails with one of two configurable messages.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using PelbeTro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Utilities
{
    /// <summary>
    /// Validation rule that validates that the input is a valid directory path 
    /// </summary>
    public class FolderPathValidationRule : ValidationRule
    {
        /// <summary>
        /// Marks the message text as localizable.
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string EmptyMessage { get; set; }

        [Localizability(LocalizationCategory.Text)]
        public string DoesNotExistMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value becomes null through the as-cast, so it fails with EmptyMessage.
            string path = value as string;
            
            if (string.IsNullOrEmpty(path))
                return new ValidationResult(false, EmptyMessage);
            else if (!Directory.Exists(path))
                return new ValidationResult(false, DoesNotExistMessage);

            // Success carries no error content.
            return new ValidationResult(true, null);
        }
    }
}
