using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// A collection of titles
    /// </summary>
    public class Titles : ObservableCollection<Title>
    {
        /// <summary>
        /// Initializer for the titles collection. This works like a .NET collection
        /// </summary>
        public Titles() {}
        
        /// <summary>
        /// Used for creating a new 'empty' title with default name-format of 'Unnamed #'
        /// where '#' is the order the title was created
        /// </summary>
        public Title AddNew() {
                      
            // Starts numbering at Count + 1 and counts upward past any existing name, so removing
            // titles cannot produce a duplicate.
            int count = ((int)this.Count) + 1;
            string titleName = PelbeTro.Video.Project.Project.Unnamed + " " + (count++).ToString();
            while (TitleWithNameExists(titleName))
            {
                titleName = PelbeTro.Video.Project.Project.Unnamed + " " + (count++).ToString();
            }
            
            Title title = new Title() { Name = titleName };
            title.New();
            Add(title);

            return title;
        }

        private bool TitleWithNameExists(string name)
        {
            Title t = null;
            try
            {
                // First throws when no title matches; that exception is the "not found" case. A
                // title with a null Name would throw NullReferenceException here.
                t = (Title)this.First<Title>(title => title.Name.CompareTo(name) == 0);
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }

            return t != null;
        }
    }
}
