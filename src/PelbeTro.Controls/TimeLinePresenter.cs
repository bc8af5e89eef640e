/*
 * ScrollViewer that pairs a TreeView of labelled rows with a StackPanel of timeline elements, one
 * timeline per tree item, tracked in a dictionary. Adding an item inserts it into the tree, binds
 * its timeline to the ruler's Size, Coeff, Zoom and Margin, and keeps the timeline's visibility
 * equal to the item's IsVisible, so collapsing a branch hides its timelines. OnApplyTemplate must
 * run before AddItem or Clear, because it supplies the tree, panel and ruler and throws if any is
 * absent. Vertical scrolling is relayed between an inner scroll viewer, a scroll bar and this
 * viewer, and moving over the ruler near its edges scrolls horizontally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class TimeLinePresenter : ScrollViewer
    {
    
        public TimeLineRuler Ruler
        {
            get { return _ruler; }
        }

        /// <summary>
        /// Maps each added tree item to its timeline; besides visibility syncing, it is how a
        /// parentItem passed to AddItem is recognised as one this control added.
        /// </summary>
        private Dictionary<TreeViewItem, UIElement> _dictItemToTimeLine = new Dictionary<TreeViewItem, UIElement>();
        
        private TimeLineRuler _ruler;
        private TreeView _treeview;
        private StackPanel _timelines;

        static TimeLinePresenter()
        {
            // set the key to reference the style for this control
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeLinePresenter),
                new FrameworkPropertyMetadata(typeof(TimeLinePresenter)));
        }

        private void AddItem(TreeViewItem item, UIElement timeline, TreeViewItem parentItem)
        {
            // A null parentItem adds at the root; a non-null one must be a key in the dictionary,
            // or an exception is thrown before anything changes.
            ItemCollection parentCollection = _treeview.Items;
            if (parentItem != null)
            {
                if (!_dictItemToTimeLine.ContainsKey(parentItem))
                {
                    throw new Exception("parentItem is not present in the treeview.");
                }
                parentCollection = parentItem.Items;
            }
            parentCollection.Add(item);
            item.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Item_IsVisibleChanged);

            // Only FrameworkElement timelines get the ruler bindings, so each such timeline
            // follows the ruler's scale and margin.
            if (_ruler != null && timeline is FrameworkElement)
            {
                Binding b = null;
                b = new Binding("Size");
                b.Source = _ruler;
                BindingOperations.SetBinding(timeline, TimeLineContent.SizeProperty, b);
                b = new Binding("Coeff");
                b.Source = _ruler;
                BindingOperations.SetBinding(timeline, TimeLineContent.CoeffProperty, b);
                b = new Binding("Zoom");
                b.Source = _ruler;
                BindingOperations.SetBinding(timeline, TimeLineContent.ZoomProperty, b);
                b = new Binding("Margin");
                b.Source = _ruler;
                BindingOperations.SetBinding(timeline, FrameworkElement.MarginProperty, b);
            }

            // IsVisible is read once here; later changes arrive through Item_IsVisibleChanged,
            // hooked above.
            timeline.Visibility = item.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            _timelines.Children.Add(timeline);

            _dictItemToTimeLine[item] = timeline;
        }

        public TreeViewItem AddItem(string itemTitle, UIElement timeline, TreeViewItem parentItem)
        {
            TextBlock tb = new TextBlock() { Text = itemTitle, VerticalAlignment = VerticalAlignment.Center };
            Border bd = new Border() { Child = tb };
            // A timeline with no explicit Height gets 30, and the header Border's height is bound
            // to it so each tree row lines up with its timeline row.
            if (timeline is FrameworkElement)
            {
                ((FrameworkElement)timeline).Height = double.IsNaN(((FrameworkElement)timeline).Height) ? 30 : ((FrameworkElement)timeline).Height;
                Binding b = new Binding("Height");
                b.Source = timeline;
                BindingOperations.SetBinding(bd, FrameworkElement.HeightProperty, b);
            }
            TreeViewItem ti = new TreeViewItem() { Header = bd };
            AddItem(ti, timeline, parentItem);

            return ti;
        }
        public TreeViewItem AddItem(string itemTitle, UIElement timeline)
        {
            return AddItem(itemTitle, timeline, null);
        }

        /// <summary>
        /// Empties tree, panel and map together so no dictionary entry outlives its item.
        /// </summary>
        public void Clear()
        {
            _treeview.Items.Clear();
            _timelines.Children.Clear();
            _dictItemToTimeLine.Clear();
        
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ScrollContentPresenter scp = GetTemplateChild("PART_ScrollContentPresenter") as ScrollContentPresenter;
            if (scp == null)
            {
                throw new InvalidOperationException("PART_ScrollContentPresenter is missing.");
            }

            _treeview = GetTemplateChild("PART_TreeView") as TreeView;
            if (_treeview == null)
            {
                throw new InvalidOperationException("PART_TreeView is missing.");
            }
            _timelines = GetTemplateChild("PART_TimeLines") as StackPanel;
            if (_timelines == null)
            {
                throw new InvalidOperationException("PART_TimeLines is missing.");
            }
            _ruler = GetTemplateChild("PART_Ruler") as TimeLineRuler;
            if (_ruler == null)
            {
                throw new InvalidOperationException("PART_Ruler is missing.");
            }
            _ruler.MouseMove += Ruler_MouseMove;
            // The ruler's adorner goes on the adorner layer of the scroll content presenter.
            _ruler.RulersAdorner = new Adorners.TimeLineAdorner(scp, _ruler);
            scp.AdornerLayer.Add(_ruler.RulersAdorner);

            // The inner scroll viewer and the vertical scroll bar are optional; without them the
            // vertical relay is simply not wired.
            ScrollViewer verticalScrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            if (verticalScrollViewer != null)
            {
                verticalScrollViewer.ScrollChanged += Scrollviewer_ScrollChanged;
            }

            ScrollBar verticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;
            if (verticalScrollBar != null)
            {
                verticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
            }
        }

        private void Item_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;
            if (tvi != null && _dictItemToTimeLine.ContainsKey(tvi))
            {
                _dictItemToTimeLine[tvi].Visibility = tvi.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Scroll bar to inner viewer: moves the inner content to the bar's new value, looking the
        /// part up again on each change.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollViewer scrollviewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            if (scrollviewer != null && e.OldValue != e.NewValue)
            {
                scrollviewer.ScrollToVerticalOffset(e.NewValue);
            }
        }

        /// <summary>
        /// Inner viewer to this viewer: any vertical change of the inner content is copied to this
        /// viewer's own vertical offset.
        /// </summary>
        private void Scrollviewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange != 0)
            {
                ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

    

        private void Ruler_MouseMove(object sender, MouseEventArgs e)
        {
            if (_ruler != null && _ruler.CurrentTick != null)
            {
                // Tick position on screen: scaled by zoom, then shifted by the ruler's scroll
                // position and offset.
                double posTick = _ruler.CurrentTick.Position * _ruler.Zoom + _ruler.ScrollPos + _ruler.Offset;
                double offset = 10;
                // Within 10 of the left edge the view scrolls left by the shortfall, so posTick=4
                // scrolls back by 6.
                if (posTick < offset)
                {
                    ScrollToHorizontalOffset(HorizontalOffset - System.Math.Abs(posTick - offset));
                }
                // Right edge: with ViewportWidth 500 and margins of 20 and 20 the limit is 450, so
                // posTick=455 scrolls right by |455-500+40+10| = 5.
                if (posTick > ViewportWidth - _ruler.Margin.Left - _ruler.Margin.Right - offset)
                {
                    ScrollToHorizontalOffset(HorizontalOffset + System.Math.Abs(posTick - ViewportWidth + _ruler.Margin.Left + _ruler.Margin.Right + offset));
                }
            }
        }

    }
}
