using System.Reflection;
using System.Windows;

namespace PelbeTro.Utilities.Helpers
{
    public static class DependencyObjectHelper
    {
        /// <summary>
        /// Returns the dependency property held by the public static field of that name on the
        /// object's type, or null. With inherit, fields of base types count too.
        /// </summary>
        public static DependencyProperty GetDependencyProperty(object obj, string fieldName, bool inherit)
        {
            if (obj == null)
                return null;
            BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
            if (inherit)
                flags |= BindingFlags.FlattenHierarchy;
            else
                flags |= BindingFlags.DeclaredOnly;
            FieldInfo field = obj.GetType().GetField(fieldName, flags);
            return field != null ? field.GetValue(null) as DependencyProperty : null;
        }
    }
}
