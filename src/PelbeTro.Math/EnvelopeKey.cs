/*
 * Stores a single-precision keyframe: a time, a value, an EnvelopeShape and five shape parameters,
 * with some parameter slots exposed under two sets of names. Equality compares every field
 * exactly, while ordering looks only at time.
 */
using System;

namespace PelbeTro.Math
{
    public class EnvelopeKey : IEquatable<EnvelopeKey>, IComparable<EnvelopeKey> 
    {
        #region Attribut

        private float _time;
        private float _value;
        private EnvelopeShape _shape;

        /// <summary>
        /// Five slots read under two views: Tension, Continuity, Bias and the tangents, or the
        /// Bezier handle times and values. Slots 0 to 3 are shared, so for example Tension and
        /// IncomingTime are the same number.
        /// </summary>
        private float[] _parameters = new float[5];
        #endregion

        #region Accesseur
        public float Time { get { return _time; } set { _time = value; } }
        public float Value { get { return _value; } set { _value = value; } }
        public EnvelopeShape Shape { get { return _shape; } set { _shape = value; } }

        public float Tension { get { return _parameters[0]; } set { _parameters[0] = value; } }
        public float Continuity { get { return _parameters[1]; } set { _parameters[1] = value; } }
        public float Bias { get { return _parameters[2]; } set { _parameters[2] = value; } }
        public float IncomingTangent { get { return _parameters[3]; } set { _parameters[3] = value; } }
        public float OutgoingTangent { get { return _parameters[4]; } set { _parameters[4] = value; } }

        public float IncomingTime { get { return _parameters[0]; } set { _parameters[0] = value; } }
        public float IncomingValue { get { return _parameters[1]; } set { _parameters[1] = value; } }
        public float OutgoingTime { get { return _parameters[2]; } set { _parameters[2] = value; } }
        public float OutgoingValue { get { return _parameters[3]; } set { _parameters[3] = value; } }

        public float[] Parameters { get { return _parameters; } }
      #endregion

        #region Constructeur
        public EnvelopeKey() { }

        public EnvelopeKey(float time, float value) 
        {
            this._time = time;
            this._value = value;
        }
        public EnvelopeKey(float time, float value, EnvelopeShape shape)
        {
            this._time = time;
            this._value = value;
            this._shape = shape;
        }
        public EnvelopeKey(float time, float value, EnvelopeShape shape, float[] parameters)
        {
            this._time = time;
            this._value = value;
            this._shape = shape;

            // Keeps the caller's array itself, so later writes to that array change this key.
            // Equals assumes at least five elements.
            this._parameters = parameters;
        }
#endregion

        #region IEquatable Membres

        /// <summary>
        /// Exact float comparison of time, value, shape and all five parameters.
        /// </summary>
        public bool Equals(EnvelopeKey other)
        {
            return other != null &&
                other._time == _time &&
                other._value == _value &&
                other._shape == _shape &&
                other._parameters[0] == _parameters[0] &&
                other._parameters[1] == _parameters[1] &&
                other._parameters[2] == _parameters[2] &&
                other._parameters[3] == _parameters[3] &&
                other._parameters[4] == _parameters[4];
        }

        #endregion

        #region IComparable Membres

        /// <summary>
        /// Orders by time alone. Two keys at the same time compare as 0 even when Equals reports
        /// them as different.
        /// </summary>
        public int CompareTo(EnvelopeKey other)
        {
            if (this._time == other._time)
            {
                return 0;
            }
            else if (this._time >= other._time)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        #endregion


    }
}
