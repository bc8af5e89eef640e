/*
 * Checks PelbeTro.Math: range limits and wrapping, IntMatrix products and element-wise operations,
 * and Bezier splitting and quadratic-to-cubic conversion. It also covers Envelope keyframe
 * sorting, interpolation, behaviours outside the keys, TCB tangents, modifiers and the XML round
 * trip. Expected values are worked by hand, and doubles are compared to 6 or 9 decimals.
 */
using System.Linq;
using PelbeTro.Math;
using Xunit;

namespace PelbeTro.Tests
{
    public class MathTests
    {
        [Fact]
        public void RangeContainsRespectsEachLimitType()
        {
            // The two-argument constructor includes both ends: 0 and 5 are inside, 5.1 is not.
            var closed = new DoubleRange(0, 5);
            Assert.True(closed.Contains(0));
            Assert.True(closed.Contains(5));
            Assert.False(closed.Contains(5.1));

            var halfOpen = new DoubleRange(0, RangeLimitType.Include, 5, RangeLimitType.Exclude);
            Assert.False(halfOpen.Contains(5));
            Assert.Equal("[0;5[", halfOpen.ToString());

            // RangeLimitType.None drops the lower limit, so -100 is inside while 6 is above the
            // included 5.
            var openMin = new IntRange(0, RangeLimitType.None, 5, RangeLimitType.Include);
            Assert.True(openMin.Contains(-100));
            Assert.False(openMin.Contains(6));
        }

        [Fact]
        public void DoubleRangeEvalWrapsIntoThePeriod()
        {
            // Wrapping into 0 to 360: 370 - 360 = 10, and -10 + 360 = 350 after one backward
            // cycle, counted as -1.
            Assert.Equal(10, MathHelper.Range(370, 0, 360), 6);
            Assert.Equal(350, MathHelper.Range(-10, 0, 360, out int cycles), 6);
            Assert.Equal(-1, cycles);
            // The period is 3 - 1 = 2, so 3.5 maps to 1.5.
            Assert.Equal(1.5, DoubleRange.Eval(3.5, 1, 3), 6);
        }

        [Fact]
        public void DotMultiplyIsTheMatrixProduct()
        {
            // a is 3 wide, 2 high: rows (1 2 3) and (4 5 6); b is 2 wide, 3 high.
            var a = new IntMatrix(3, 2);
            var b = new IntMatrix(2, 3);
            int v = 1;
            for (int y = 0; y < 2; y++) for (int x = 0; x < 3; x++) a[x, y] = v++;
            v = 7;
            for (int y = 0; y < 3; y++) for (int x = 0; x < 2; x++) b[x, y] = v++;

            var p = a.DotMultiply(b);
            Assert.Equal(2, p.Width);
            Assert.Equal(2, p.Height);
            // Row 0 is 1*7 + 2*9 + 3*11 = 58 and 1*8 + 2*10 + 3*12 = 64. The product is b's width
            // by a's height.
            Assert.Equal(new[] { 58, 64 }, p.Row(0));
            Assert.Equal(new[] { 139, 154 }, p.Row(1));

            var t = a.Transpose();
            Assert.Equal(new[] { 1, 4 }, t.Row(0));
        }

        [Fact]
        public void ElementWiseOperationsRejectOtherSizes()
        {
            var a = new IntMatrix(2, 2);
            a.Add(3);
            var b = new IntMatrix(2, 2);
            b.Add(2);
            a.Multiply(b);
            // Every cell is 3 * 2 = 6, and four cells sum to 24.
            Assert.Equal(24, a.Sum());
            Assert.Throws<System.ArgumentException>(() => a.Add(new IntMatrix(3, 2)));
        }

        /// <summary>
        /// Takes time, value pairs. Curves are set only after all keys are added, because keys are
        /// kept sorted rather than in the order they were added.
        /// </summary>
        private static Envelope Linear(params double[] timeValues)
        {
            var env = new Envelope("x");
            for (int i = 0; i < timeValues.Length; i += 2)
            {
                var key = env.AddKeyFrame(timeValues[i], timeValues[i + 1]);
            }
            foreach (var key in env.Keyframes) key.IncomingCurve = IncomingCurves.Linear;
            return env;
        }

        [Fact]
        public void EnvelopeKeepsKeysSortedAndInterpolates()
        {
            // Keys given at 10, 0 and 5 must come back ordered. 2.5 lies halfway from (0, 0) to
            // (5, 50), giving 25.
            var env = Linear(10, 100, 0, 0, 5, 50);
            Assert.Equal(new[] { 0.0, 5, 10 }, env.Keyframes.Select(k => k.Time));
            Assert.Equal(25, env.Evaluate(2.5), 6);
            Assert.Equal(100, env.Evaluate(10), 6);
            // Constant behaviours hold the end values outside the keys.
            Assert.Equal(0, env.Evaluate(-3), 6);
            Assert.Equal(100, env.Evaluate(20), 6);

            // Adding at an existing time replaces that key: the count stays 3, the value becomes
            // 60, and the key is found again within a small time tolerance.
            env.AddKeyFrame(5, 60);
            Assert.Equal(3, env.Keyframes.Count);
            Assert.True(env.TryGetKeyframe(5.00001, out KeyFrame found));
            Assert.Equal(60, found.Value);
        }

