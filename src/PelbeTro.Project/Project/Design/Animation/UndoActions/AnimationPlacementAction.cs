/*
 * Undo/redo action that snapshots the envelopes of a set of actors when it is constructed, then
 * swaps those snapshots with the actors' live state on each Commit. Commit saves the current state
 * before it applies the stored one, so repeated calls alternate between the two states and serve
 * both undo and redo.
 */
using System.Collections.Generic;
using System.Windows;
using PelbeTro.Utilities;
using PelbeTro.Photos;

namespace PelbeTro.Project.Design.Animation.UndoActions
{   
    public class AnimationPlacementAction : UndoAction
    {
        private List<AnimationPlacement> _placements;

        public AnimationPlacementAction(object[] items) : base(items)
        {
            _placements = new List<AnimationPlacement>(items.Length);

            foreach (Actor actor in items)
            {
                _placements.Add(new AnimationPlacement(actor));
            }
        }

        public override void Commit()
        {
            int i = 0;

            // Items must be Actors in the same order as at construction, because the index i ties
            // each actor to its own snapshot.
            foreach (Actor actor in (object[])_items)
            {
                // Save the current placement

                AnimationPlacement placement = new AnimationPlacement(actor);

                // Apply placement                

                actor.envPosX.ReadFromXml(_placements[i].EnvPosX);
                actor.envPosY.ReadFromXml(_placements[i].EnvPosY);
                actor.envRotB.ReadFromXml(_placements[i].EnvRotB);
                actor.envScaX.ReadFromXml(_placements[i].EnvScaX);
                actor.envScaY.ReadFromXml(_placements[i].EnvScaY);
                actor.envOpacity.ReadFromXml(_placements[i].EnvOpacity);

                // Save placement for next undo/redo

                _placements[i] = placement;

                i++;
            }

            // The animation is refreshed once, after all actors have changed.
            Animation.Current.Update();
        }
    }
}
