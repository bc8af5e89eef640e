/*
 * Provides two WPF list boxes for timeline objects. The base list picks up a timeline panel and a
 * scroll viewer from its template. The source list also marks itself as a drag source. It passes
 * each selection change down to the source control inside every realized item. When another
 * element's selection adds items, it clears its own selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PelbeTro.Video.Controls.Edit; 

namespace PelbeTro.Video.Controls.Edit
{
	public class TimelineObjectListControl : CustomListBox 
	{
		/// <summary>
		/// Set in OnApplyTemplate; stays null when the template lacks the part or the part has
		/// another type.
		/// </summary>
		TimelinePanelControl m_Panel;
		ScrollViewer m_ScrollViewer;


		public TimelineObjectListControl()
		{
		}


		static TimelineObjectListControl()
		{
			// Ties the control to a theme style keyed by its own type instead of the inherited
			// ListBox style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineObjectListControl), new FrameworkPropertyMetadata(typeof(TimelineObjectListControl)));
		}

		public TimelinePanelControl Panel
		{
			get { return m_Panel; }
			set { m_Panel = value; }
		}

		public ScrollViewer Scroller
		{
			get { return m_ScrollViewer; }
			set { m_ScrollViewer = value; }
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return base.GetContainerForItemOverride();
		}


		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Panel = GetTemplateChild("PART_Panel") as TimelinePanelControl;
			Scroller = GetTemplateChild("PART_Scroller") as ScrollViewer;
			
		}
	}

	public class TimelineSrcListControl : TimelineObjectListControl 
	{
		public TimelineSrcListControl() : base()
		{
		}

		static TimelineSrcListControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineSrcListControl), new FrameworkPropertyMetadata(typeof(TimelineSrcListControl)));
		}


		/// <summary>
		/// Handles a routed event and ignores any event whose arguments are not
		/// SelectionChangedEventArgs.
		/// </summary>
		internal void OnSelectionChanged(object sender, RoutedEventArgs args)
		{
			SelectionChangedEventArgs selArgs = args as SelectionChangedEventArgs;
			if (selArgs == null)
				return;

			// A change that adds items elsewhere clears this list's selection, so only one list
			// holds a selection.
			if (args.OriginalSource != this && selArgs.AddedItems.Count > 0)
				UnselectAll();

			// Items without a generated container, for example virtualized ones, come back null
			// and are skipped.
			for (int i = 0; i < Items.Count; i++)
			{
				TimelineObjectControl timelineObjectControl = GetTimelineObjectControl(i);
				if (timelineObjectControl == null)
					continue;

				TimelineSrcControl srcControl = timelineObjectControl.FindName("PART_Src") as TimelineSrcControl;
				if (srcControl != null)
				{
					srcControl.OnSelectionChanged(sender, args);

					// Fires the item's selected event only when this list raised the change and
					// exactly one item, this one's data, is selected.
					if (args.OriginalSource == this && ((TimelineObjectListControl)this).SelectedItems.Count == 1 && ((TimelineObjectListControl)this).SelectedItems[0] == timelineObjectControl.DataContext)
						timelineObjectControl.RaiseSelectedEvent();
				}				
			}
		}


		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			SetValue(Controls.DragAndDrop.DragDropHelper.IsDragSourceProperty, true);
		}

		/// <summary>
		/// Goes from the ListBoxItem container to PART_Presenter in its template, then to PART_Item
		/// in the presenter's content template, returning null when a step is missing.
		/// </summary>
		internal TimelineObjectControl GetTimelineObjectControl(int index)
		{
			ListBoxItem item = ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
			if (item == null || item.Template == null)
				return null;

			ContentPresenter presenter = item.Template.FindName("PART_Presenter", item) as ContentPresenter;
			if (presenter == null)
				return null;

			TimelineObjectControl timelineObjectControl = presenter.ContentTemplate.FindName("PART_Item", presenter) as TimelineObjectControl;
			return timelineObjectControl;
		}
	}
}
