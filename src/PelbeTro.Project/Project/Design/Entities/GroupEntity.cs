using PelbeTro.Design;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// Entities grouped to be selected, moved and turned as one. The grouped entities are placed in
    /// the group's frame.
    /// </summary>
    public class GroupEntity : ContainerEntity
    {
        public GroupEntity()
        {
            UserName = StringTableHelper.GetString(typeof(GroupEntity), "group");
        }

        /// <summary>
        /// The grouped entities.
        /// </summary>
        public EntityCollection Group
        {
            get { return Children; }
        }
    }
}
