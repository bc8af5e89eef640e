/*
 * Describes a clip as a geometry plus a ClipToBounds flag, with the comparison and deep copy that
 * Element uses when it compares or clones itself.
 */
using System;
using System.Windows.Media;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using System.Windows;
using System.Windows.Markup;

namespace PelbeTro.Project
{
    public class Clip
    {
        /// <summary>
        /// Defaults to the unit square from (0,0) to (1,1).
        /// </summary>
        private Geometry _geometry = new RectangleGeometry(new Rect(0, 0, 1, 1));
        private bool _cliptobounds;

        public bool ClipToBounds
        {
            get { return _cliptobounds; }
            set { _cliptobounds = value; }
        }

        public Geometry Geometry
        {
            get { return _geometry; }
            set { _geometry = value; }
        }


        public override bool Equals(object obj)
        {
            if (obj is Clip)
            {
                Clip clip = (Clip)obj;
                return (clip.ClipToBounds == ClipToBounds && clip._geometry.IsClose(_geometry));
            }

            // Anything that is not a Clip falls back to reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // ToString is not overridden, so it yields the type name and every Clip gets the same
            // hash, which never contradicts Equals.
            return ToString().GetHashCode();
        }

        public Clip Clone()
        {
            Clip result = new Clip();
            result._cliptobounds = this._cliptobounds;
            // Geometry.Clone copies the geometry, so changes to the copy's geometry leave the
            // original alone.
            result._geometry = this._geometry.Clone();
            return result;
        }
    }
}
