/*
 * Builds a two-triangle rectangle mesh centred on the origin in the z = 0 plane, sized only by the
 * aspect ratio of width and height.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace PelbeTro.Utilities.Helpers
{
	public static class Geometry3DHelper
	{
		public static MeshGeometry3D GetRectMesh(double width, double height)
		{
			MeshGeometry3D mesh = new MeshGeometry3D();

			var hor = 1.0;
			var ver = 1.0;

			// Triangles 0-1-2 and 0-2-3 share the diagonal from vertex 0 to vertex 2, and each
			// texture coordinate pairs by index with a position added below.
			mesh.TriangleIndices.Add(0);
			mesh.TriangleIndices.Add(1);
			mesh.TriangleIndices.Add(2);

			mesh.TriangleIndices.Add(0);
			mesh.TriangleIndices.Add(2);
			mesh.TriangleIndices.Add(3);

			mesh.TextureCoordinates.Add(new Point(1, 0));
			mesh.TextureCoordinates.Add(new Point(0, 0));
			mesh.TextureCoordinates.Add(new Point(0, 1));
			mesh.TextureCoordinates.Add(new Point(1, 1));

			// adjust to aspect ratio 
			if (width > height)
				hor = width*ver/height;
			else if (width < height)
				ver = height*hor/width;

			// define polygon
			mesh.Positions.Add(new Point3D(-hor, ver, 0));
			// The shorter side keeps half-length 1. Width 4 and height 2 give hor 2, so x spans
			// −2..2 and y spans −1..1.
			mesh.Positions.Add(new Point3D(hor, ver, 0));
			mesh.Positions.Add(new Point3D(hor, -ver, 0));
			mesh.Positions.Add(new Point3D(-hor, -ver, 0));

			return mesh;
		}
	}
}
