/*
 * Produces a damped sine wave as a single-value envelope, active in an inclusive time window that
 * by default runs from 0 to 60.
 */
using System;
using System.Collections.Generic;

namespace PelbeTro.Math
{
    public class HarmonicOscillator : IEnvelope
    {
        private double _startTime;
        private double _endTime = 60.0f;
        private double _invCycleTime = 1.0f;
        private double _waveSize = 1.0f;
        private double _offset;
        private double _phase;
        private double _damping;

        public double StartTime
        {
            get => _startTime;
            set => _startTime = value;
        }

        public double EndTime
        {
            get => _endTime;
            set => _endTime = value;
        }

        public double InvCycleTime
        { 
            get => _invCycleTime;
            set => _invCycleTime = value;
        }

        public double WaveSize
        {
            get => _waveSize;
            set => _waveSize = value;
        }

        public double Offset
        {
            get=>_offset;
            set => _offset = value;
        }

        public double Phase
        {
            get=>_phase;
            set => _phase = value;
        }

        public double Damping
        {
            get=>_damping;
            set => _damping = value;
        }

        public List<double> Eval(double time)
        {
            var values = new List<double>();
            if (time < _startTime || time > _endTime)
            {
                values.Add(0);
            }
            else
            {
                // factor counts elapsed half-cycles: the sine argument is factor times PI, so with
                // InvCycleTime 1 a full period takes 2 time units, and Phase shifts it in radians.
                double factor = (time - _startTime) * _invCycleTime;
                double ret = _waveSize * System.Math.Sin(factor * System.Math.PI + _phase);
                // Positive Damping shrinks the wave by (1 - Damping)^factor, e.g. 0.5 at factor 2
                // gives 0.25; negative Damping uses (1/(1 + Damping))^factor, which grows, e.g.
                // -0.5 gives 4; Offset is added after damping but not outside the window.
                values.Add(_offset + (_damping == 0 ? (ret) : (_damping >0 ? ret* (System.Math.Pow(1.0-_damping,factor)) : ret * (System.Math.Pow(1.0/(1.0+_damping),factor)))));

            }
            return values;

        }
    }
 
}
