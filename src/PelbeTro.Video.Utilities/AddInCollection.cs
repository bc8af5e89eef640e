using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// The add-ins of host view T found in a System.AddIn pipeline folder, ordered by their
    /// Priority. Enumerating (and binding) gives the <see cref="AddIn{T}"/> entries; the indexer
    /// gives the activated add-in, activating it on first use.
    /// </summary>
    public class AddInCollection<T> : ObservableCollection<AddIn<T>> where T : class
    {
        /// <summary>
        /// Updates the add-in store of the pipeline folder and lists the add-ins for T. A missing
        /// or invalid folder throws.
        /// </summary>
        public AddInCollection(string pipelineRootFolderPath)
        {
            string[] warnings = AddInStore.Update(pipelineRootFolderPath);
            foreach (string warning in warnings)
            {
                Trace.WriteLine("AddIn store : " + warning);
            }

            IEnumerable<AddIn<T>> addIns = AddInStore.FindAddIns(typeof(T), pipelineRootFolderPath)
                .Select(token => new AddIn<T>(token, pipelineRootFolderPath))
                .OrderBy(addIn => addIn.Priority);

            foreach (AddIn<T> addIn in addIns)
            {
                Add(addIn);
            }
        }

        /// <summary>
        /// The add-in at index, activated on first use. Activation failures throw.
        /// </summary>
        public new T this[int index]
        {
            get { return Items[index].Module; }
        }

        /// <summary>
        /// The entry at index, without activating it.
        /// </summary>
        public AddIn<T> GetAt(int index)
        {
            return Items[index];
        }

        /// <summary>
        /// The add-ins activated so far, in collection order.
        /// </summary>
        public IEnumerable<T> Modules
        {
            get { return Items.Where(addIn => addIn.IsActivated).Select(addIn => addIn.Module).ToList(); }
        }
    }
}
