using System.Windows.Media;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.UndoActions
{
	/// <summary>
	/// Action on edit path
	/// </summary>
	public class PathEditAction : UndoAction
	{
		/// <summary>
		/// Holds one geometry per item, in the same order as the items. Each commit swaps these
		/// with the live geometries.
		/// </summary>
		public PathGeometry[] _geometries;

		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="entities">Entities</param>
		/// <param name="name">Name</param>
		public PathEditAction(object[] entities, string name)
			: base(entities)
		{
            Name = name;
            _geometries = new PathGeometry[_items.Length];
            for (int i = 0; i < _items.Length; i++)
            {
                // A snapshot is taken of each path's geometry at the time the action is created.
                // Items that are not paths make the cast throw.
                _geometries[i] = ((Path)_items[i]).PathGeometry.CloneCurrentValue();
            }
		}

		/// <summary>
		/// Determines whether two consequtive actions can be merged into one action.
		/// </summary>
		/// <param name="previousAction">The  previous action.</param>
		/// <returns><b>true</b> if it is a merge; otherwise, <b>false</b> if they are to remain distinct.</returns>
		public override bool CanMerge(UndoAction previousAction)
		{
			// Path edits always stay separate undo steps.
			return false;
		}

		/// <summary>
		/// Swaps the stored geometries with the current geometries of the paths.
		/// </summary>
		public override void Commit()
		{
			// Swapping makes Commit its own inverse: calling it again puts back the geometries
			// that were there before.
			for (int i = 0; i < _items.Length; i++)
			{
				Path path = (Path)_items[i];
				PathGeometry geo = path.PathGeometry;
				path.PathGeometry = _geometries[i];
				_geometries[i] = geo;
			}
		}
	}
}
