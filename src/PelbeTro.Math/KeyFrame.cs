/*
 * Stores a double-precision keyframe used by Envelope: a time, a value, the curve type of the
 * segment ending at this key, and five parameters. The parameters are read either as TCB/tangent
 * settings or as Bezier handle offsets. A new key defaults to time 0, value 0 and TcbSpline.
 */
using System;

namespace PelbeTro.Math
{
    public class KeyFrame
    {
		private double _time;
		private double _value;
		private IncomingCurves _incomingCurve;

	    /// <summary>
	    /// Slots 0 to 3 are shared between the two views, so setting Tension also sets
	    /// IncomingTime. WriteToXml saves all five slots.
	    /// </summary>
	    private double[] _parameters = new double[5];

		public double Time { get { return _time; } set { _time = value; } }
		public double Value { get { return _value; } set { _value = value; } }
		public IncomingCurves IncomingCurve { get { return _incomingCurve; } set { _incomingCurve = value; } }

        public double Tension { get { return _parameters[0]; } set { _parameters[0] = value; } }
        public double Continuity { get { return _parameters[1]; } set { _parameters[1] = value; } }
        public double Bias { get { return _parameters[2]; } set { _parameters[2] = value; } }
        public double IncomingTangent { get { return _parameters[3]; } set { _parameters[3] = value; } }
        public double OutgoingTangent { get { return _parameters[4]; } set { _parameters[4] = value; } }

        public double IncomingTime { get { return _parameters[0]; } set { _parameters[0] = value; } }
        public double IncomingValue { get { return _parameters[1]; } set { _parameters[1] = value; } }
        public double OutgoingTime { get { return _parameters[2]; } set { _parameters[2] = value; } }
        public double OutgoingValue { get { return _parameters[3]; } set { _parameters[3] = value; } }

        public double[] Parameters { get { return _parameters; } }

        public KeyFrame() { }
        public KeyFrame(double time, double value)
        {
            _time = time;
            _value = value;
        }
        public KeyFrame(double time, double value, IncomingCurves incomingCurve, double[] parameters)
        {
            _time = time;
            _value = value;
            this._incomingCurve = incomingCurve;

            // Copies the array, so the caller's array and the clone from Clone() do not share
            // parameters with this key.
            _parameters = (double[])parameters.Clone();
        }

        public KeyFrame Clone()
        {
            return new KeyFrame(this._time, this._value, this._incomingCurve, this._parameters);
        }

    }
}
