/*
 * Implements an edit tool as an adorner that takes keyboard focus when activated and raises
 * bubbling Activated and Deactivated routed events that ancestor elements can handle. A tool
 * manager, set through an internal field, lets Finish hand control back to that manager's default
 * tool. GetScale walks up the visual tree to the enclosing zoom presenter and returns the inverse
 * of its scale.
 */
using PelbeTro.Plugin;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using PelbeTro.Controls;

namespace PelbeTro.Design
{
    public class Tool : Adorner, IEditToolPlugin
    {
		internal ToolManager _toolManager;
        public Tool(UIElement adornedElement)
            : base(adornedElement)
        {			
            this.Focusable = true;
        }

		virtual public bool CanActivate(Entity entity)
		{
			return true;
		}

		public bool IsActivated
		{
			get;
			set;
		}

		/// <summary>
		/// IsActivated is set only when the tool is focusable, yet Activated is raised and true
		/// returned either way.
		/// </summary>
		virtual public bool OnActivate()
		{
			if (this.Focusable)
			{
				this.Focus();
				IsActivated = true;
			}			

			this.RaiseEvent(new RoutedEventArgs(Tool.ActivatedEvent));

			return true;
		}

		virtual public void OnDeactivate()
		{
			IsActivated = false;
			this.RaiseEvent(new RoutedEventArgs(Tool.DeactivatedEvent));
		}

		public System.Windows.Input.Cursor DefaultCursor { get; set; }

		public void Finish()
		{
			// With no manager assigned, Finish does nothing.
			if (_toolManager == null)
				return;

			_toolManager.ActiveTool = _toolManager.DefaultTool;
		}

		public double GetScale()
		{
			DependencyObject parent = this.AdornedElement;
			// Climbs visual parents until a ZoomContentPresenter is found, so one must exist above
			// the adorned element.
			while (!(parent is ZoomContentPresenter))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			// Returns the reciprocal of the zoom: a Scale of 2 yields 0.5, and a Scale of 0.25
			// yields 4.
			return 1 / ((ZoomContentPresenter)parent).Scale;
		}

		#region Events
		public event RoutedEventHandler Activated
        {
            add
            {
                this.AddHandler(Tool.ActivatedEvent, value);
            }
            remove
            {
                this.RemoveHandler(Tool.ActivatedEvent, value);
            }
        }

        public event RoutedEventHandler Deactivated
        {
            add
            {
                this.AddHandler(Tool.DeactivatedEvent, value);
            }
            remove
            {
                this.RemoveHandler(Tool.DeactivatedEvent, value);
            }
        }

		/// <summary>
		/// Bubble routing lets handlers on ancestor elements receive these events.
		/// </summary>
		public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Tool));
        public static readonly RoutedEvent DeactivatedEvent = EventManager.RegisterRoutedEvent("Deactivated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Tool));
		#endregion
	}
}
