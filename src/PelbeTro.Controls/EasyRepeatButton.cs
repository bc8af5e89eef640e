/*
 * A repeat button: a press fires Click at once, and if the left button is still down 400
 * milliseconds later, a timer fires it again every Interval milliseconds until release. IsChecked
 * is set on press and cleared on release or mouse leave. With acceleration on, AccelerationCoeff
 * grows by one after every eleven clicks raised and goes back to 1 on release.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using PelbeTro.Controls;

namespace PelbeTro.Controls
{
    public class EasyRepeatButton : PelbeTro.Controls.ClickableBaseControl
    {
        #region [AccelerationCoeff]
        private int _AccelerationCoeff = 1;

        public bool IsAccelerationEnabled
        {
            get;
            set;
        }

        public int AccelerationCoeff
        {
            get { return _AccelerationCoeff; }
            private set { _AccelerationCoeff = value; }
        } 
        #endregion

        #region [Interval]
        /// <summary>
        /// Milliseconds between repeats, read when the repeating timer starts, so a change applies
        /// from the next press.
        /// </summary>
        private double _Interval = 100;

        public double Interval
        {
            get { return _Interval; }
            set { _Interval = value; }
        } 
        #endregion

        #region [fields]
        DispatcherTimer _startingTimer = new DispatcherTimer();
        DispatcherTimer _repeatingTimer = new DispatcherTimer();
        int _count = 0;
        #endregion

        #region [Ctors]
        public EasyRepeatButton()
            : base()
        {
            this.MouseLeave += new MouseEventHandler(EasyRepeatButton_MouseLeave);
        } 
        #endregion


        #region [EventHandlers]
        /// <summary>
        /// Leaving clears IsChecked but not the timers, and repeats go on while the left button is
        /// held because the tick reads the global mouse state.
        /// </summary>
        void EasyRepeatButton_MouseLeave(object sender, MouseEventArgs e)
        {
            IsChecked = false;
        }

        void _repeatingTimer_Tick(object sender, EventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                RaiseReapetedEvent();
            }
            else
            {
                StopTimers();
            }
        }

        /// <summary>
        /// One-shot: it unhooks and stops itself, so repeated presses don't pile up Tick handlers.
        /// </summary>
        void _startingTimer_Tick(object sender, EventArgs e)
        {
            _startingTimer.Tick -= new EventHandler(_startingTimer_Tick);
            _startingTimer.Stop();
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                _repeatingTimer.Interval = TimeSpan.FromMilliseconds(Interval);
                _repeatingTimer.Tick += new EventHandler(_repeatingTimer_Tick);
                _repeatingTimer.Start();
            }
        } 
        #endregion
    
        #region [Helpers]
        private void StopTimers()
        {
            _repeatingTimer.Stop();
            _repeatingTimer.Tick -= new EventHandler(_repeatingTimer_Tick);

            _startingTimer.Tick -= new EventHandler(_startingTimer_Tick);
            _startingTimer.Stop();
        }
        #endregion


        #region [Overriden]
        /// <summary>
        /// The first click is raised right away; that ClickEvent reaches the base constructor's
        /// Click handler and toggles IsChecked, which is then forced to true.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            RaiseReapetedEvent();
            IsChecked = true;

            _startingTimer.Interval = TimeSpan.FromMilliseconds(400);
            _startingTimer.Tick += new EventHandler(_startingTimer_Tick);
            _startingTimer.Start();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _count = 0;
            AccelerationCoeff = 1;
            IsChecked = false;
            StopTimers();
            
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Left empty so ButtonBase raises no Click of its own, and every click comes from
        /// RaiseReapetedEvent.
        /// </summary>
        protected override void OnClick()
        {
            //Disabled the onclick event
        } 
        #endregion

        #region [Methods]
        protected void RaiseReapetedEvent()
        {
            _count++;

            // Example: with acceleration on, the 11th click raised makes _count 11, so the
            // coefficient goes from 1 to 2 and counting restarts.
            if (IsAccelerationEnabled && _count > 10)
            {
                AccelerationCoeff += 1;
                _count = 0;
            }

            //Raise the click event
            RoutedEventArgs args = new RoutedEventArgs(ButtonBase.ClickEvent);
            this.RaiseEvent(args);
        } 
        #endregion
    }
}
