/*
 * A Grid that mirrors the FrameworkElements in TransitionableChildren into its Children as
 * TransitionableChild wrappers and shows one of them at a time. Setting SelectedItem collapses
 * every other wrapper. When IsTransitionEnabled is true and an item was selected before, it also
 * asks the new wrapper to transition from the previous item's content. IsTransitionEnabled is an
 * inherited attached property, so a value set on an ancestor reaches the grid. ContentChanged
 * events from the wrapped presenters stop at the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace PelbeTro.Controls.Transitionable
{
    public class TransitionableGrid : Grid
    {
        public static readonly DependencyProperty IsTransitionEnabledProperty;
        public static readonly DependencyProperty ContentTemplateProperty;


        /// <summary>
        /// Items reach the grid only through this collection. Children gets one wrapper per item,
        /// appended in the order the items are added.
        /// </summary>
        private ObservableCollection<FrameworkElement> _transitionableChildren = new ObservableCollection<FrameworkElement>();
        private TransitionableChild _selectedItem;


        public TransitionableGrid()
        {
            // The handler is attached before any items can be added, so every item gets a wrapper.
            this.TransitionableChildren.CollectionChanged += TransitionableChildren_CollectionChanged;
            this.AddHandler(TransitionableContentPresenter.ContentChangedEvent, new RoutedEventHandler(OnTransitionableContentChanged));
        }

        static TransitionableGrid()
        {
            ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(TransitionableGrid));
            // The default is true, and Inherits passes a value set higher in the tree down to this
            // grid when nothing is set locally.
            IsTransitionEnabledProperty = DependencyProperty.RegisterAttached("IsTransitionEnabled", typeof(bool), typeof(TransitionableGrid),
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
        }
	
        /// <summary>
        /// Scans Children linearly and compares each wrapper's Content by reference. It returns
        /// null for an element that has no wrapper, including null itself.
        /// </summary>
        private TransitionableChild GetTransChild(FrameworkElement el)
        {
            foreach (UIElement item in Children)
            {
                if (item is TransitionableChild && (item as TransitionableChild).Content == el)
                    return (item as TransitionableChild);
            }
            return null;
        }

        //provides a style-able way to set transition. Dirty but seems to work.
        public bool IsTransitionEnabled
        {
            set
            {
                TransitionableGrid.SetIsTransitionEnabled(this, value);
            }
            get
            {
                return TransitionableGrid.GetIsTransitionEnabled(this);
            }
        }

        public static void SetIsTransitionEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsTransitionEnabledProperty, value);
        }

        public static bool GetIsTransitionEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsTransitionEnabledProperty);
        }

        public DataTemplate ContentTemplate
        {
            set
            {
                SetValue(ContentTemplateProperty, value);
            }
            get
            {
                return (DataTemplate)GetValue(ContentTemplateProperty);
            }
        }

        public ObservableCollection<FrameworkElement> TransitionableChildren
        {
            get
            {
                return _transitionableChildren;
            }
        }

        // selects one of the visible items. 
        public FrameworkElement SelectedItem
        {
            set
            {
                // An element that is not in TransitionableChildren, or null, has no wrapper; every
                // wrapper is then collapsed and nothing is selected.
                TransitionableChild item = GetTransChild(value);

                foreach (FrameworkElement child in TransitionableChildren)
                {
                    TransitionableChild childChild = GetTransChild(child);
                    if (childChild != null && childChild != item)
                        childChild.Visibility = Visibility.Collapsed;
                }
                if (item != null)
                {
                    // IsVisible is also false while the wrapper is collapsed, so this ensures the
                    // content's own Visibility is Visible once the wrapper is shown.
                    if (!value.IsVisible)
                    {
                        value.Visibility = Visibility.Visible;
                    }
                    item.Visibility = Visibility.Visible;
                    // The first selection has no transition. The wrapper passes the previous
                    // content to its presenter, or keeps it until the wrapped element loads.
                    if (_selectedItem != null && IsTransitionEnabled)
                    {
                        item.DoTransition(_selectedItem.Content as FrameworkElement);
                    }
                }
                _selectedItem = item;
            }
            get
            {
                if (_selectedItem != null)
                {
                    return _selectedItem.Content as FrameworkElement;
                }
                return null;
            }
        }

        void OnTransitionableContentChanged(object sender, RoutedEventArgs args)
        {
            // when TransitionableContent Changes in children (ie. from a style file change),
            // we need to prevent its event bubbling out of the grid.
           args.Handled = true;
        }
        

        // Keeps the grid's children in step with items added to or removed from TransitionableChildren
        void TransitionableChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is FrameworkElement)
                        Children.Add(new TransitionableChild(item as FrameworkElement) { ContentTemplate = ContentTemplate });
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Replace swaps the old item's wrapper for a new one; Move leaves Children
                // unchanged.
                foreach (object item in e.OldItems)
                {
                    // For Replace, the new wrapper has already been added above, so the old and
                    // new wrappers coexist until this removal.
                    if (item is FrameworkElement)
                        Children.Remove(GetTransChild(item as FrameworkElement));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset (Clear) names no items, so every wrapper goes and the items left are
                // wrapped again.
                foreach (TransitionableChild child in Children.OfType<TransitionableChild>().ToList())
                    Children.Remove(child);
                // Rewraps the remaining items in collection order with the current
                // ContentTemplate; grid children that are not wrappers are kept.
                foreach (FrameworkElement item in TransitionableChildren)
                    Children.Add(new TransitionableChild(item) { ContentTemplate = ContentTemplate });
            }
        }
    }
}
