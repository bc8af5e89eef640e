using PelbeTro.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.UndoActions
{
    /// <summary>
    /// Undo entry for grouping entities into a group or ungrouping them. It is registered just
    /// before the change is made, so the first Commit takes the change back; each Commit swaps.
    /// </summary>
    public class GroupAction : UndoAction
    {
        private GroupEntity _group;
        private ContainerEntity _container;
        private bool _grouped;

        /// <summary>
        /// group tells whether the change made is a grouping (true) or an ungrouping (false).
        /// </summary>
        public GroupAction(Entity[] entities, GroupEntity group, bool grouping, string name)
            : base(entities, name)
        {
            _group = group;
            _grouped = grouping;
            _container = (grouping ? entities[0].Parent : group.Parent) as ContainerEntity;
        }

        public override bool CanMerge(UndoAction previousAction)
        {
            return false;
        }

        public override void Commit()
        {
            if (_grouped)
            {
                // Back into the container, keeping where each entity stands on the page.
                foreach (Entity entity in _items)
                {
                    entity.Position = _group.Transform.Transform(entity.Position);
                    entity.Rotation = entity.Rotation + _group.Rotation;
                    _group.Group.Remove(entity);
                    _container.Children.Add(entity);
                }
                _container.Children.Remove(_group);
            }
            else
            {
                _container.Children.Add(_group);
                foreach (Entity entity in _items)
                {
                    entity.Rotation -= _group.Rotation;
                    entity.Position = _group.Transform.Inverse.Transform(entity.Position);
                    _container.Children.Remove(entity);
                    _group.Group.Add(entity);
                }
            }
            _grouped = !_grouped;
        }
    }
}
