using System;
using System.Windows;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Project;
using PelbeTro.Plugin;
using PelbeTro.Project.Design;
using PelbeTro.Design;

namespace PelbeTro.Plugin.Plugins
{
	/// <summary>
	/// stretches the selected entity to fill the active container.
	/// </summary>
	[EditPlugin(Name = "ObjectPositioningToolName",
            Author = "Sample Author",
            Category = "Positioning",
            Version = "1.1.2.0",
			ToolTip = "ObjectPositioningToolToolTip",
			ZIndex = 0,
            Icon = "stretchIcon")]
	public class ObjectPositioningTool: DependencyObject, IDataEditPlugin{

        public static bool CanExecute()
        {
            // only proceeds if there is one item selected
            return Scene.Current != null && Scene.Current.SelectedItems.Count == 1;
        }

		/// <summary>
		/// activates the plugin.
		/// </summary>
		public void Activate(DependencyObject d){
			
			Entity entity = d as Entity;
			
			// Registered before any size or position change so the undo entry is taken from the
			// entity's state before stretching.
			Scene.Current.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.PlacementAction(new Entity[] { entity }, StringTableHelper.GetString(typeof(ObjectPositioningTool), "ObjectPositioningToolName")));
			
			double x = 0;
			double y = 0;
			double cw = Scene.Current.ActiveContainer.Width;
			double ch = Scene.Current.ActiveContainer.Height;
			
		    
		    if (entity.Rotation % 180 == 0) {
		        entity.Width = cw;
		        entity.Height = ch;
		        // Position is set to the container's midpoint, so it is treated as the entity's
		        // center.
		        entity.Position = new Point(x + cw * 0.5, y + ch * 0.5);
		        SelectionAdorner.Current.UpdateSelectedItems();
		        return;
		    }
		    else if (entity.Rotation % 90 == 0) {
		        // At 90 or 270 degrees the local width is drawn vertically, so container height
		        // goes to Width.
		        entity.Width = ch;
		        entity.Height = cw;
		        entity.Position = new Point(x + cw * 0.5, y + ch * 0.5);
		        SelectionAdorner.Current.UpdateSelectedItems();
		        return;
		    }
		    
		    
			// determine the ratio of container and the visual geometry entry of the entity.
			double eAspectRatio = entity.VisualGeometry.Bounds.Width / entity.VisualGeometry.Bounds.Height;
			// A zero Height gives an infinite or NaN ratio here, which then decides the swap
			// below.
			double oAspectRatio = entity.Width / entity.Height;
			double cAspectRatio = cw / ch;
			
			double mcw = cw;
			double mch = ch;

			// adjust the aspect ratio since the drawing is rotated.
			if ((eAspectRatio < 1 && oAspectRatio > 1 && oAspectRatio > cAspectRatio) || 
			    (eAspectRatio > 1 && oAspectRatio < 1 && oAspectRatio < cAspectRatio)) {
			    
			    // The targets are swapped so the trial copy's width is grown against the container
			    // height and its height against the container width.
			    mcw = ch;
			    mch = cw;
			}

			// Growing a clone keeps the real entity unchanged until the final size is known.
			Entity temp = (Entity)entity.Clone();
			
			// start small
			temp.Width = System.Math.Min(entity.Width, mcw * 0.5);
			temp.Height = System.Math.Min(entity.Height, mch * 0.5);

			// A zero width (a straight line) stays zero while the height grows by 1.
			double wStep = temp.Width > 0 ? 1 : 0;
			double hStep = temp.Width > 0 ? temp.Height / temp.Width : 1;

			// Grows one unit at a time until either drawn dimension reaches its target, so the
			// result touches one edge and may fall short on the other. Each step adds 1 to width
			// and a matching amount to height, so the starting proportions are kept.
			while (temp.VisualGeometry.Bounds.Width < mcw && 
			       temp.VisualGeometry.Bounds.Height < mch) {
				 
				temp.Width += wStep;
				temp.Height += hStep;
			}

			// move it to the center of the container
			entity.Width = temp.Width;
			entity.Height = temp.Height;
			entity.Position = new Point(x + cw * 0.5, y + ch * 0.5);

			SelectionAdorner.Current.UpdateSelectedItems();
		}
	}
}
