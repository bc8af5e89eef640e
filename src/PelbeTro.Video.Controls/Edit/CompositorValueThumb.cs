/*
 * Presents one keyframe, the Value in its DataContext, as a selectable thumb inside a
 * CompositorParameterListControl, and ModifyValue turns a vertical change into a new opacity
 * clamped to 0 to 1. Context-menu items in its template are matched by command and given direct
 * handlers for cut, copy, paste, delete and linear or jump interpolation. Copy and paste go
 * through one static CompositorValue shared with CompositorValueLine. The key at time 0 is treated
 * as fixed: cut, delete and the interpolation choice are disabled for it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using PelbeTro.Video.Project;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorValueThumb : ValueThumb
    {
        MenuItem _linearMenuItem;
        MenuItem _jumpMenuItem;

        public CompositorValueThumb(CompositorParameterListControl parent)
            : base(parent)
        {
            // Preview runs before the bubbling mouse-down that Thumb handles, so the thumb is
            // selected before its own handling starts.
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(CompositorValueThumb_PreviewMouseLeftButtonDown);
        }

        void CompositorValueThumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Select();
        }

        /// <summary>
        /// A single instance shared by every thumb and by CompositorValueLine's paste item; copy
        /// fills it with CopyFrom, and paste copies out of it.
        /// </summary>
        static internal CompositorValue s_Clipboard = new CompositorValue();

        public static RoutedUICommand CutValueCommand = new RoutedUICommand("CutValue", "CutValue", typeof(CompositorValueThumb));
        public static RoutedUICommand CopyValueCommand = new RoutedUICommand("CopyValue", "CopyValue", typeof(CompositorValueThumb));
        public static RoutedUICommand PasteValueCommand = new RoutedUICommand("PasteValue", "PasteValue", typeof(CompositorValueThumb));
        public static RoutedUICommand DeleteValueCommand = new RoutedUICommand("DeleteValue", "DeleteValue", typeof(CompositorValueThumb));
        public static RoutedUICommand LinearInterpolationCommand = new RoutedUICommand("LinearInterpolation", "LinearInterpolation", typeof(CompositorValueThumb));
        public static RoutedUICommand JumpInterpolationCommand = new RoutedUICommand("JumpInterpolation", "JumpInterpolation", typeof(CompositorValueThumb));
        
        static CompositorValueThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CompositorValueThumb),
                new FrameworkPropertyMetadata(typeof(CompositorValueThumb)));
        }

        /// <summary>
        /// Bubbles, so an ancestor can listen for selection changes from any thumb.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(CompositorValueThumb));

        /// <summary>
        /// The callback raises Selected with the old and new values; it runs only on an actual
        /// change, which is why Select toggles.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(CompositorValueThumb),
            new PropertyMetadata(
                delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    (obj as CompositorValueThumb).RaiseSelectedEvent((bool)args.OldValue, (bool)args.NewValue);
                }));

        /// <summary>
        /// Wires each recognised context-menu item to this thumb through Click or Checked handlers.
        /// For time 0, Delete, Cut and Linear are disabled, and Jump is shown checked but disabled.
        /// </summary>
        public override void OnApplyTemplate()
        {
            FrameworkElement thumb = GetTemplateChild("PART_Thumb") as FrameworkElement;

            if (thumb != null && thumb.ContextMenu != null)
            {
                RoutedEventHandler linearMenuItem_Checked = null;
                RoutedEventHandler jumpMenuItem_Checked = null;

                // The interpolation handlers capture this Value, so they keep acting on it even if
                // DataContext later changes.
                Value val = DataContext as Value;

                foreach (var item in thumb.ContextMenu.Items)
                {
                    if (!(item is UIElement)) continue;

                    MenuItem mi = item as MenuItem;
                    if (mi == null) continue;
                    
                    if (mi.Command == DeleteValueCommand)
                    {
                        if (val.Time == 0)
                        {
                            mi.IsEnabled = false;
                        }
                        else
                        {
                            mi.IsEnabled = true;
                            mi.Click += delegate(object sender, RoutedEventArgs e)
                            {
                                DeleteValue();
                            };
                        }
                    }
                    else if (mi.Command == CutValueCommand)
                    {
                        if (val.Time == 0)
                        {
                            mi.IsEnabled = false;
                        }
                        else
                        {
                            mi.IsEnabled = true;
                            mi.Click += delegate(object sender, RoutedEventArgs e)
                            {
                                CutValue();
                            };
                        }
                    }
                    else if (mi.Command == CopyValueCommand)
                    {
                        mi.IsEnabled = true;
                        mi.Click += delegate(object sender, RoutedEventArgs e)
                        {
                            CopyValue();
                        };
                    }
                    else if (mi.Command == PasteValueCommand)
                    {
                        mi.IsEnabled = true;
                        mi.Click += delegate(object sender, RoutedEventArgs e)
                        {
                            ((DataContext as Value).Val as CompositorValue).CopyFrom(s_Clipboard);
                            Select();
                            _parent.RaiseModified();
                        };
                    }
                    else if (mi.Command == LinearInterpolationCommand)
                    {
                        _linearMenuItem = mi;

                        if (val.Time == 0)
                        {
                            mi.IsEnabled = false;
                            mi.IsChecked = false;
                        }
                        else
                        {
                            mi.IsEnabled = true;
                            mi.IsChecked = val.Interpolation == InterpolationModeEnum.Linear;

                            // Each handler checks its own item and unchecks the other through the
                            // fields, keeping Linear and Jump exclusive.
                            if (linearMenuItem_Checked == null) linearMenuItem_Checked = delegate(object sender, RoutedEventArgs args)
                            {
                                val.Interpolation = InterpolationModeEnum.Linear;
                                if (_jumpMenuItem != null) _jumpMenuItem.IsChecked = false;
                                if (_linearMenuItem != null) _linearMenuItem.IsChecked = true;
                                (_parent as CompositorParameterListControl).RaiseModified();
                            };

                            mi.Checked += linearMenuItem_Checked;
                        }
                    }
                    else if (mi.Command == JumpInterpolationCommand)
                    {
                        _jumpMenuItem = mi;

                        if (val.Time == 0)
                        {
                            mi.IsEnabled = false;
                            mi.IsChecked = true;
                        }
                        else
                        {
                            mi.IsEnabled = true;
                            mi.IsChecked = val.Interpolation == InterpolationModeEnum.Jump;

                            if (jumpMenuItem_Checked == null) jumpMenuItem_Checked = delegate(object sender, RoutedEventArgs args)
                            {
                                val.Interpolation = InterpolationModeEnum.Jump;
                                if (_jumpMenuItem != null) _jumpMenuItem.IsChecked = true;
                                if (_linearMenuItem != null) _linearMenuItem.IsChecked = false;
                                (_parent as CompositorParameterListControl).RaiseModified();
                            };

                            mi.Checked += jumpMenuItem_Checked;
                        }
                    }
                    // Every MenuItem, recognised or not, loses its command, so the IsEnabled
                    // values set above are not overridden by CanExecute.
                    mi.Command = null;
                }
            }
        }

        private void CopyValue()
        {
            // Fills the existing shared clipboard instance from this value rather than replacing
            // it.
            s_Clipboard.CopyFrom((DataContext as Value).Val as CompositorValue);
        }

        private void CutValue()
        {
            // The copy must be taken before DeleteValue removes the value.
            CopyValue();
            DeleteValue();
        }

        public event RoutedPropertyChangedEventHandler<bool> Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }


        public void RaiseSelectedEvent(bool oldValue, bool newValue)
        {
            RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
            args.RoutedEvent = CompositorValueThumb.SelectedEvent;
            RaiseEvent(args);
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Snapshots only Opacity into a new CompositorValue, which RestoreOriginalValue writes
        /// back.
        /// </summary>
        protected override void SaveOriginalValue()
        {
            CompositorValue val = new CompositorValue();
            val.Opacity = ((DataContext as Value).Val as CompositorValue).Opacity;
            _originalValue = val;

            base.SaveOriginalValue();
        }

        
        /// <summary>
        /// Setting false first makes the true assignment raise Selected even when the thumb is
        /// already selected; in that case Selected fires twice, first with false as the new value
        /// and then with true.
        /// </summary>
        public void Select()
        {
            IsSelected = false;
            IsSelected = true;
        }
 
        /// <summary>
        /// Overridden empty, so the base behaviour for a right button press is not run.
        /// </summary>
        protected override void DeleteOnRightMouseButton()
        {
        }

        protected override void RestoreOriginalValue()
        {
            CompositorValue val = _originalValue as CompositorValue;

            ((DataContext as Value).Val as CompositorValue).Opacity = val.Opacity;
            
            base.RestoreOriginalValue();
        }

        /// <summary>
        /// Moving up, with a negative verticalChange, raises opacity by the change as a fraction of
        /// the parent height. Example: with a 200 px parent, moving 50 px up takes 0.5 to 0.75, and
        /// the result is clamped to 0 to 1.
        /// </summary>
        protected override void ModifyValue(double verticalChange)
        {
            double newVal = (double)((DataContext as Value).Val as CompositorValue).Opacity;
            newVal -= verticalChange / _parent.ActualHeight;
            newVal = System.Math.Max(0.0, System.Math.Min(newVal, 1.0));
            ((DataContext as Value).Val as CompositorValue).Opacity = newVal;

            base.ModifyValue(verticalChange);
        }

        #region Commands

        /// <summary>
        /// Only Delete and Cut are gated, and only when the parameter is a thumb: they are allowed
        /// for any value not at time 0; other commands leave CanExecute untouched.
        /// </summary>
        public static void CanExecute_Command(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((e.Command == DeleteValueCommand || e.Command == CutValueCommand) && e.Parameter is CompositorValueThumb)
            {
                e.CanExecute = (((e.Parameter as CompositorValueThumb).DataContext as Value).Time != 0);
            }
        }

        /// <summary>
        /// Only DeleteValueCommand with a thumb parameter does anything; every other command is
        /// ignored here.
        /// </summary>
        public static void Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == DeleteValueCommand && e.Parameter is CompositorValueThumb)
            {
                (e.Parameter as CompositorValueThumb).DeleteValue();
            }
        }

        #endregion
    }
}
