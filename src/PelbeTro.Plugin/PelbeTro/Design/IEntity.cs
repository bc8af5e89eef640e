/*
 * Design entity contract that extends IRender with geometry, position, rotation, size and an
 * UpdateContent call.
 */
using System.Windows;
using System.Windows.Media;
using PelbeTro.Utilities;

namespace PelbeTro.Design
{
    public interface IEntity : IRender
    {
        Geometry Geometry { get; set; }
        Point Position { get; set; }
        double Rotation { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        void UpdateContent();
    }
}
