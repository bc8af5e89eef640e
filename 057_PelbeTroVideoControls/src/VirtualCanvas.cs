using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Canvas of IVirtualChild items: only the items whose Bounds meet the visible area get a
    /// visual; the visuals of the others are disposed.
    /// </summary>
    public class VirtualCanvas : Canvas
    {
        private readonly ObservableCollection<IVirtualChild> _virtualChildren = new ObservableCollection<IVirtualChild>();

        public VirtualCanvas()
        {
            _virtualChildren.CollectionChanged += VirtualChildren_CollectionChanged;
        }

        public ObservableCollection<IVirtualChild> VirtualChildren
        {
            get { return _virtualChildren; }
        }

        /// <summary>The area whose items are realized, in canvas coordinates; empty means all.</summary>
        public Rect VisibleRect { get; set; } = Rect.Empty;

        private void VirtualChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IVirtualChild child in e.OldItems)
                {
                    child.BoundsChanged -= Child_BoundsChanged;
                    Hide(child);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IVirtualChild child in e.NewItems)
                    child.BoundsChanged += Child_BoundsChanged;
            }
            InvalidateMeasure();
        }

        private void Child_BoundsChanged(object sender, System.EventArgs e)
        {
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Rect visible = VisibleRect.IsEmpty ? new Rect(0, 0, double.PositiveInfinity, double.PositiveInfinity) : VisibleRect;
            foreach (IVirtualChild child in _virtualChildren)
            {
                if (child.Bounds.IntersectsWith(visible))
                {
                    UIElement visual = child.Visual ?? child.CreateVisual(this);
                    if (!Children.Contains(visual))
                        Children.Add(visual);
                    SetLeft(visual, child.Bounds.Left);
                    SetTop(visual, child.Bounds.Top);
                }
                else
                {
                    Hide(child);
                }
            }
            return base.MeasureOverride(constraint);
        }

        private void Hide(IVirtualChild child)
        {
            if (child.Visual == null)
                return;
            Children.Remove(child.Visual);
            child.DisposeVisual();
        }
    }
}
