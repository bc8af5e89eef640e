using System.Windows.Media;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// Helper methods for <see cref="FontFamily"/>
    /// </summary>
    public static class FontFamilyExtensions
    {
        /// <summary>
        /// Method to clone a <see cref="FontFamily"/>
        /// </summary>
        /// <param name="font">The font.</param>
        /// <returns>a <see cref="FontFamily"/></returns>
        public static FontFamily Clone(this FontFamily font)
        {
            // Returns an independent copy, so a balloon built from another one never shares its
            // font family object with the reference balloon.
            return ConverterHelper.Clone(font);
        }
    }
}
