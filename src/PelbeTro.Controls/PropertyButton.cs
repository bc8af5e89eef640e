/*
 * A templated control whose template has to contain a Button named PART_Button; each click on that
 * button is raised again as this control's own bubbling Click routed event. IsDropDownOpen,
 * Content and Property are dependency properties with no change callbacks, there for the template
 * and for callers to bind.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class PropertyButton : Control
    {
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(
                "IsDropDownOpen",
                typeof(bool),
                typeof(PropertyButton),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content",
                typeof(object),
                typeof(PropertyButton),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register(
                "Property",
                typeof(object),
                typeof(PropertyButton),
                new UIPropertyMetadata(null));

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public object Property
        {
            get { return GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
                "Click",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PropertyButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// RaiseEvent marks this control as the source, so handlers see the PropertyButton rather
        /// than the inner button.
        /// </summary>
        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Makes the default style for this type apply, and that style supplies the template
        /// holding PART_Button.
        /// </summary>
        static PropertyButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyButton),
                new FrameworkPropertyMetadata(typeof(PropertyButton)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // The as cast gives null both when the part is missing and when it is not a Button, so
            // either case ends in the exception below.
            Button button = GetTemplateChild("PART_Button") as Button;
            if (button == null)
            {
                throw new System.InvalidOperationException("PART_Button is missing.");
            }
            // Each time the template is applied, the newly found button is subscribed, and any
            // click on it is forwarded as ClickEvent from this control.
            button.Click += (sender, e) =>
            {
                RaiseClickEvent();
            };
        }
    }
}
