using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using PelbeTro.Print.Plugin;
using PelbeTro.Project;

namespace PelbeTro.Print.Dialog
{
    /// <summary>
    /// Chooses the paper and orientation of a document. The paper plug-ins (add, modify, delete...)
    /// sit under the list; the paper one of them returns becomes the chosen one.
    /// </summary>
    public partial class PaperDialog : Window
    {
        public PaperDialog()
        {
            InitializeComponent();

            // The plug-in buttons are shared by every dialog, so they are given back when it closes.
            foreach (UIElement button in Plugins.PaperPlugins)
            {
                pluginsPanel.Children.Add(button);
            }
        }

        private PaperControl PaperControl
        {
            get { return (PaperControl)paperHost.Content; }
        }

        public bool IsLandscape
        {
            get { return PaperControl.IsLandscape; }
        }

        public int GetCurrentId()
        {
            return PaperControl.GetCurrentId();
        }

        /// <summary>
        /// The paper shown as current, or null when the list has none.
        /// </summary>
        private Paper CurrentPaper
        {
            get
            {
                try
                {
                    return Paper.Load(GetCurrentId());
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private void PaperEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Each paper plug-in tells through its static CanExecute whether it applies to the paper.
            MethodInfo canExecute = e.Parameter is Type ? ((Type)e.Parameter).GetMethod("CanExecute", BindingFlags.Static | BindingFlags.Public) : null;
            e.CanExecute = canExecute != null && (bool)canExecute.Invoke(null, new object[] { CurrentPaper });
        }

        private void PaperEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ConstructorInfo constructor = ((Type)e.Parameter).GetConstructor(new Type[0]);
            if (constructor != null)
            {
                Paper paper = (constructor.Invoke(new object[0]) as IPaperPlugin).Execute(CurrentPaper) as Paper;
                if (paper != null)
                {
                    // The list is built again around the returned paper, which becomes the current one.
                    Paper.DefaultId = paper.Id;
                    PaperControl control = new PaperControl();
                    paperHost.Content = control;
                    ICollectionView papers = ((CollectionViewSource)control.Resources["listingPapers"]).View;
                    foreach (Paper item in papers)
                    {
                        if (item.Id == paper.Id)
                        {
                            papers.MoveCurrentTo(item);
                            break;
                        }
                    }
                }
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            pluginsPanel.Children.Clear();
        }
    }
}
