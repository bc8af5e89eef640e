/*
 * Replays another envelope's output delayed by a time lag and multiplied by a scale, but only
 * within an inclusive start-to-end time window.
 */
using System;
using System.Collections.Generic;

namespace PelbeTro.Math.Envelopes


{
    public class ChannelFollower : IEnvelope
    {
        private Envelope _channel;
        private double _startTime;
        private double _endTime;
        private double _timeLag;
        private double _scale;
        
        
        public Envelope Channel
        {
            get=> _channel;
            set => _channel = value;
        }
        public double StartTime
        {
            get=>_startTime;
            set => _startTime = value;
        }
        public double EndTime
        {
            get=>_endTime;
            set => _endTime = value;
        }
        public double TimeLag
        {
            get=>_timeLag;
            set => _timeLag = value;
        }
        public double Scale
        {
            get=>_scale;
            set => _scale = value;
        }
       
        public List<double> Eval(double time)
        {
            var values = new List<double> { };
            // Outside the window, or when no channel is set, the result is a single 0 rather than
            // one value per channel output.
            if (_channel == null || time < _startTime || time > _endTime)
            {
                values.Add(0);
            }
            else
            {
                // Samples the channel earlier by the lag and scales each value, e.g. lag 2 and
                // scale 0.5 at time 5 read the channel at 3 and turn 4 into 2.
                var ch = _channel.Eval(time - _timeLag);
                foreach (var c in ch)
                {
                    values.Add(c * _scale);
                }
            }

            return values;
        }
    }

}
