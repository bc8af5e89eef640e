/*
 * Undo action for rotating actors. All snapshot and restore work is inherited; only the display
 * name differs.
 */
using System.Windows;
using PelbeTro.Utilities;
using PelbeTro.Photos;

namespace PelbeTro.Project.Design.Animation.UndoActions
{
    public class AnimationRotateAction : AnimationPlacementAction
    {
        public AnimationRotateAction(Actor[] items) : base(items)
        {

        }

        public override string ToString()
        {
            return "AnimationRotate";
        }
    }
}
