/*
 * Undo action for scaling actors. All snapshot and restore work is inherited; only the display
 * name differs.
 */
using System.Windows;
using PelbeTro.Utilities;
using PelbeTro.Photos;

namespace PelbeTro.Project.Design.Animation.UndoActions
{
    public class AnimationScaleAction : AnimationPlacementAction
    {
        public AnimationScaleAction(Actor[] items) : base(items)
        {

        }
        
        public override string ToString()
        {
            return "AnimationScale";
        }
    }
}
