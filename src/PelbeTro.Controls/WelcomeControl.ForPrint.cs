/*
 * Hosts a WebBrowser that loads whatever Uri is set in Url. It intercepts navigations whose
 * address starts with "command:" so the page can drive the host application. Browser_Navigating
 * cancels such a navigation, reduces the text after the scheme to a name and maps it onto one of
 * four bubbling routed events. All other navigations go ahead normally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Shows a program's welcome page (Url) in a web browser. The page's links to
    /// "command:&lt;name&gt;" do not navigate: "new", "open" and "close" raise New, Open and Close,
    /// any other name raises Command with that name.
    /// </summary>
    public class WelcomeControl : ContentControl
    {
        public static readonly RoutedEvent NewEvent =
            EventManager.RegisterRoutedEvent("New", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WelcomeControl));

        public static readonly RoutedEvent OpenEvent =
            EventManager.RegisterRoutedEvent("Open", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WelcomeControl));

        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WelcomeControl));

        /// <summary>
        /// Carries the name in CommandEventArgs. Only names other than new, open and close arrive
        /// here.
        /// </summary>
        public static readonly RoutedEvent CommandEvent =
            EventManager.RegisterRoutedEvent("Command", RoutingStrategy.Bubble, typeof(CommandEventHandler), typeof(WelcomeControl));

        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.Register("Url", typeof(Uri), typeof(WelcomeControl), new UIPropertyMetadata(null, OnUrlChanged));

        /// <summary>
        /// Compared case-insensitively with the raw string of each address being navigated to.
        /// </summary>
        private const string CommandScheme = "command:";

        private readonly WebBrowser _browser = new WebBrowser();

        public WelcomeControl()
        {
            Content = _browser;
            // Attached in the constructor, so the handler is in place before the first navigation
            // started by setting Url.
            _browser.Navigating += Browser_Navigating;
        }

        public Uri Url
        {
            get { return (Uri)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public event RoutedEventHandler New
        {
            add { AddHandler(NewEvent, value); }
            remove { RemoveHandler(NewEvent, value); }
        }

        public event RoutedEventHandler Open
        {
            add { AddHandler(OpenEvent, value); }
            remove { RemoveHandler(OpenEvent, value); }
        }

        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }

        public event CommandEventHandler Command
        {
            add { AddHandler(CommandEvent, value); }
            remove { RemoveHandler(CommandEvent, value); }
        }

        /// <summary>
        /// A null Url triggers no navigation and leaves the last loaded page showing.
        /// </summary>
        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((WelcomeControl)d)._browser.Navigate((Uri)e.NewValue);
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Ordinary links, and navigations that have no address, pass through unchanged.
            if (e.Uri == null || !e.Uri.OriginalString.StartsWith(CommandScheme, StringComparison.OrdinalIgnoreCase))
                return;

            e.Cancel = true;
            string name = e.Uri.OriginalString.Substring(CommandScheme.Length).Trim('/').ToLowerInvariant();
            switch (name)
            {
                case "new":
                    RaiseEvent(new RoutedEventArgs(NewEvent, this));
                    break;
                case "open":
                    RaiseEvent(new RoutedEventArgs(OpenEvent, this));
                    break;
                case "close":
                    RaiseEvent(new RoutedEventArgs(CloseEvent, this));
                    break;
                default:
                    RaiseEvent(new CommandEventArgs(name, CommandEvent, this));
                    break;
            }
        }
    }
}
