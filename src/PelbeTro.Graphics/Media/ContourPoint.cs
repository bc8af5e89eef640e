/*
 * Stores a position, a normal vector and a fraction on mutable properties, and declares a
 * ContourEdge list type whose second constructor only presets the capacity.
 */
using System.Collections.Generic;
using System.Windows;

namespace PelbeTro.Graphics.Media {
	public class ContourPoint {
		private Point _position;
		private Vector _normal;
		private double _fraction;

		public Point Position {
			get {
				return _position;
			}
			set {
				_position = value;
			}
		}

		public Vector Normal {
			get {
				return _normal;
			}
			set {
				_normal = value;
			}
		}

		public double Fraction {
			get {
				return _fraction;
			}
			set {
				_fraction = value;
			}
		}

		/// <summary>
		/// Normal is not set here and stays the zero vector until assigned.
		/// </summary>
		public ContourPoint(Point position, double fraction) {
			this._position = position;
			this._fraction = fraction;
		}
	}

	public class ContourEdgeCollection : List<ContourEdge> {
		public ContourEdgeCollection() {
		}

		public ContourEdgeCollection(int capacity) : base(capacity) {
		}
	}
}
