using System.Windows;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The ruler of a timeline: positions are in pixels at zoom 1, Coeff pixels per time unit, and
    /// its ticks are drawn as timeline ticks. Size is the length of the timeline in time units.
    /// </summary>
    public class TimeLineRuler : RulerBase
    {
        public static readonly DependencyProperty CoeffProperty =
            DependencyProperty.Register("Coeff", typeof(double), typeof(TimeLineRuler),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public TimeLineRuler()
        {
            RulerCursor = new RulerCursor();
        }

        /// <summary>Pixels per time unit at zoom 1.</summary>
        public double Coeff
        {
            get { return (double)GetValue(CoeffProperty); }
            set { SetValue(CoeffProperty, value); }
        }

        protected override Tick CreateTick()
        {
            return new TimeLineTick();
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Like Ruler: a press adds a tick when none is grabbed.
            if (CurrentTick == null)
            {
                CurrentTick = AddTick(e.GetPosition(this));
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(CurrentTick.Position, CurrentTick.Position, DragStartEvent));
            }
            base.OnMouseDown(e);
        }

        protected override double GetGraduationStep(out double unitLength)
        {
            // One labelled graduation per time unit, doubled until labels are 50 pixels apart.
            unitLength = Coeff > 0 ? Coeff : 1.0;
            double zoom = Zoom > 0 ? Zoom : 1.0;
            double step = unitLength;
            while (step * zoom < 50)
                step *= 2;
            return step;
        }
    }
}
