/*
 * A sealed Effect subclass whose only added state is a Children dependency property holding an
 * EffectCollection. Because Children is the XAML content property, effects nested inside the
 * element in markup go into it.
 */
using System.Windows;
using System.Windows.Markup;

namespace PelbeTro.Graphics.Imaging
{
    [ContentProperty("Children")]
    public sealed class EffectGroup : Effect
    {
        /// <summary>
        /// Registered with no default, so Children stays null until XAML content or code assigns a
        /// collection.
        /// </summary>
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(EffectCollection), typeof(EffectGroup), new UIPropertyMetadata(null));
        public EffectCollection Children
        {
            get
            {
                return (EffectCollection)GetValue(ChildrenProperty);
            }
            set
            {
                SetValue(ChildrenProperty, value);
            }
        }
    }
}
