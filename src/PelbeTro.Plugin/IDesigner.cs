/*
 * Surface on which content is placed at a point: a metafile given by file name, a geometry (whose
 * created entity is returned), a container entity, or a photo.
 */
using PelbeTro.Design;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Plugin
{
	public interface IDesigner
	{
		void AddMetafileAt(string fileName, Point start);

		IEntity AddGeometryAt(Geometry geometry, Point point);

		void AddContainerEntityAt(IEntity containerEntity, Point start);

        void AddPhotoAt(IPhoto photo, Point point);
	}
}
