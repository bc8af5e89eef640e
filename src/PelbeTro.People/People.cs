using PelbeTro.Databases;
using PelbeTro.Utilities;
using System.Collections.Generic;

namespace PelbeTro.People
{
    /// <summary>
    /// This <see langword="class"/> holds a list of <see cref="Person"/> entities and the currently selected one.
    /// </summary>
    public class People
    {
        /// <summary>
        /// Currently selected or active <see cref="Person"/>.
        /// </summary>
        protected Person _personSel;

        /// <summary>
        /// List of <see cref="Person"/> entities.
        /// </summary>
        protected List<Person> _personList;
    }
}
