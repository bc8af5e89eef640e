/*
 * Lets the user build or edit a custom paper: a set of zones, each a grid of elements with a row
 * and column count and margins, saved into a list of papers kept in an XML file. Construction
 * loads that list, gives the paper a fresh id when its id lies outside 8000 to 8999, and gathers
 * the distinct clip geometries of all loaded papers as mask choices. Once the presenter has
 * loaded, a PaperAdorner is attached and LoadPaper fills the controls. Value and selection
 * handlers then call UpdatePaper to push control values into the selected zone, with _locked
 * blocking re-entry. OK merges equal zones back together and saves the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using PelbeTro.Project;
using PelbeTro.Utilities.Extensions;
using EditPaper.Adorners;
using PelbeTro.Utilities;
using PelbeTro.Controls;
using System.Collections.ObjectModel;

namespace EditPaper
{
    /// <summary>
    /// Interaction logic for AddPaperWindow.xaml
    /// </summary>
    public partial class AddPaperWindow : Window
    {
        #region Fields
        /// <summary>
        /// XML file under the user's local application data folder that holds the saved custom
        /// papers; Ok_Click creates its folder when it is missing.
        /// </summary>
        private string _filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Micro Application\\Papers\\perso.xml");
        /// <summary>
        /// Read from _filename in InitPaperWindow, or an empty list when Load returns null; the
        /// edited paper is added or replaced here before the whole list is saved.
        /// </summary>
        private List<Paper> _papers;
        private PaperAdorner _paperAdorner = null;
        /// <summary>
        /// While true, the value and selection handlers skip UpdatePaper. It starts true so nothing
        /// updates before the adorner exists, and LoadPaper and UpdatePaper set it while they write
        /// to controls, so their own writes don't trigger nested updates.
        /// </summary>
        private bool _locked = true;
        /// <summary>
        /// Mask choices bound through the maskViewSource resource: the unit rectangle first, then
        /// each distinct clip geometry found in the loaded papers.
        /// </summary>
        private ObservableCollection<object> _containerMasks = new ObservableCollection<object>();
        /// <summary>
        /// True when the constructor got a paper with a nonzero id; Ok_Click then replaces the list
        /// entry with that id instead of assigning a new id.
        /// </summary>
        private bool _modifyPaper = false;
        /// <summary>
        /// Paper size at the last rescale; UpdatePaper compares Paper.Size with it to detect a size
        /// change and rescale every zone.
        /// </summary>
        private Size _oldSize = default(Size);
        private Paper _paper = Paper.Load(25114); 
        #endregion

        #region Properties
        public List<Paper> Papers { get { return _papers; } }
        public Paper Paper { get { return _paper; } set { _paper = value; } } 
        #endregion

        #region Constructors
        public AddPaperWindow()
        {
            InitializeComponent();
            InitPaperWindow(); 
        }


        public AddPaperWindow(Paper paper)
        {
            InitializeComponent();
            // An id of zero marks a new paper, which takes its id at save time.
            _modifyPaper = paper.Id != 0;
            // Set before InitPaperWindow, which reads this paper and may reset its fields.
            Paper = paper;
            InitPaperWindow(); 
        } 
        #endregion

        #region Method

        private void InitPaperWindow()
        {
            Icon = Application.Current.MainWindow.Icon;
            _papers = Paper.Load(_filename);
            if (_papers == null) { _papers = new List<Paper>(); };

            // Ids from 8000 up to 8999 are kept. Any other id turns the paper into a fresh custom
            // one with cleared fields and the id after the last list entry, or 8000 for an empty
            // list; for example, a last entry of 8004 gives 8005.
            if (Paper.Id < 8000 || Paper.Id >= 9000)
            {
                Paper.Category = this.Resources["categoryPerso"] as string;
                Paper.RefSoft = "";
                Paper.Title = "";
                Paper.Reference = "0";
                Paper.Editor = "";
                Paper.Id = 8000;
                if (_papers.Any())
                { Paper.Id = _papers[_papers.Count - 1].Id + 1; }
            }

            (this.Resources["maskViewSource"] as CollectionViewSource).Source = _containerMasks;
            // The unit rectangle always comes first. A clip geometry is added only when it clips
            // to bounds and IsClose matches none already gathered, so near-identical masks from
            // different papers appear once.
            _containerMasks.Add(new RectangleGeometry(new Rect(0, 0, 1, 1)));
            foreach (var paper in Paper.Load())
            {
                foreach (var zone in paper.Zones)
                {
                    if (zone.Element.Clip.Geometry != null && zone.Element.Clip.ClipToBounds)
                    {
                        bool find = false;
                        foreach (var geo in _containerMasks)
                        {
                            if ((geo as Geometry).IsClose(zone.Element.Clip.Geometry))
                            { find = true; break; }
                        }
                        if(!find)
                            _containerMasks.Add(zone.Element.Clip.Geometry);
                    }
                }
            }

            // Baseline for the size-change check in UpdatePaper.
            _oldSize = Paper.Size;
            paperPresenter.Content = Paper;

            // Add the adorner on the loaded element
            paperPresenter.Loaded += (sender, e) =>
            {
                // Loaded can fire more than once, so the adorner is created only the first time.
                // The binding ties the tab control's SelectedIndex to the adorner's SelectedZone,
                // and the window is unlocked only after the adorner exists.
                if (_paperAdorner == null)
                {
                    // Add the adorner
                    _paperAdorner = new PaperAdorner(paperPresenter, this);
                    var binding = new Binding(PaperAdorner.SelectedZoneProperty.Name);
                    binding.Source = _paperAdorner;
                    tabControl.SetBinding(TabControl.SelectedIndexProperty, binding);
                    AdornerLayer.GetAdornerLayer(paperPresenter).Add(_paperAdorner);
                    _locked = false;
                    LoadPaper();
                }
            };
            tabControl.SelectionChanged += tabControl_SelectionChanged;
            // The margin controls show their values in the paper's unit.
            elementHorizontalMargin.Unit = Paper.Unit;
            elementVerticalMargin.Unit = Paper.Unit;
        }


        /// <summary>
        /// Splits each zone with several positions into one zone per position. Clones holding
        /// positions 1 and up are collected and appended after the loop, and the original keeps
        /// only position 0. A zone with 3 positions therefore becomes 3 single-position zones, each
        /// with its own tab. Appending after the loop avoids changing Zones during the foreach.
        /// </summary>
        private void DevelopPaper()
        {
            List<Zone> zones = new List<Zone>();
            foreach (var zone in Paper.Zones)
            {
                for (int iPos = 1; iPos < zone.Positions.Count; iPos++)
                {
                    var newZone = zone.Clone();
                    newZone.Positions.Clear();
                    newZone.Positions.Add(zone.Positions[iPos]);
                    zones.Add(newZone);
                }
                var pos = zone.Positions[0];
                zone.Positions.Clear();
                zone.Positions.Add(pos);
            }
            foreach (var zone in zones)
            {
                Paper.Zones.Add(zone);
            }
        }

        /// <summary>
        /// Reverses DevelopPaper: when Zone.Equals reports two zones equal, the later one's
        /// positions are appended to the earlier one and the later zone is removed. jZone--
        /// re-checks the zone that slid into the freed index.
        /// </summary>
        private void SimplifyPaper()
        {
            for (int iZone = 0; iZone < Paper.Zones.Count; iZone++)
            {
                for (int jZone = iZone + 1; jZone < Paper.Zones.Count; jZone++)
                {
                    if (Paper.Zones[iZone].Equals(Paper.Zones[jZone]))
                    {
                        Paper.Zones[iZone].Positions.AddRange(Paper.Zones[jZone].Positions);
                        Paper.Zones.RemoveAt(jZone);
                        jZone--;
                    }
                }
            }
        }

        private void AddTabItem()
        {
            TabItem tabItem = new TabItem();
            // Headers are numbered from one after the existing tabs, using the "element" resource
            // string.
            tabItem.Header = (this.Resources["element"] as string) + " " + (tabControl.Items.Count + 1);
            tabControl.Items.Add(tabItem);
        }

        /// <summary>
        /// Load a paper in the window
        /// </summary>
        private void LoadPaper()
        {
            // Locked while the controls are filled, so their change events don't run UpdatePaper
            // with half-loaded values.
            _locked = true;
            // Runs on every tab change as well; zones that are already split are left as they are.
            DevelopPaper();
            if (Paper.Title.Length > 0) // S'il y a un titre
            { paperName.Text = Paper.Title; }

            // Ajoute les tabItems qui ne sont pas encore remplies
            while (Paper.Zones.Count > tabControl.Items.Count)
            { AddTabItem(); }

            // Relies on SelectedIndex being a valid zone index.
            rows.Value = Paper.Zones[tabControl.SelectedIndex].Rows.Count;
            columns.Value = Paper.Zones[tabControl.SelectedIndex].Columns.Count;
            elementHorizontalMargin.Value = Paper.Zones[tabControl.SelectedIndex].Columns.Margin;
            elementVerticalMargin.Value = Paper.Zones[tabControl.SelectedIndex].Rows.Margin;
            _locked = false;

            // Force the rendering on the content value (to update all paper brushes)
            paperPresenter.Content = null;
            paperPresenter.Content = Paper;

            // redraw adorner
            if (_paperAdorner != null)
            { 
                // Lets the adorner refresh its values from the reloaded paper before it redraws.
                _paperAdorner.UpdateValues();
                _paperAdorner.InvalidateVisual();
            }
        }

        public void UpdatePaper()
        {
            _locked = true;
            // When no valid zone tab is selected, the zone edit is skipped but the paper-size
            // rescale below still runs.
            if (tabControl.SelectedIndex >= 0 && tabControl.SelectedIndex < Paper.Zones.Count)
            {
                // w and h are the zone's total extent before the edit: element size times count,
                // plus a margin between each pair. For example, 3 columns of 20 with a margin of 5
                // give 3*20+5*2 = 70.
                double w = Paper.Zones[tabControl.SelectedIndex].Element.Size.Width * Paper.Zones[tabControl.SelectedIndex].Columns.Count + 
                    Paper.Zones[tabControl.SelectedIndex].Columns.Margin * (Paper.Zones[tabControl.SelectedIndex].Columns.Count - 1);
                double h = Paper.Zones[tabControl.SelectedIndex].Element.Size.Height * Paper.Zones[tabControl.SelectedIndex].Rows.Count + 
                    Paper.Zones[tabControl.SelectedIndex].Rows.Margin * (Paper.Zones[tabControl.SelectedIndex].Rows.Count - 1);
                              
                // The new counts and margins come from the controls. The total extent stays fixed,
                // and the element size is worked out again from it.
                Paper.Zones[tabControl.SelectedIndex].Columns.Count = columns.Value;
                Paper.Zones[tabControl.SelectedIndex].Rows.Count = rows.Value;
                Paper.Zones[tabControl.SelectedIndex].Columns.Margin = elementHorizontalMargin.Value;
                Paper.Zones[tabControl.SelectedIndex].Rows.Margin = elementVerticalMargin.Value;
                
                // Continuing the example with 4 columns and a margin of 5: (70-15)/4 = 13.75. With
                // a margin of 30 the width would be (70-90)/4 = -5, so the margin grows by -5*4/3
                // to 23.33 and the width becomes 0. Three such margins fill exactly 70.
                double width = (w - Paper.Zones[tabControl.SelectedIndex].Columns.Margin * (Paper.Zones[tabControl.SelectedIndex].Columns.Count - 1)) / Paper.Zones[tabControl.SelectedIndex].Columns.Count;
                if (width < 0)
                { 
                    Paper.Zones[tabControl.SelectedIndex].Columns.Margin += width * Paper.Zones[tabControl.SelectedIndex].Columns.Count / (Paper.Zones[tabControl.SelectedIndex].Columns.Count - 1);
                    // Shows the reduced margin in its control; _locked keeps this write from
                    // calling UpdatePaper again.
                    elementHorizontalMargin.Value = Paper.Zones[tabControl.SelectedIndex].Columns.Margin;
                    width = 0;
                }

                // Same steps for rows, using the height and the vertical margin.
                double height = (h - Paper.Zones[tabControl.SelectedIndex].Rows.Margin * (Paper.Zones[tabControl.SelectedIndex].Rows.Count - 1)) / Paper.Zones[tabControl.SelectedIndex].Rows.Count;
                if (height < 0) 
                {
                    Paper.Zones[tabControl.SelectedIndex].Rows.Margin += height * Paper.Zones[tabControl.SelectedIndex].Rows.Count / (Paper.Zones[tabControl.SelectedIndex].Rows.Count - 1);
                    elementVerticalMargin.Value = Paper.Zones[tabControl.SelectedIndex].Rows.Margin;
                    height = 0;                
                }

                Paper.Zones[tabControl.SelectedIndex].Element.Size = new Size(width, height);
            }

            /* Update all elements after a paper size changing */
            if (Paper.Size != _oldSize)
            {
                // Ratio of the new size to the old one, or 1 when the old dimension is zero, to
                // avoid dividing by zero. For example, a width going from 200 to 300 gives scaleX
                // 1.5.
                double scaleX = _oldSize.Width != 0 ? Paper.Size.Width / _oldSize.Width : 1;
                double scaleY = _oldSize.Height != 0 ? Paper.Size.Height / _oldSize.Height : 1;
                for (int iZone = 0; iZone < Paper.Zones.Count; iZone++)
                {
                    // Each zone's total extent is scaled and the element size is derived again,
                    // with counts and margins unchanged, so margins keep their absolute size and
                    // the elements take up the change.
                    double w = Paper.Zones[iZone].Element.Size.Width * Paper.Zones[iZone].Columns.Count +
                    Paper.Zones[iZone].Columns.Margin * (Paper.Zones[iZone].Columns.Count - 1);
                    w *= scaleX;
                    double h = Paper.Zones[iZone].Element.Size.Height * Paper.Zones[iZone].Rows.Count +
                    Paper.Zones[iZone].Rows.Margin * (Paper.Zones[iZone].Rows.Count - 1);
                    h *= scaleY;

                    double width = (w - Paper.Zones[iZone].Columns.Margin * (Paper.Zones[iZone].Columns.Count - 1)) / Paper.Zones[iZone].Columns.Count;
                    if (width < 0) 
                    {
                        Paper.Zones[iZone].Columns.Margin += width * Paper.Zones[iZone].Columns.Count / (Paper.Zones[iZone].Columns.Count - 1);
                        // Shows this zone's reduced margin in the shared control.
                        elementHorizontalMargin.Value = Paper.Zones[iZone].Columns.Margin;
                        width = 0;
                    }

                    double height = (h - Paper.Zones[iZone].Rows.Margin * (Paper.Zones[iZone].Rows.Count - 1)) / Paper.Zones[iZone].Rows.Count;
                    if (height < 0)
                    {
                        Paper.Zones[iZone].Rows.Margin += height * Paper.Zones[iZone].Rows.Count / (Paper.Zones[iZone].Rows.Count - 1);
                        elementVerticalMargin.Value = Paper.Zones[iZone].Rows.Margin;
                        height = 0;
                    }

                    Paper.Zones[iZone].Element.Size = new Size(width, height);

                    // Only position 0 is scaled, since DevelopPaper leaves each zone with a single
                    // position while editing.
                    Paper.Zones[iZone].Positions[0] = new Point(Paper.Zones[iZone].Positions[0].X * scaleX, Paper.Zones[iZone].Positions[0].Y * scaleY);
                }
                // New baseline, so the next call doesn't scale the zones again.
                _oldSize = Paper.Size;
            }

            _locked = false; 
                        
            // Force the rendering on the content value (to update all paper brushes)
            paperPresenter.Content = new Paper();
            paperPresenter.Content = Paper;

            // redraw adorner
            if (_paperAdorner != null)
            { _paperAdorner.InvalidateVisual(); } 
        }
        #endregion

        #region Event manager

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // One editing panel is shared by all tabs. It is taken from the tab being left and
            // placed on the newly selected tab, and LoadPaper then fills it from the new zone.
            object content = null;
            if (e.RemovedItems.Count > 0)
            { 
                content = (e.RemovedItems[0] as TabItem).Content;
                (e.RemovedItems[0] as TabItem).Content = null;
            }
            if (e.AddedItems.Count > 0)
            { (e.AddedItems[0] as TabItem).Content = content; }

            LoadPaper();
        }

        /// <summary>
        /// Method after a change the value of the "value" property
        /// </summary>
        /// <param name="sender">the source of the property's change</param>
        /// <param name="e">a parameter of the change</param>
        private void IntValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            // Ignored while _locked, so control writes made by LoadPaper and UpdatePaper don't
            // loop back into UpdatePaper.
            if (!_locked)
            { UpdatePaper(); }
        }

        /// <summary>
        /// Method after a change the value of the "value" property
        /// </summary>
        /// <param name="sender">the source of the property's change</param>
        /// <param name="e">a parameter of the change</param>
        private void DoubleValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_locked)
            { UpdatePaper(); }
        }

        /// <summary>
        /// Method after a change of the selection
        /// </summary>
        /// <param name="sender">the source of the selection's change</param>
        /// <param name="e">a parameter of the change</param>
        private void foldsOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_locked)
            { UpdatePaper(); }
        }

        /// <summary>
        /// Method after a change of the selection
        /// </summary>
        /// <param name="sender">the source of the selection's change</param>
        /// <param name="e">a parameter of the change</param>
        private void maskListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_locked)
            { UpdatePaper(); }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Merges the split zones back into zones with several positions before saving.
            SimplifyPaper();
            Paper.Title = paperName.Text;
            // A new paper takes its id again at save time, after the highest id of the list. An
            // edited paper keeps its id and replaces the entry with that id, which moves it to the
            // end of the list.
            if (_papers.Any() && !_modifyPaper)
            { Paper.Id = _papers.Max(p => p.Id) + 1; }

            if (_modifyPaper)
            { _papers.Remove(_papers.FirstOrDefault(c => c.Id == Paper.Id));
                _papers.Add(Paper); }
            else
            { _papers.Add(Paper); }

            // The save path is fixed, so its folder is created first on a first save.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(_filename)))
            { Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_filename)); }
            Paper.Save(_papers, _filename);

            // Setting DialogResult closes the dialog and returns true from ShowDialog.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = false;
        }

        private void paperName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK stays disabled while the name text equals the box's InfoText value.
            ok.IsEnabled = paperName.Text != paperName.InfoText;
        }
        #endregion

        #region "Element" button in "Element tab" event manager

        private void addElement_Click(object sender, RoutedEventArgs e)
        {
            Zone newZone = new Zone();
            // The new zone's element is a fifth of the paper, with its top-left corner at half the
            // paper minus a tenth, which centres it. A 210x297 paper gives a 42x59.4 element at
            // (84, 118.8).
            newZone.Positions.Add(new Point(Paper.Size.Width / 2 - Paper.Size.Width / 10, Paper.Size.Height / 2 - Paper.Size.Height / 10));
            newZone.Element.Size = new Size(Paper.Size.Width / 5, Paper.Size.Height / 5);
            Paper.Zones.Add(newZone);
            AddTabItem();
            // Selecting the new tab raises SelectionChanged, so LoadPaper fills the controls from
            // the new zone before UpdatePaper reads them back.
            tabControl.SelectedIndex = tabControl.Items.Count - 1;
            UpdatePaper();
            _paperAdorner.InvalidateVisual();
        }

        private void removeElement_Click(object sender, RoutedEventArgs e)
        {
            if (tabControl.Items.Count > 1)
            {
                // The selection moves before removal, so the panel leaves the tab being removed
                // and LoadPaper reads a zone that still exists. It moves to the previous tab, or
                // to the second tab when the first is removed; after removal that tab sits at
                // index 0.
                int cIndex = tabControl.SelectedIndex;
                int index = tabControl.SelectedIndex - 1;
                index = (index < 0) ? index + 2 : index;
                tabControl.SelectedIndex = index;
                tabControl.Items.RemoveAt(cIndex);
                Paper.Zones.RemoveAt(cIndex);
                // Tabs after the removed one are renumbered so the headers stay consecutive.
                for (int iTab = cIndex; iTab < tabControl.Items.Count; iTab++)
                {
                    (tabControl.Items[iTab] as TabItem).Header = (this.Resources["element"] as string) + " " + (iTab + 1);
                }

                UpdatePaper();
                _paperAdorner.InvalidateVisual();
            }
        }
        #endregion
    }
}
