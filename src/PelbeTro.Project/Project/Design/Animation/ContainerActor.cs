/*
 * Builds an actor tree that mirrors an entity tree: container entities recurse into nested
 * container actors, any other entity becomes a plain actor, and each child is linked back through
 * RealParent.
 */
using PelbeTro.Design;

namespace PelbeTro.Project.Design.Animation
{
    public class ContainerActor : Actor
    {
        public ContainerActor(ContainerEntity entity)
            : base(entity)
        {
            foreach (PelbeTro.Design.Entity e in entity.Children)
            {
                Actor actor;
                if (e is ContainerEntity)
                {
                    actor = new ContainerActor((ContainerEntity)e);
                }
                else
                {
                    actor = new Actor(e);
                }
                actor.RealParent = this;
                Children.Add(actor);
            }
        }
    }
}
