using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Fades registered elements in and out instead of switching their visibility at once. An
    /// element is registered with a fade duration (milliseconds) and the opacities it fades from
    /// and to; MakeVisible(Visible) shows it and fades from the low to the high opacity, any other
    /// visibility fades it to the low opacity and then applies that visibility. Unregistered
    /// elements get the visibility directly.
    /// </summary>
    public static class UIElementFader
    {
        private class FadeInfo
        {
            public Duration Duration;
            public double HiddenOpacity;
            public double VisibleOpacity;
        }

        private static readonly Dictionary<UIElement, FadeInfo> s_elements = new Dictionary<UIElement, FadeInfo>();

        public static void Register(UIElement element, double durationMilliseconds, double hiddenOpacity, double visibleOpacity)
        {
            s_elements[element] = new FadeInfo()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(durationMilliseconds)),
                HiddenOpacity = hiddenOpacity,
                VisibleOpacity = visibleOpacity
            };
        }

        public static void Unregister(UIElement element)
        {
            if (s_elements.Remove(element))
            {
                // Drops the animation so the element keeps its current look as a plain value.
                double opacity = element.Opacity;
                element.BeginAnimation(UIElement.OpacityProperty, null);
                element.Opacity = opacity;
            }
        }

        public static void MakeVisible(UIElement element, Visibility visibility)
        {
            FadeInfo info;
            if (!s_elements.TryGetValue(element, out info))
            {
                element.Visibility = visibility;
                return;
            }

            if (visibility == Visibility.Visible)
            {
                bool wasShown = element.Visibility == Visibility.Visible;
                // A window that is not shown yet is left to Show or ShowDialog; it fades in when it
                // appears.
                Window window = element as Window;
                if (window == null || window.IsLoaded)
                    element.Visibility = Visibility.Visible;
                DoubleAnimation fadeIn = new DoubleAnimation(info.VisibleOpacity, info.Duration);
                if (!wasShown)
                    fadeIn.From = info.HiddenOpacity;
                element.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            }
            else
            {
                DoubleAnimation fadeOut = new DoubleAnimation(info.HiddenOpacity, info.Duration);
                fadeOut.Completed += delegate
                {
                    element.Visibility = visibility;
                };
                element.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
        }
    }
}
