/*
 * Holds the per-figure anchoring data that controls how a template figure is fitted along a path
 * of a given length. A whole figure may be placed by a start or end fraction, tiled between two
 * repeat handles, or have single points pinned through AnchorPoint entries keyed by point index.
 * TransformPoint maps one point into path space. Read and Write share one binary layout that
 * stores every double as a 4-byte float, so both must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Graphics.Media
{
    public struct AnchorPoint
    {
        public AnchorPoint(double anchorToStart, double anchorToEnd)
        {
            _anchorToStart = anchorToStart;
            _anchorToEnd = anchorToEnd;
        }

        private Double _anchorToStart;
        public Double AnchorToStart
        {
            get { return _anchorToStart; }
            set { _anchorToStart = value; }
        }

        private Double _anchorToEnd;
        public Double AnchorToEnd
        {
            get { return _anchorToEnd; }
            set { _anchorToEnd = value; }
        }

        /// <summary>
        /// NaN in both fields marks an unanchored point, which TransformPoint stretches in
        /// proportion to the path length.
        /// </summary>
        public static AnchorPoint Identity
        {
            get { return new AnchorPoint(Double.NaN, Double.NaN); }
        }
    }

    public struct RepeatHandle
    {
        private double _position;
        public double Position
        {
            get { return _position; }
            set { _position = value; }
        }
    }

    public class AnchorFigure
    {
        /// <summary>
        /// NaN means unset. Where both are set, TransformPoint and SkeletalStroke.AnchorFigure test
        /// AnchorToStart first, so it wins.
        /// </summary>
        private Double _anchorToStart = Double.NaN;
        // indicates if the anchor should be anchored at the start or the end of the layer
        public Double AnchorToStart { get { return _anchorToStart; } set { _anchorToStart = value; } }

        private Double _anchorToEnd = Double.NaN;
        public Double AnchorToEnd { get { return _anchorToEnd; } set { _anchorToEnd = value; } }

        public bool IsRepeating { get; set; }

        /// <summary>
        /// X positions that bound the span RepeatFigure tiles. In the binary stream they are
        /// fractions of the geometry bounds, converted by SkeletalStroke.Load and Save.
        /// </summary>
        private Double _startRepeatHandle = Double.NaN;
        public Double StartRepeatHandle { get { return _startRepeatHandle; } set { _startRepeatHandle = value; } }
        private Double _endRepeatHandle = Double.NaN;
        public Double EndRepeatHandle { get { return _endRepeatHandle; } set { _endRepeatHandle = value; } }

        /// <summary>
        /// Keys are point indices in the order SkeletalStroke.AnchorFigureNodes walks a figure,
        /// with StartPoint as 0. SortedList makes Write emit entries in ascending key order.
        /// </summary>
        private SortedList<int, AnchorPoint> _anchorPoints = new SortedList<int, AnchorPoint>();
        public SortedList<int, AnchorPoint> AnchorPoints { get { return _anchorPoints; } set { _anchorPoints = value; } }

        public bool HasPointInfo
        {
            // SkeletalStroke.TransformFigure uses this to choose node-by-node anchoring over
            // whole-figure placement.
            get { return AnchorPoints.Count > 0; }
        }

        /// <summary>
        /// On a miss this returns false, and pntInfo is a default AnchorPoint with both fields 0,
        /// not the NaN of Identity.
        /// </summary>
        public bool GetPointInfo(int pntID, out AnchorPoint pntInfo)
        {
            return AnchorPoints.TryGetValue(pntID, out pntInfo);
        }

        /// <summary>
        /// Example with box X=10, Width=100, point x=30 and length=400: the shifted x is 20. A
        /// start anchor of 0 gives 20, an end anchor of 1 gives 20+400-100=320, and no anchor gives
        /// 20*400/100=80. A pntID with no entry leaves both anchors NaN and takes the stretched
        /// branch.
        /// </summary>
        public Point TransformPoint(int pntID, Point point, Double length, Rect strokeDefinitionBox)
        {
            Double startAnchor = double.NaN;
            Double endAnchor = double.NaN;

            // Moves the point into box-relative coordinates. Y is only shifted, never scaled by
            // length.
            point.X -= strokeDefinitionBox.X;
            point.Y -= strokeDefinitionBox.Y;

            AnchorPoint pnt;
            if (AnchorPoints.TryGetValue(pntID, out pnt))
            {
                startAnchor = pnt.AnchorToStart;
                endAnchor = pnt.AnchorToEnd;
            }

            // The start anchor is checked before the end anchor, so a point carrying both behaves
            // as start-anchored.
            if (!Double.IsNaN(startAnchor))
                return new Point(point.X + startAnchor * length, point.Y);
            else if (!Double.IsNaN(endAnchor))
                return new Point(point.X + endAnchor * length - strokeDefinitionBox.Width, point.Y);
            else
                return new Point(point.X * length / strokeDefinitionBox.Width, point.Y);
        }

        /// <summary>
        /// Must mirror Write field for field. Floats widen to double on the way in. AnchorPoints is
        /// replaced by a list presized to the stored count, and a repeated index in the stream
        /// makes Add throw.
        /// </summary>
        public void Read(System.IO.BinaryReader reader)
        {
            this.AnchorToStart = reader.ReadSingle();
            this.AnchorToEnd = reader.ReadSingle();
            this.IsRepeating = reader.ReadBoolean();
            this.StartRepeatHandle = reader.ReadSingle();
            this.EndRepeatHandle = reader.ReadSingle();
            int anchorPointCount = reader.ReadInt32();
            this.AnchorPoints = new SortedList<Int32, AnchorPoint>(anchorPointCount);
            for (int count = 0; count < anchorPointCount; ++count)
            {
                int pointIdx = reader.ReadInt32();
                double startAnchorPnt = reader.ReadSingle();
                double endAnchorPnt = reader.ReadSingle();
                AnchorPoints.Add(pointIdx, new AnchorPoint(startAnchorPnt, endAnchorPnt));
            }
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            // The cast to float can change values slightly across a Write/Read round trip. NaN
            // survives the cast.
            writer.Write((float)AnchorToStart);
            writer.Write((float)AnchorToEnd);
            writer.Write(IsRepeating);
            writer.Write((float)StartRepeatHandle);
            writer.Write((float)EndRepeatHandle);
            // The count comes before the entries so that Read knows how many index/start/end
            // triples follow.
            writer.Write(AnchorPoints.Count);
            foreach (var pntInfo in AnchorPoints)
            {
                writer.Write(pntInfo.Key);
                writer.Write((float)pntInfo.Value.AnchorToStart);
                writer.Write((float)pntInfo.Value.AnchorToEnd);
            }
        }
    }
}
