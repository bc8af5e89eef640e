/*
 * A tab item that adds CornerRadius and Icon dependency properties for its style and template to
 * use. It also points the default style lookup at its own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PelbeTro.Controls
{
    public class MyTabItem : TabItem
    {
        /// <summary>
        /// Defaults to new CornerRadius(), with all four radii zero, and registers no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
        typeof(CornerRadius), typeof(MyTabItem), new UIPropertyMetadata(new CornerRadius()));
               
        static MyTabItem()
        {      
            // Without this override, the item would use the TabItem style rather than one keyed to
            // MyTabItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MyTabItem), new FrameworkPropertyMetadata(typeof(MyTabItem)));
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(MyTabItem), new UIPropertyMetadata(null));
        [Bindable(true)]
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
    
}
