/*
 * Shortcuts for binding a dependency property on a FrameworkElement to a property of an explicit
 * source object. Every overload funnels into the full one, filling in TwoWay mode and a null
 * converter when these are omitted. The DependencyProperty overloads use the source property's
 * Name as the binding path, so the source object must expose a property of that name.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Utilities.Helpers
{
    public static class BindingHelper
    {

        public static void SetBinding(DependencyProperty dpsource, object source, FrameworkElement dest, DependencyProperty dpdest)
        {
            SetBinding(dpsource.Name, source, dest, dpdest, BindingMode.TwoWay);
        }

        public static void SetBinding(DependencyProperty dpsource, object source, FrameworkElement dest, DependencyProperty dpdest, BindingMode bindingMode)
        {
            SetBinding(dpsource.Name, source, dest, dpdest, bindingMode);
        }

        public static void SetBinding(DependencyProperty dpsource, object source, FrameworkElement dest, DependencyProperty dpdest, IValueConverter converter, object converterParameter)
        {
            SetBinding(dpsource.Name, source, dest, dpdest, BindingMode.TwoWay, converter, converterParameter);
        }

        public static void SetBinding(string path, object source, FrameworkElement dest, DependencyProperty dpdest)
        {
            SetBinding(path, source, dest, dpdest, BindingMode.TwoWay);
        }

        public static void SetBinding(string path, object source, FrameworkElement dest, DependencyProperty dpdest, BindingMode bindingMode)
        {
            SetBinding(path, source, dest, dpdest, bindingMode, null, null);
        }

        /// <summary>
        /// Binding.Source is set explicitly, so the element's DataContext plays no part. Applying
        /// the binding replaces whatever binding dpdest already had on dest.
        /// </summary>
        public static void SetBinding(string path, object source, FrameworkElement dest, DependencyProperty dpdest, BindingMode bindingMode, IValueConverter converter, object converterParameter)
        {
            Binding binding = new Binding(path);
            binding.Converter = converter;
            binding.ConverterParameter = converterParameter;
            binding.Source = source;
            binding.Mode = bindingMode;
            dest.SetBinding(dpdest, binding);
        }
    }
}
