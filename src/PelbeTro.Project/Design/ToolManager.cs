using System;
using System.Windows;
namespace PelbeTro.Design
{
        /// <summary>
        /// Activation and deactivation happen in the ActiveTool change callback, not in the
        /// property setter.
        /// </summary>
        public class ToolManager : DependencyObject
        {
            // Singleton instance
            private static ToolManager _current = null;
            ///<summary>
            /// Gets the singleton instance of the tool manager.
            /// </summary>
            public static ToolManager Current
            {
                get
                {
                    if (_current == null) { _current = new ToolManager(); }
                    return _current;
                }
            }
            public ToolManager()
            {
                // Only one instance may exist. The constructor registers itself, so Current
                // returns it, and any second construction throws.
                if (_current != null) throw new
                    InvalidOperationException("ToolManager is a singleton.");
                _current = this;
            }

            // DefaultTool property
            public static readonly DependencyProperty DefaultToolProperty =
            DependencyProperty.Register("DefaultTool", typeof(Tool), typeof(ToolManager),
            new UIPropertyMetadata(null));
            /// <summary>
            /// Gets or sets the default tool for the tool manager.
            /// </summary>
            public Tool DefaultTool
            {
                get { return (Tool)GetValue(DefaultToolProperty); }
                set { SetValue(DefaultToolProperty, value); }
            }

            // ActiveTool property
            public static readonly DependencyProperty ActiveToolProperty =
            DependencyProperty.Register("ActiveTool", typeof(Tool), typeof(ToolManager),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnActiveToolChanged)));
            /// <summary>
            /// Gets or sets the active tool for the tool manager.
            /// Only one tool can be active at a time.
            /// </summary>
            public Tool ActiveTool
            {
                get { return (Tool)GetValue(ActiveToolProperty); }
                set { SetValue(ActiveToolProperty, value); }
            }
            /// <summary>
            /// Invoked when the ActiveTool property has changed.
            /// </summary>
            public static void OnActiveToolChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
            {
                ToolManager toolManager = (ToolManager)d;
                // The old tool is deactivated and announced before the new one activates. The
                // event sender is the tool, not the manager.
                if (e.OldValue != null)
                {
                    ((Tool)e.OldValue).OnDeactivate();

                    if (toolManager.ToolDeactivated != null)
                        toolManager.ToolDeactivated(e.OldValue, new EventArgs());
                }
                if (e.NewValue != null)
                {
                    // If the new tool refuses, ActiveTool is reset to DefaultTool, which re-enters
                    // this callback and calls OnDeactivate on the refused tool. The inequality
                    // check ends the recursion when DefaultTool itself refuses.
                    if (((Tool)e.NewValue).OnActivate())
                    {

                        ((Tool)e.NewValue)._toolManager = toolManager;
                        // A tool gets its _toolManager only after activation succeeds.
                        if (toolManager.ToolActivated != null)
                        toolManager.ToolActivated(e.NewValue, new EventArgs());
                    }
                    else
                        if (toolManager.ActiveTool != toolManager.DefaultTool)
                        toolManager.ActiveTool = toolManager.DefaultTool;
                }
            }

            // ToolActivated event
            public event EventHandler ToolActivated;

            // ToolDeactivated event
            public event EventHandler ToolDeactivated;
        }
    }
