/*
 * Minimal IEntity and IRender implementation that only stores a position, rotation, width and
 * height. Render yields no visual and UpdateContent does nothing, while the sibling properties and
 * Geometry throw on any access, so code walking siblings or clipping entities must not reach an
 * instance of it.
 */
using System.Windows;
using System.Windows.Media;
using PelbeTro.Design;
using PelbeTro.Utilities;

namespace PelbeTro.Project
{
    internal class Empty : IEntity, IRender
    {
        private Point _position;
        private double _rotation;
        private double _width;
        private double _height;

        public Point Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public double Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                _rotation = value;
            }
        }

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        /// <summary>
        /// Always null; callers rendering through IRender must handle a missing visual.
        /// </summary>
        public Visual Render()
        {
            return null;
        }

        /// <summary>
        /// Throws on every read, as do PreviousSibling and NextSibling.
        /// </summary>
        public int SiblingCount
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }

        public IEntity PreviousSibling
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }

        public IEntity NextSibling
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Both getter and setter throw, so assigning a clip geometry fails with an exception.
        /// </summary>
        public Geometry Geometry
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Virtual no-op, so a derived class can supply its own content update.
        /// </summary>
        public virtual void UpdateContent()
        {

        }
    }
}
