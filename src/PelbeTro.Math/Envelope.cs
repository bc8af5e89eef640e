/*
 * Evaluates a one-dimensional animation curve built from keyframes kept in ascending time order,
 * where each segment takes its shape from the curve type of its right keyframe. Eval starts with
 * the summed outputs of the modifier envelopes. For times outside the key span it then applies the
 * pre or post behavior, which may add a held or extrapolated value, or wrap the time and set a
 * per-cycle offset. It then interpolates inside the span. Finally it appends the results of child
 * envelopes. AddKeyFrame keeps the order that TryGetKeyframe and Interpolate rely on, and
 * WriteToXml and ReadFromXml store keys with culture-invariant number text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.ComponentModel;


namespace PelbeTro.Math
{
    /// <summary>
    /// Curve made of its own keyframes, child envelopes evaluated after it, and modifier envelopes
    /// whose outputs are added to its value.
    /// </summary>
    public class Envelope : IEnvelope, ICloneable
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        private List<KeyFrame> _keyframes = new List<KeyFrame>();
        /// <summary>
        /// Child envelopes. Eval appends their result lists after this envelope's value, and
        /// GetSubKeyframe gathers their keys.
        /// </summary>
        private List<Envelope> _envelopes = new List<Envelope>();
        
        [DefaultValue(Behavior.Constant)]
        private Behavior _preBehavior = Behavior.Constant;
        [DefaultValue(Behavior.Constant)]
        private Behavior _postBehavior = Behavior.Constant;

        private string _title;
        /// <summary>
        /// Each entry is evaluated at the same time, and every value it returns is added to this
        /// envelope's result before keyframe interpolation.
        /// </summary>
        private IEnvelopeCollection _modifiers = new IEnvelopeCollection();

        private static System.ComponentModel.DoubleConverter s_doubleConverter;
        /// <summary>
        /// Created on first use and then shared by ParseDouble and ToString(double), so numbers are
        /// read and written with the invariant culture.
        /// </summary>
        private static System.ComponentModel.DoubleConverter DoubleConverter
        {
            get
            {
                if (s_doubleConverter == null)
                {
                    s_doubleConverter = new System.ComponentModel.DoubleConverter();
                }

                return s_doubleConverter;
            }
        }
        /// <summary>
        /// Parses invariant text first. If that throws, it retries once with every comma replaced
        /// by a dot, so text such as 1,5 is read as 1.5. A failure on the second attempt propagates
        /// to the caller.
        /// </summary>
        public static double ParseDouble(string s)
        {   
            try
            {   
                return ((double)(DoubleConverter.ConvertFromInvariantString(s)));
            }
            catch (Exception exception)
            {
                return ((double)(DoubleConverter.ConvertFromInvariantString(s.Replace(',', '.'))));
            }
        }
        /// <summary>
        /// Formats with the invariant culture, so WriteToXml output reads back through ParseDouble
        /// on any machine culture.
        /// </summary>
        public static string ToString(double value)
        {
            return DoubleConverter.ConvertToInvariantString(value);
        }
        
        public string Title { get { return _title; } set { _title = value; } }
        public List<KeyFrame> Keyframes { get { return _keyframes; } }
        public List<Envelope> Envelopes { get { return _envelopes; } }

        public Behavior PreBehavior { get { return _preBehavior; } set { _preBehavior = value; } }
        public Behavior PostBehavior { get { return _postBehavior; } set { _postBehavior = value; } }
        public IEnvelopeCollection Modifiers { get { return _modifiers; } set { _modifiers = value;} }

        /// <summary>
        /// Throws on an empty envelope. StartTime, EndTime, StartValue and EndValue check the count
        /// first and return 0 instead.
        /// </summary>
        public KeyFrame FirstKeyFrame
        {
            get 
            {
                if (_keyframes.Count == 0)
                    throw new Exception("Ther is no keyframe in this envelope.");
            
                return _keyframes[0];
            }
        }
        public KeyFrame LastKeyFrame
        {
            get 
            {
                if (_keyframes.Count == 0)
                    throw new Exception("Ther is no keyframe in this envelope.");

                return _keyframes[_keyframes.Count - 1];
            }
        }
        /// <summary>
        /// The key span runs from StartTime to EndTime. It is valid as a range only because the
        /// list is sorted, so the first and last keys hold the smallest and largest times.
        /// </summary>
        public double StartTime
        {
            get 
            {
                if (_keyframes.Count == 0)
                    return 0;
                else
                    return FirstKeyFrame.Time;
            }
        }
        public double EndTime
        {
            get 
            {
                if (_keyframes.Count == 0)
                    return 0;
                else
                    return LastKeyFrame.Time;
            }
        }
        public double StartValue
        {
            get 
            {
                if (_keyframes.Count == 0)
                    return 0;
                else
                    return FirstKeyFrame.Value;
            } 
        }
        public double EndValue
        {
            get 
            {
                if (_keyframes.Count == 0)
                    return 0;
                else
                    return LastKeyFrame.Value;
            }
        }

        public Envelope(string title)
        {
            _title = title;
        }
        public Envelope()
            : this("")
        {
        }

        /// <summary>
        /// Uses the title when it is non-empty, otherwise the default type name.
        /// </summary>
        public override string ToString()
        {
            if (_title.Length > 0)
                return _title;
            else
                return base.ToString();
        }

        /// <summary>
        /// Flattens depth-first: this envelope's keys, then each child's keys in turn. The list is
        /// new, but the KeyFrame objects are the stored ones.
        /// </summary>
        public List<KeyFrame> GetSubKeyframe()
        {
            List<KeyFrame> childsKeyframes = new List<KeyFrame>();
            childsKeyframes.AddRange(_keyframes);
            foreach (Envelope env in Envelopes)
            {
                childsKeyframes.AddRange(env.GetSubKeyframe());
            }
            return childsKeyframes;
        }
        /// <summary>
        /// Binary search over the time-sorted list. It finds a key whose time lies within 0.0001 of
        /// the requested time, so asking for 2.00005 finds a key at 2.0. An empty list returns
        /// false at once.
        /// </summary>
        public bool TryGetKeyframe(double time, out KeyFrame keyf)
        {
            int low = 0;
            int high = Keyframes.Count - 1;

            while (high >= low)
            {
                // Compute the mid position
                int mid = (low + high) / 2;

                // Compare the time to be found with the mid element
                if (System.Math.Abs(time - Keyframes[mid].Time) < 0.0001)
                {
                    keyf = Keyframes[mid];
                    return true;
                }
                // If the time to be found is before mid element
                if (time < Keyframes[mid].Time)
                {
                    high = mid-1;
                }
                else //time to be found is after mid element
                {
                    low = mid+1;
                }
            }
            keyf = null;
            return false;
        }

        public void AddKeyFrame(KeyFrame keyFrame)
        {
            AddKeyFrame(keyFrame, false);
        }
        /// <summary>
        /// Linear scan for the first key whose time is not earlier than the new one. It appends,
        /// replaces on an exact time match, or inserts before, which keeps the list sorted.
        /// </summary>
        public void AddKeyFrame(KeyFrame keyFrame, bool timeValueOnly)
        {
            int i = 0;
            for (; i < _keyframes.Count && _keyframes[i].Time < keyFrame.Time; i++) { }

            if (_keyframes.Count == i)                          // need to add at the end
            {
                _keyframes.Add(keyFrame);
            }
            else
            {
                // Only exact double equality counts as a duplicate. A time differing by any amount
                // is inserted as a separate key.
                if (_keyframes[i].Time == keyFrame.Time) // need to replace is equal
                {
                    // With timeValueOnly the stored object keeps its identity, curve type and
                    // parameters, and only takes over time and value. Otherwise the new object
                    // replaces it entirely.
                    if (timeValueOnly)
                    {
                        _keyframes[i].Time = keyFrame.Time;
                        _keyframes[i].Value = keyFrame.Value;
                    }
                    else
                    {
                        _keyframes[i] = keyFrame;
                    }
                }
                else                                                  // need to insert
                {
                    _keyframes.Insert(i, keyFrame);
                }
            }
        }
        /// <summary>
        /// Goes through the timeValueOnly path. On an exact time match, the returned object is
        /// therefore not the one held in the list; only its time and value were copied there.
        /// </summary>
        public KeyFrame AddKeyFrame(double time, double value)
        {
            KeyFrame keyFrame = new KeyFrame();
            keyFrame.Time = time;
            keyFrame.Value = value;
            AddKeyFrame(keyFrame,true);
            return keyFrame;
        }

        /// <summary>
        /// Evaluates a Bezier segment between two keys. It builds four time control points and four
        /// value control points, passes the time points, the query time and t0=0, t1=1 to
        /// MathHelper.Bezier2Time, then feeds the returned t into MathHelper.Bezier over the value
        /// points.
        /// </summary>
        private double Bezier2d(int key0, int key1, double time)
        {
            if (_keyframes.Count <= key0 || _keyframes.Count <= key1)
                throw new Exception("Ther is no keyframe at " + key0 + " or " + key1 + ".");
            
            KeyFrame start = _keyframes[key0];
            KeyFrame end = _keyframes[key1];
            double t0 = 0d;
            double t1 = 1d;
            double time1;
            // A start key of type Bezier supplies its own outgoing handle. Otherwise the second
            // time control point sits a third of the way along the segment; for keys at 0 and 3
            // that is 1.
            if (start.IncomingCurve == IncomingCurves.Bezier)
            {
                time1 = start.Time + start.OutgoingTime; 
            }
            else
            {
                time1 = start.Time + (end.Time - start.Time) / 3;
            }
           double t = MathHelper.Bezier2Time(start.Time, time1, end.Time + end.IncomingTime, end.Time, time, ref t0, ref t1);
           double value1;
           // The end side always uses the end key's IncomingTime and IncomingValue handle,
           // whatever the start key's type.
           if (start.IncomingCurve == IncomingCurves.Bezier)
           {
               value1 = start.Value + start.OutgoingValue;
           }
           else
           {
               value1 = start.Value + start.IncomingValue / 3;
           }
           return MathHelper.Bezier(start.Value, value1, end.IncomingValue + end.Value, end.Value, t);
        }

        /// <summary>
        /// Tangent leaving key0 toward key1, chosen by key0's curve type. Interpolate passes it to
        /// the Hermite weights, and ApplyPreBehavior divides it by the first segment's length to
        /// get a slope.
        /// </summary>
        public double Outgoing(int key0, int key1)
        {
            if (_keyframes.Count <= key0 || _keyframes.Count <= key1)
                throw new Exception("Ther is no keyframe at " + key0 + " or " + key1 + ".");
           
            KeyFrame start = _keyframes[key0];
            KeyFrame end = _keyframes[key1];
            double outgoing = 0;
            double tcbSplineC = 0;
            double tcbSplineD = 0;
            double tcbSplineE = 0;

            switch (start.IncomingCurve)
            {
                case IncomingCurves.TcbSpline:
                    // Kochanek-Bartels weights. With tension, continuity and bias all 0, both
                    // factors are 1. For keys at times 0, 1, 2 with values 0, 1, 3 and key0=1, the
                    // result is 0.5*(1*(1-0)+1*(3-1)) = 1.5.
                    tcbSplineC = (1 - start.Tension) * (1 + start.Continuity) * (1 + start.Bias);
                    tcbSplineD = (1 - start.Tension) * (1 - start.Continuity) * (1 - start.Bias);
                    tcbSplineE = end.Value - start.Value;
                    if (key0 != 0)
                    {
                        // Scales by this segment's share of the span from the previous key. It is
                        // used only when a previous key exists; the first key uses the one-sided
                        // form below.
                        double delta = (end.Time - start.Time) / (end.Time - _keyframes[key0 - 1].Time);
                        outgoing = delta * (tcbSplineC * (start.Value - _keyframes[key0 - 1].Value) + tcbSplineD * tcbSplineE);
                    }
                    else
                    {
                        outgoing = tcbSplineD * tcbSplineE;
                    }
                    break;
                case IncomingCurves.HermiteSpline:
                case IncomingCurves.BezierSpline:
                    // Stored tangent, scaled by the same segment-length ratio when key0 has a
                    // predecessor.
                    outgoing = start.OutgoingTangent;
                    if (key0 != 0)
                    {
                        outgoing *= (end.Time - start.Time) / (end.Time - _keyframes[key0 - 1].Time);
                    }
                    break;
                case IncomingCurves.Linear:
                    double linearE = end.Value - start.Value;
                    if (key0 != 0)
                    {
                        double linearDelta = (end.Time - start.Time) / (end.Time - _keyframes[key0 - 1].Time);
                        outgoing = linearDelta * ((start.Value - _keyframes[key0 - 1].Value) + linearE);
                    }
                    else
                    {
                        outgoing = linearE;
                    }
                    break;
                case IncomingCurves.Bezier:
                    // Converts the handle's value/time slope to a tangent over the segment length.
                    // For a handle of value 2 over time 1 on a 4-long segment, the tangent is 8.
                    outgoing = start.OutgoingValue * (end.Time - start.Time);
                    if (System.Math.Abs(start.OutgoingTime) > 0.00001)
                    {
                        outgoing /= start.OutgoingTime;
                    }
                    else
                    {
                        // A handle time of at most 0.00001 in magnitude is not divided by; the
                        // value is multiplied by 100000 instead, which gives a steep finite
                        // tangent.
                        outgoing *= 100000;
                    }
                    break;
                case IncomingCurves.Stepped:
                    outgoing = 0;
                    break;
            }
           return outgoing;
        }
        /// <summary>
        /// Tangent arriving at key1 from key0, chosen by key1's curve type. It mirrors Outgoing but
        /// looks at the next key after key1 instead of the key before key0.
        /// </summary>
        public double Incoming(int key0, int key1)
        {
            if (_keyframes.Count <= key0 || _keyframes.Count <= key1)
                throw new Exception("Ther is no keyframe at " + key0 + " or " + key1 + ".");

            KeyFrame start = _keyframes[key0];
            KeyFrame end = _keyframes[key1];
            double incoming = 0;
            double tcbSplineC = 0;
            double tcbSplineD = 0;
            double tcbSplineE = 0;

            switch (end.IncomingCurve)
            {
                case IncomingCurves.TcbSpline:
                    tcbSplineC = (1 - end.Tension) * (1 - end.Continuity) * (1 + end.Bias);
                    tcbSplineD = (1 - end.Tension) * (1 + end.Continuity) * (1 - end.Bias);
                    tcbSplineE = end.Value - start.Value;
                    if (key1 != _keyframes.Count - 1)
                    {
                        // For keys at times 0, 1, 2 with values 0, 1, 3, zero TCB parameters and
                        // key1=1, delta is 1/(2-0) = 0.5 and incoming is 0.5*((3-1)+(1-0)) = 1.5.
                        // The last key has no successor and uses the one-sided form.
                        double delta = (end.Time - start.Time) / (_keyframes[key1 + 1].Time - start.Time);
                        incoming = delta * (tcbSplineD * (_keyframes[key1 + 1].Value - end.Value) + tcbSplineC * tcbSplineE);
                    }
                    else
                    {
                        incoming = tcbSplineC * tcbSplineE;
                    }
                    break;
                case IncomingCurves.HermiteSpline:
                case IncomingCurves.BezierSpline:
                    incoming = end.IncomingTangent;
                    if (key1 != _keyframes.Count - 1)
                    {
                        incoming *= (end.Time - start.Time) / (_keyframes[key1 + 1].Time - start.Time);
                    }
                    break;
                case IncomingCurves.Linear:
                    double linearE = end.Value - start.Value;
                    if (key1 != _keyframes.Count - 1)
                    {
                        double linearDelta = (end.Time - start.Time) / (_keyframes[key1 + 1].Time - start.Time);
                        incoming = linearDelta * ((_keyframes[key1 + 1].Value - end.Value) + linearE);
                    }
                    else
                    {
                        incoming = linearE;
                    }
                    break;
                case IncomingCurves.Bezier:
                    incoming = end.IncomingValue * (end.Time - start.Time);
                    if (System.Math.Abs(end.IncomingTime) > 0.00001)
                    {
                        incoming /= end.IncomingTime;
                    }
                    else
                    {
                        incoming *= 100000;
                    }
                    break;
                case IncomingCurves.Stepped:
                    incoming = 0;
                    break;
            }

            return incoming;
        }

        /// <summary>
        /// Runs before any keyframe contribution. Each modifier may return several values (its own
        /// plus its children's), and all of them are summed into value.
        /// </summary>
        private void ApplyModifiers(ref double value, double time)
        {
            if (Modifiers != null)
            {
                foreach (IEnvelope env in Modifiers)
                {
                    List<double> evalList = env.Eval(time);
                    foreach (double evalValue in evalList)
                    {
                        double modValue = (double)evalValue;
                        value += modValue;
                    }
                }
            }
        }
        /// <summary>
        /// Acts only when time is before StartTime. Reset, Constant and Linear leave time
        /// unchanged, so Interpolate later adds nothing. Repeat, Oscillate and OffsetRepeat move
        /// time into the key span so Interpolate evaluates the curve there.
        /// </summary>
        private void ApplyPreBehavior(ref double value, ref double time, ref double offset)
        {
            if (time < StartTime)
            {
                int numCycles = 0;
                switch (PreBehavior)
                {
                    // Adds nothing, so the result is just the modifier sum.
                    case Behavior.Reset:
                        break;
                    case Behavior.Constant:
                        value += StartValue;
                        break;
                    case Behavior.Repeat:
                        time = MathHelper.Range(time, StartTime, EndTime);
                        break;
                    case Behavior.Oscillate:
                        time = MathHelper.Range(time, StartTime, EndTime, out numCycles);
                        // An odd cycle count mirrors the wrapped time. With keys from 0 to 10, a
                        // wrapped time of 3 becomes 7.
                        if (numCycles % 2 != 0) { time = EndTime - (time - StartTime); }
                        break;
                    case Behavior.OffsetRepeat:
                        time = MathHelper.Range(time, StartTime, EndTime, out numCycles);
                        // Shifts each repeat by the value change across the span. Two cycles of a
                        // curve going from 1 to 4 give an offset of 6, which Interpolate adds.
                        offset = numCycles * (EndValue - StartValue);
                        break;
                    case Behavior.Linear:
                        // Extends the first segment's outgoing tangent as a straight line. For
                        // keys (0,0) and (2,4) with a Linear first key, Outgoing gives 4, the
                        // slope is 4/2 = 2, and time -1 yields -2. It needs two keys, which Eval
                        // guarantees.
                        double beginSlope = Outgoing(0, 1) / (_keyframes[1].Time - StartTime);
                        value += beginSlope * (time - StartTime) + StartValue;
                        break;
                }
            }
        }
        /// <summary>
        /// Runs after ApplyPreBehavior. A time already wrapped into the span by the pre behavior is
        /// no longer past EndTime, so the post behavior does not fire as well.
        /// </summary>
        private void ApplyPostBehavior(ref double value, ref double time, ref double offset)
        {
            if (time > EndTime)
            {
                int numCycles = 0;
                switch (PostBehavior)
                {
                    case Behavior.Reset:
                        break;
                    case Behavior.Constant:
                        value += EndValue;
                        break;
                    case Behavior.Repeat:
                        time = MathHelper.Range(time, StartTime, EndTime);
                        break;
                    case Behavior.Oscillate:
                        time = MathHelper.Range(time, StartTime, EndTime, out numCycles);
                        if (numCycles % 2 != 0) { time = EndTime - (time - StartTime); }
                        break;
                    case Behavior.OffsetRepeat:
                        time = MathHelper.Range(time, StartTime, EndTime, out numCycles);
                        offset = numCycles * (EndValue - StartValue);
                        break;
                    case Behavior.Linear:
                        // Slope of the last segment: the incoming tangent at the last key divided
                        // by that segment's length.
                        double endSlope = Incoming(_keyframes.Count - 2, _keyframes.Count - 1) / (EndTime - _keyframes[_keyframes.Count - 2].Time);
                        value += endSlope * (time - EndTime) + EndValue;
                        break;
                }
            }
        }
        /// <summary>
        /// Adds the curve value at time, plus the cycle offset, only when time lies within the key
        /// span. Eval calls it only with at least two keys.
        /// </summary>
        private void Interpolate(ref double value, double time, double offset)
        {
            if (time >= StartTime && time <= EndTime)
            {
                int left = 0;
                int right = 0;
                // Advances until the next key is not earlier than time. Since time is at most
                // EndTime and the list is sorted, the scan stops by Count-2, so right stays in
                // range.
                while (left < _keyframes.Count && time > _keyframes[left + 1].Time)
                {
                    left++;
                }
                right = left + 1;
                if (_keyframes.Count <= left || _keyframes.Count <= right)
                    throw new Exception("Ther is no keyframe at " + left + " or " + right + ".");
               
                KeyFrame l = _keyframes[left];
                KeyFrame r = _keyframes[right];
                // Exact hits on either bounding key return that key's value plus offset, without
                // evaluating the segment curve.
                if (time == l.Time)
                {
                    value += l.Value + offset;
                }
                else if (time == r.Time)
                {
                    value += r.Value + offset;
                }
                else
                {
                    double t = 0;      // T component for parametric curves
                    // The right key's type shapes the segment. HermiteSpline and BezierSpline
                    // share the TCB path, which takes its tangents from Outgoing and Incoming.
                    switch (_keyframes[right].IncomingCurve)
                    {
                        case IncomingCurves.TcbSpline:
                        case IncomingCurves.HermiteSpline:
                        case IncomingCurves.BezierSpline:
                            double incoming = Incoming(left, right);
                            double outgoing = Outgoing(left, right);

                            // Normalized position within the segment. For keys at 2 and 6 and time
                            // 3, t is 0.25.
                            t = (time - l.Time) / (r.Time - l.Time);
                            double h1;
                            double h2;
                            double h3;
                            double h4;
                            MathHelper.Hermite(t, out h1, out h2, out h3, out h4);
                            value += ((h1 * l.Value) + (h2 * r.Value) + (h3 * outgoing) + (h4 * incoming) + offset);
                            break;
                        case IncomingCurves.Linear:
                            t = (time - l.Time) / (r.Time - l.Time);
                            value +=  MathHelper.Lerp(l.Value, r.Value, t) + offset;
                            break;
                        // Holds the left key's value until the right key's exact time, where the
                        // equality check above returns the right value.
                        case IncomingCurves.Stepped:
                            value += l.Value + offset;
                            break;
                        case IncomingCurves.Bezier:
                            value += Bezier2d(left, right, time) + offset;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// First element is this envelope's value, or NaN when it has no keys. After it come the
        /// values of every child envelope, depth-first.
        /// </summary>
        public List<double> Eval(double time)
        {
            List<double> result = new List<double>();
            double value = double.NaN;
            if (_keyframes.Count > 0)
            {
                value = 0f;
                double offset = 0f;            // how much we offset each cycle (OffsetRepeat only)

                // Modifiers contribute even when the time is outside the key span or the behavior
                // is Reset.
                ApplyModifiers(ref value, time);

                // If only one keyframe, then we're done. Otherwise, we have to check the 
                // boundaries of the curve for cycle and extrapolation behavior
                if (_keyframes.Count == 1) { value += _keyframes[0].Value; }
                else if (_keyframes.Count > 1)
                {
                    // Pre behavior must come first. Both may rewrite the local time, and
                    // Interpolate then reads the rewritten time and offset.
                    ApplyPreBehavior(ref value, ref time, ref offset);
                    ApplyPostBehavior(ref value, ref time, ref offset);
                    Interpolate(ref value, time, offset);
                }
            }
            // With no keyframes the NaN is still added, so index 0 always exists and Evaluate
            // cannot fail on an empty envelope.
            result.Add(value);
            foreach (Envelope env in Envelopes)
            {
                // Children receive the time as possibly rewritten by this envelope's pre or post
                // behavior, not the caller's original time.
                result.AddRange(env.Eval(time));
            }
            return result;
        }
        /// <summary>
        /// Returns only this envelope's own value and discards the child results.
        /// </summary>
        public double Evaluate(double time)
        {
            return Eval(time)[0];
        }

        /// <summary>
        /// Writes attributes onto the given element and appends one Keys child with one Key per
        /// keyframe in list order.
        /// </summary>
        public void WriteToXml(XmlElement element)
        {
           XmlDocument doc = element.OwnerDocument;
            
            // Attributes equal to their read-side defaults are left out: an empty name, Constant
            // behaviors, and zero time or value.
            if (Title != "")
            {
               element.SetAttribute("Name", Title);
            }
            
            if (PreBehavior != Behavior.Constant)
            {
               element.SetAttribute("PreBehavior", PreBehavior.ToString());
            }

            if (PostBehavior != Behavior.Constant)
            {
               element.SetAttribute("PostBehavior", PostBehavior.ToString());
            }
            
            XmlElement keyframesElement = doc.CreateElement("Keys");
            foreach (KeyFrame keyframe in Keyframes)
            {
                XmlElement keyElt = doc.CreateElement("Key");
                if (keyframe.Time != 0)
                {
                    keyElt.SetAttribute("Time", ToString(keyframe.Time));
                }
                if (keyframe.Value != 0)
                {
                    keyElt.SetAttribute("Value", ToString(keyframe.Value));
                }
                // TcbSpline is the default curve of a new KeyFrame, so it is only written when the
                // curve differs.
                if (keyframe.IncomingCurve != IncomingCurves.TcbSpline)
                {
                    keyElt.SetAttribute("Shape", keyframe.IncomingCurve.ToString());
                }
                // All five parameter slots are always written as space-separated invariant
                // numbers, whichever curve type uses them.
                keyElt.SetAttribute("Params", string.Format("{0} {1} {2} {3} {4}", ToString(keyframe.Parameters[0]), ToString(keyframe.Parameters[1]), ToString(keyframe.Parameters[2]), ToString(keyframe.Parameters[3]), ToString(keyframe.Parameters[4])));
                keyframesElement.AppendChild(keyElt);
            }
            element.AppendChild(keyframesElement);
        }
        /// <summary>
        /// Replaces the title, behaviors and keyframes with what the element holds. Missing
        /// attributes reset to the defaults that WriteToXml omits. Child envelopes and modifiers
        /// are left untouched.
        /// </summary>
        public void ReadFromXml(XmlElement element)
        {
            Keyframes.Clear();
            if (element.HasAttribute("Name"))
            {
                Title = element.GetAttribute("Name");
            }
            else
            {
                Title = "";
            }
            if (element.HasAttribute("PreBehavior"))
            {
                    PreBehavior = (Behavior)Enum.Parse(typeof(Behavior), element.GetAttribute("PreBehavior"));
            }
            else
            {
                PreBehavior = Behavior.Constant;
            }
            if (element.HasAttribute("PostBehavior"))
            {
                PostBehavior = (Behavior)Enum.Parse(typeof(Behavior), element.GetAttribute("PostBehavior"));
            }
            else
            {
                PostBehavior = Behavior.Constant;
            }

            // Only children named Keys are read. Each of their element children becomes one
            // keyframe.
            foreach (XmlElement child in element.ChildNodes)
            {
                if (child.Name == "Keys")
                {
                    foreach (XmlElement node in child.ChildNodes)
                    {
                        KeyFrame keyframe = new KeyFrame();

                        if (node.HasAttribute("Time"))
                        {
                            keyframe.Time = ParseDouble(node.GetAttribute("Time"));
                        }
                        if (node.HasAttribute("Value"))
                        {
                            keyframe.Value = ParseDouble(node.GetAttribute("Value"));
                        }
                        if (node.HasAttribute("Shape"))
                        {
                            keyframe.IncomingCurve = (IncomingCurves)Enum.Parse(typeof(IncomingCurves), node.GetAttribute("Shape"));
                        }
                        // Expects at least five space-separated numbers. Any beyond the fifth are
                        // ignored.
                        if (node.HasAttribute("Params"))
                        {
                            string[] strParams = node.GetAttribute("Params").Split(' ');
                            keyframe.Parameters[0] = ParseDouble(strParams[0]);
                            keyframe.Parameters[1] = ParseDouble(strParams[1]);
                            keyframe.Parameters[2] = ParseDouble(strParams[2]);
                            keyframe.Parameters[3] = ParseDouble(strParams[3]);
                            keyframe.Parameters[4] = ParseDouble(strParams[4]);
                        }

                        // Appended in document order without going through AddKeyFrame, so the
                        // file must already list keys by ascending time for evaluation to work.
                        Keyframes.Add(keyframe);
                    }
                }
            }
        }

        #region ICloneable Membres

        /// <summary>
        /// The copy gets the title, behaviors and a new key list. Child envelopes and modifiers
        /// start fresh, as a new Envelope has them.
        /// </summary>
        public object Clone()
        {
            Envelope env = new Envelope(_title);
            // The list is new, but it holds the same KeyFrame objects, so editing a key through
            // either envelope changes both.
            env._keyframes = new List<KeyFrame>(_keyframes);
            env._preBehavior = _preBehavior;
            env._postBehavior = _postBehavior;
            return env;
        }

        #endregion
    }
}
