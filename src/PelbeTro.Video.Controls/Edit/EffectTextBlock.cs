/*
 * Draws a text effect's text inside a box whose edges are given as fractions of the element's own
 * size. One TextBlock child is hosted by hand and bound to Params.Text, and RefreshText applies
 * the effect's font and alignment. The four offset properties re-run arrange when they change,
 * bind two-way by default and raise PropertiesChanged. Arrange turns the fractions into pixels.
 * Measure reserves no space, so the parent's layout decides the element's size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// The text of a text effect (DataContext: the TextEffect) as it shows over the video: the text
    /// box runs from OffsetX/OffsetY to RightOffsetX/BottomOffsetY, fractions of the block's size.
    /// PropertiesChanged tells that the shown text or its box changed.
    /// </summary>
    public class EffectTextBlock : FrameworkElement
    {
        /// <summary>
        /// The defaults 0, 0, 1, 1 make the text box cover the whole element.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty = RegisterOffset("OffsetX", 0.0);
        public static readonly DependencyProperty OffsetYProperty = RegisterOffset("OffsetY", 0.0);
        public static readonly DependencyProperty RightOffsetXProperty = RegisterOffset("RightOffsetX", 1.0);
        public static readonly DependencyProperty BottomOffsetYProperty = RegisterOffset("BottomOffsetY", 1.0);

        /// <summary>
        /// The wrapping is what lets long text stay inside the box width set in ArrangeOverride.
        /// </summary>
        private readonly TextBlock _text = new TextBlock() { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White };

        public EffectTextBlock()
        {
            // The child is registered as a visual here, and VisualChildrenCount and GetVisualChild
            // report it, so it is rendered and hit-tested.
            AddVisualChild(_text);
            _text.SetBinding(TextBlock.TextProperty, new Binding("Params.Text"));
            // A new effect gets its font and alignment applied and listeners are told.
            DataContextChanged += (sender, e) => RefreshText();
        }

        private static DependencyProperty RegisterOffset(string name, double defaultValue)
        {
            // AffectsArrange repositions the text on each change. BindsTwoWayByDefault lets bound
            // offsets receive changes made on this element. Every change also raises
            // PropertiesChanged.
            return DependencyProperty.Register(name, typeof(double), typeof(EffectTextBlock),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((EffectTextBlock)d).RaisePropertiesChanged()));
        }

        public event Action PropertiesChanged;

        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }

        public double RightOffsetX
        {
            get { return (double)GetValue(RightOffsetXProperty); }
            set { SetValue(RightOffsetXProperty, value); }
        }

        public double BottomOffsetY
        {
            get { return (double)GetValue(BottomOffsetYProperty); }
            set { SetValue(BottomOffsetYProperty, value); }
        }

        /// <summary>Smallest width of the text box, as a fraction of the block's width.</summary>
        public double MinSizeX
        {
            // 0.05 of a 400 px wide element is 20 px.
            get { return 0.05; }
        }

        /// <summary>Smallest height of the text box, as a fraction of the block's height.</summary>
        public double MinSizeY
        {
            get { return 0.05; }
        }

        /// <summary>Shows the effect's text again with its current font and alignment.</summary>
        public void RefreshText()
        {
            PelbeTro.Video.Project.TextEffect effect = DataContext as PelbeTro.Video.Project.TextEffect;
            // Without an effect or its Params, the font and alignment stay as they were and no
            // event is raised.
            if (effect == null || effect.Params == null)
                return;
            _text.FontFamily = new FontFamily(effect.Params.FaceName);
            _text.TextAlignment = effect.Params.HorizontalAlignment;
            RaisePropertiesChanged();
        }

        private void RaisePropertiesChanged()
        {
            if (PropertiesChanged != null)
                PropertiesChanged();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _text;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _text.Measure(availableSize);
            // The element asks for no space, but the text is still measured because a child must
            // be measured before it is arranged.
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // With OffsetX 0.1 and RightOffsetX 0.6 on 400 px, the width is 200 px. Max keeps an
            // inverted box at zero, because a Size cannot be negative.
            double width = System.Math.Max(0, (RightOffsetX - OffsetX) * finalSize.Width);
            double height = System.Math.Max(0, (BottomOffsetY - OffsetY) * finalSize.Height);
            // The text is measured again against the box so that it wraps at the box width rather
            // than the available size.
            _text.Measure(new Size(width, height));
            // With OffsetX 0.1 and OffsetY 0.2 on a 400 by 200 area, the box starts at (40, 40).
            _text.Arrange(new Rect(OffsetX * finalSize.Width, OffsetY * finalSize.Height, width, height));
            return finalSize;
        }
    }
}
