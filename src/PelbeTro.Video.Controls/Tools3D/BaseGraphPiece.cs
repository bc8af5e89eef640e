/*
 * Base for a 3D graph piece that pairs a key with a value and keeps a numeric copy of the value
 * for subclasses. Subclasses supply the model through Geometry and build it in Generate.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Tools3D
{
    public abstract class BaseGraphPiece
    {
        protected BaseGraphPiece(object key, object value)
        {
            _Key = key;
            _Value = value;
            try
            {
                _DVal = Convert.ToDouble(_Value);
            }
            catch { _DVal = 0.0; }
        }

        public abstract GeometryModel3D Geometry { get; }

        protected internal abstract void Generate();

        private object _Key;
        public object Key
        {
            get { return _Key; }
        }

        private object _Value;
        public object Value
        {
            get { return _Value; }
            // Setting the value recomputes DVal, so the two stay in sync.
            protected set 
            { 
                _Value = value;
                try
                {
                    _DVal = Convert.ToDouble(_Value);
                }
                catch { _DVal = 0.0; }
            }
        }

        private double _DVal = 0.0;
        protected internal double DVal { get { return _DVal; } }
    }
}
