using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// A grid of M by N cells whose (M + 1) by (N + 1) corner points can be moved to bend what is
    /// drawn through it. A point of the unit square maps to the bent grid by Catmull-Rom
    /// interpolation of the corners; an unmoved grid maps the unit square onto its rectangle.
    /// </summary>
    public class WrapGrid
    {
        private Point[] _points = new Point[0];

        public WrapGrid()
        {
        }

        public WrapGrid(int m, int n, Rect rect)
        {
            M = m;
            N = n;
            _points = new Point[(m + 1) * (n + 1)];
            for (int j = 0; j <= n; j++)
            {
                for (int i = 0; i <= m; i++)
                {
                    _points[j * (m + 1) + i] = new Point(rect.X + rect.Width * i / m, rect.Y + rect.Height * j / n);
                }
            }
        }

        /// <summary>
        /// Number of cells across.
        /// </summary>
        public int M { get; set; }

        /// <summary>
        /// Number of cells down.
        /// </summary>
        public int N { get; set; }

        /// <summary>
        /// The corner points, row by row.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        /// <summary>
        /// The corner points as text ("x,y x,y ..."), the form the grid is saved in.
        /// </summary>
        public string PointsText
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (Point point in _points)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(point.X.ToString("R", CultureInfo.InvariantCulture));
                    builder.Append(',');
                    builder.Append(point.Y.ToString("R", CultureInfo.InvariantCulture));
                }
                return builder.ToString();
            }
            set
            {
                string[] pairs = (value ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Point[] points = new Point[pairs.Length];
                for (int i = 0; i < pairs.Length; i++)
                {
                    string[] xy = pairs[i].Split(',');
                    points[i] = new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
                }
                _points = points;
            }
        }

        /// <summary>
        /// Corner (i, j); corners outside the grid are extended in a straight line from the edge.
        /// </summary>
        private Point GetPoint(int i, int j)
        {
            if (i < 0)
            {
                return GetPoint(0, j) + (GetPoint(0, j) - GetPoint(1, j));
            }
            if (i > M)
            {
                return GetPoint(M, j) + (GetPoint(M, j) - GetPoint(M - 1, j));
            }
            if (j < 0)
            {
                return GetPoint(i, 0) + (GetPoint(i, 0) - GetPoint(i, 1));
            }
            if (j > N)
            {
                return GetPoint(i, N) + (GetPoint(i, N) - GetPoint(i, N - 1));
            }
            return _points[j * (M + 1) + i];
        }

        private static Point CatmullRom(Point p0, Point p1, Point p2, Point p3, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            return new Point(
                0.5 * (2 * p1.X + (p2.X - p0.X) * t + (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 + (3 * p1.X - p0.X - 3 * p2.X + p3.X) * t3),
                0.5 * (2 * p1.Y + (p2.Y - p0.Y) * t + (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 + (3 * p1.Y - p0.Y - 3 * p2.Y + p3.Y) * t3));
        }

        /// <summary>
        /// The point of the bent grid for (u, v) of the unit square.
        /// </summary>
        public Point GetPointCatmullRom(double u, double v)
        {
            double x = u * M;
            double y = v * N;
            int i = System.Math.Min(System.Math.Max((int)System.Math.Floor(x), 0), M - 1);
            int j = System.Math.Min(System.Math.Max((int)System.Math.Floor(y), 0), N - 1);
            double tx = x - i;
            double ty = y - j;

            Point[] rows = new Point[4];
            for (int k = 0; k < 4; k++)
            {
                int row = j - 1 + k;
                rows[k] = CatmullRom(GetPoint(i - 1, row), GetPoint(i, row), GetPoint(i + 1, row), GetPoint(i + 2, row), tx);
            }
            return CatmullRom(rows[0], rows[1], rows[2], rows[3], ty);
        }
    }
}
