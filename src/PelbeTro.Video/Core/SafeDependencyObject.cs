using System;
using System.Windows;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// Dependency object whose values may be read and written from any thread: calls from another
    /// thread are run synchronously on the object's dispatcher.
    /// </summary>
    public class SafeDependencyObject : DependencyObject
    {
        protected object GetValueSafe(DependencyProperty property)
        {
            if (CheckAccess())
                return GetValue(property);
            return Dispatcher.Invoke(new Func<object>(() => GetValue(property)));
        }

        protected void SetValueSafe(DependencyProperty property, object value)
        {
            if (CheckAccess())
                SetValue(property, value);
            else
                Dispatcher.Invoke(new Action(() => SetValue(property, value)));
        }
    }
}