        [Fact]
        public void EnvelopeCycleBehaviours()
        {
            var env = Linear(10, 0, 20, 100);
            env.PostBehavior = Behavior.Repeat;
            // Keys span times 10 to 20 and values 0 to 100. Repeat maps 25 to 15, giving 50.
            // OffsetRepeat adds one value span of 100, giving 150.
            Assert.Equal(50, env.Evaluate(25), 6);

            env.PostBehavior = Behavior.OffsetRepeat;
            Assert.Equal(150, env.Evaluate(25), 6);

            env.PostBehavior = Behavior.Oscillate;
            // Oscillate mirrors 22 back to 18, giving 80. Before the start, 8 mirrors to 12,
            // giving 20.
            Assert.Equal(80, env.Evaluate(22), 6);

            env.PreBehavior = Behavior.Oscillate;
            Assert.Equal(20, env.Evaluate(8), 6);
        }

        [Fact]
        public void TcbContinuityOfTheRightKeyShapesItsIncomingTangent()
        {
            var env = new Envelope("x");
            env.AddKeyFrame(0, 0);
            env.AddKeyFrame(1, 1).Continuity = 0.5;
            env.AddKeyFrame(2, 3);
            // Outgoing tangent of the first key is 1; the incoming one of the second is
            // 0.5 * ((1 + c) * 2 + (1 - c) * 1) = 1.75, so at t = 0.5 the value is
            // 0.5 * 0 + 0.5 * 1 + 0.125 * 1 - 0.125 * 1.75.
            Assert.Equal(0.40625, env.Evaluate(0.5), 6);
        }

        [Fact]
        public void ModifiersAddAtKeyTimesAsBetweenThem()
        {
            var modifier = new Envelope("m");
            modifier.AddKeyFrame(0, 5);
            var env = Linear(0, 0, 10, 100);
            env.Modifiers.Add(modifier);
            // The modifier has one key, so it holds 5 everywhere and adds it between keys (50 + 5)
            // and at them (100 + 5, 0 + 5).
            Assert.Equal(55, env.Evaluate(5), 6);
            Assert.Equal(105, env.Evaluate(10), 6);
            Assert.Equal(5, env.Evaluate(0), 6);
        }

        [Fact]
        public void EnvelopeXmlRoundTrip()
        {
            var env = Linear(0, 1.5, 2, 3);
            env.PostBehavior = Behavior.Repeat;
            var doc = new System.Xml.XmlDocument();
            var element = doc.CreateElement("Envelope");
            doc.AppendChild(element);
            env.WriteToXml(element);

            var read = new Envelope();
            read.ReadFromXml(element);
            Assert.Equal("x", read.Title);
            Assert.Equal(Behavior.Repeat, read.PostBehavior);
            Assert.Equal(Behavior.Constant, read.PreBehavior);
            // PreBehavior was never set, so it reads back as Constant. Linear keys from 1.5 to 3
            // over times 0 to 2 give 2.25 at time 1.
            Assert.Equal(2.25, read.Evaluate(1), 6);
        }

        [Fact]
        public void BezierSplitPiecesFollowTheOriginalCurve()
        {
            // Start A (0,0), end B (3,3), controls D (3,0) and E (0,3), split at 0.3.
            double pos = 0.3;
            // Bezier takes start, first control, second control and end, as the x check below
            // shows with 0, 3, 0, 3. The left piece ends, and the right piece begins, at the split
            // point (cx, cy).
            MathHelper.BezierGetLeftPart(pos, 0, 0, 3, 3, 3, 0, 0, 3, out double xx, out double xy, out double rx, out double ry, out double cx, out double cy);
            MathHelper.BezierGetRightPart(pos, 0, 0, 3, 3, 3, 0, 0, 3, out double yx, out double yy, out double sx, out double sy, out double c2x, out double c2y);
            Assert.Equal(cx, c2x, 9);
            // Steps of 0.25 are exact in binary, so t reaches 1 and both ends of each piece are
            // checked.
            for (double t = 0; t <= 1; t += 0.25)
            {
                Assert.Equal(MathHelper.Bezier(0, 3, 0, 3, t * pos), MathHelper.Bezier(0, xx, rx, cx, t), 9);
                Assert.Equal(MathHelper.Bezier(0, 0, 3, 3, t * pos), MathHelper.Bezier(0, xy, ry, cy, t), 9);
                Assert.Equal(MathHelper.Bezier(0, 3, 0, 3, pos + t * (1 - pos)), MathHelper.Bezier(cx, sx, yx, 3, t), 9);
            }

            MathHelper.BezierQuadraticToCubic(0, 0, 3, 3, 6, 0, out double p1x, out double p1y, out double p2x, out double p2y, out double p3x, out double p3y);
            // Each cubic control lies two thirds of the way from an end to the quadratic control
            // (3, 3): from (0, 0) that gives (2, 2), and from (6, 0) it gives (4, 2).
            Assert.Equal(new[] { 2.0, 2, 4, 2, 6, 0 }, new[] { p1x, p1y, p2x, p2y, p3x, p3y });
        }
    }
}
