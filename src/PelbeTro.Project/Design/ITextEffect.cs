/*
 * Disposable text effect that takes a geometry and rich text, has an Update step, and exposes a
 * Geometry.
 */
using System;
using System.Windows.Media;

using PelbeTro.Project.Design.Entities;

namespace PelbeTro.Design
{
    public interface ITextEffect : IDisposable
    {
        Geometry Geometry { get; }
        void SetGeometry(Geometry geometry);
        void SetRichText(RichText richText);
        void Update();
    }
}
