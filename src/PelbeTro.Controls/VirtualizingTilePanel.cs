/*
 * Lays out an ItemsControl's items as square tiles, filling each row left to right. It realizes
 * containers only for the rows that intersect the viewport and scrolls vertically itself. Each
 * measure pass first refreshes the extent and viewport, then derives the visible index range from
 * the vertical offset. It generates and measures containers for that range and removes those
 * outside it. Arrange places each realized child by its item index. Scrolling moves the whole
 * panel with a translate transform and triggers a new measure, so other rows get realized.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A virtualizing panel that lays its items out as square tiles of ChildSize, row by row, and
    /// only generates the containers of the rows in view. It scrolls vertically by itself.
    /// </summary>
    public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Affects both measure and arrange, so changing the tile size recomputes the rows per row,
        /// the extent and the visible range.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty =
            DependencyProperty.RegisterAttached("ChildSize", typeof(double), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Width and height of each tile.
        /// </summary>
        public double ChildSize
        {
            get { return (double)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        /// <summary>
        /// Shifts the entire panel up by the vertical offset, so children can be arranged at their
        /// absolute row positions.
        /// </summary>
        private readonly TranslateTransform _trans = new TranslateTransform();
        /// <summary>
        /// Total scrollable size: rows per row times ChildSize wide, by the number of rows times
        /// ChildSize high.
        /// </summary>
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);
        /// <summary>
        /// Only Y is ever changed. X stays 0 because horizontal scrolling does nothing.
        /// </summary>
        private Point _offset;

        public VirtualizingTilePanel()
        {
            RenderTransform = _trans;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Must run first, because GetVisibleRange reads the _extent, _viewport and _offset
            // that this call updates.
            UpdateScrollInfo(availableSize);

            int firstVisibleItemIndex, lastVisibleItemIndex;
            GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);

            // Touching Children first makes the generator exist for this items host.
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);
            // An Offset of 0 means the first visible item already has a container at child Index.
            // Otherwise the item lies just after that child, so the new container goes at Index +
            // 1.
            int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

            // Passing true lets generation start at an item that is already realized. GenerateNext
            // then returns its existing container with newlyRealized false.
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                for (int itemIndex = firstVisibleItemIndex; itemIndex <= lastVisibleItemIndex; ++itemIndex, ++childIndex)
                {
                    bool newlyRealized;
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                    // No more containers can be made, for example when the range runs past the
                    // last item.
                    if (child == null)
                        break;

                    if (newlyRealized)
                    {
                        if (childIndex >= children.Count)
                            AddInternalChild(child);
                        else
                            InsertInternalChild(childIndex, child);
                        // Prepared only after the container is in the visual children, so it is
                        // set up inside this panel.
                        generator.PrepareItemContainer(child);
                    }

                    // Every tile is measured at ChildSize by ChildSize, whatever size its content
                    // wants.
                    child.Measure(GetChildSize());
                }
            }

            // Runs after generation, so containers that were just realized fall inside the range
            // and are kept.
            CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);

            // An unbounded parent, such as a non-virtualizing ScrollViewer, gets the full extent.
            // Otherwise the panel fills the available space and scrolls internally.
            if (double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height))
                return _extent;

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;

            UpdateScrollInfo(finalSize);

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                // Maps child slot i to its item index, which is what determines the tile's row and
                // column.
                int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                ArrangeChild(itemIndex, child, finalSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Removes the containers whose items went out of view.
        /// </summary>
        private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            // Walks backwards so removing child i does not shift the slots still to be visited.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                {
                    UIElement child = children[i];
                    CleanUpItem(child);
                    // Releases the container from the generator before removing it from the
                    // children, which keeps the two in step.
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Called for each container just before it is removed from the panel.
        /// </summary>
        protected virtual void CleanUpItem(UIElement uIElement)
        {
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Drops the containers of items that were removed, replaced or moved. Other
                    // actions leave the realized children as they are here.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        #region Layout specific code

        private Size GetChildSize()
        {
            return new Size(ChildSize, ChildSize);
        }

        private int CalculateChildrenPerRow(Size availableSize)
        {
            int childrenPerRow;
            if (double.IsInfinity(availableSize.Width) || ChildSize <= 0)
                childrenPerRow = Children.Count;
            else
                childrenPerRow = System.Math.Max(1, (int)System.Math.Floor(availableSize.Width / ChildSize));
            return System.Math.Max(1, childrenPerRow);
        }

        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            int childrenPerRow = CalculateChildrenPerRow(availableSize);
            // Example: 5 items at ChildSize 200 in a width of 450 gives 2 per row and 3 rows, so
            // the extent is 400 by 600.
            return new Size(childrenPerRow * ChildSize,
                ChildSize * System.Math.Ceiling((double)itemCount / childrenPerRow));
        }

        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            // Uses the extent rather than the viewport. Its width is an exact multiple of
            // ChildSize, so the floor gives back the same rows-per-row value.
            int childrenPerRow = CalculateChildrenPerRow(_extent);

            // Returns an empty range, so measure generates nothing and cleanup removes every
            // container.
            if (ChildSize <= 0)
            {
                firstVisibleItemIndex = 0;
                lastVisibleItemIndex = -1;
                return;
            }

            // Covers whole rows touched by the viewport. With offset 250, viewport height 300,
            // ChildSize 200 and 2 per row: first = 1 × 2 = 2, last = ceil(550 / 200) × 2 − 1 = 5.
            firstVisibleItemIndex = (int)System.Math.Floor(_offset.Y / ChildSize) * childrenPerRow;
            lastVisibleItemIndex = (int)System.Math.Ceiling((_offset.Y + _viewport.Height) / ChildSize) * childrenPerRow - 1;

            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl != null && itemsControl.HasItems ? itemsControl.Items.Count : 0;
            // Clamped to the last item. In the example with 5 items, 5 becomes 4. With no items
            // the result is −1, so the range is empty.
            if (lastVisibleItemIndex >= itemCount)
                lastVisibleItemIndex = itemCount - 1;
        }

        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
        {
            int childrenPerRow = CalculateChildrenPerRow(finalSize);

            // Example: item 3 with 2 per row goes to row 1, column 1, at (200, 200) before the
            // scroll transform applies.
            int row = itemIndex / childrenPerRow;
            int column = itemIndex % childrenPerRow;

            child.Arrange(new Rect(column * ChildSize, row * ChildSize, ChildSize, ChildSize));
        }

        #endregion

        #region IScrollInfo implementation

        private void UpdateScrollInfo(Size availableSize)
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl != null && itemsControl.HasItems ? itemsControl.Items.Count : 0;

            Size extent = CalculateExtent(availableSize, itemCount);
            // Notifies the ScrollViewer only when something changed, so its scroll bars are not
            // refreshed on every layout pass.
            if (extent != _extent)
            {
                _extent = extent;
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }

            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }
        }

        public ScrollViewer ScrollOwner { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        public void LineUp()
        {
            // Line steps are a fixed 10 pixels, whatever the tile size. A page step is one
            // viewport height.
            SetVerticalOffset(VerticalOffset - 10);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 10);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void SetHorizontalOffset(double offset)
        {
        }

        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else if (offset + _viewport.Height >= _extent.Height)
            {
                offset = _extent.Height - _viewport.Height;
            }

            _offset.Y = offset;

            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();

            // Moves the already arranged tiles at once. The measure that follows realizes the rows
            // that come into view.
            _trans.Y = -offset;

            // Another set of rows comes into view.
            InvalidateMeasure();
        }

        #endregion
    }
}
