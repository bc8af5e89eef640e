/*
 * Holds a printable layout of elements, each tied to one zone of the paper and owning entities of
 * type T made through T's parameterless constructor, one per fold section plus a final back side
 * under recto-verso. GetPages spreads the elements' copies over front and back Page objects by
 * zone capacity, and Render, Print and the page bitmap methods draw from that list. Save writes a
 * package holding Document.xml, an optional thumb.png and each element's data; Load mounts the
 * file under a free "!pkg" name and rebuilds the elements, and Dispose removes that mount. The
 * Paper, IsLandscape and RectoVerso setters reshape existing entities, so the order they are set
 * in matters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Packaging;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using PelbeTro.Design;
using PelbeTro.IO;
using PelbeTro.Photos;
using PelbeTro.Project.Design.Animation;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities.Helpers;
using Orientation = System.Windows.Controls.Orientation;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace PelbeTro.Project
{
    public class Document<T>: IDocument, IDisposable, INotifyPropertyChanged where T: IEntity
    {
        /// <summary>
        /// Typed view of the non-generic Document.Current; reading it while the current document
        /// has another entity type throws InvalidCastException, and a null current document reads
        /// as null.
        /// </summary>
        public static Document<T> Current
        {
            get
            {
                return (Document<T>) Document.Current;
            }
            set
            {
                Document.Current = value;
            }
        }
        /// <summary>
        /// Copied into Photo.ForceLargeImage only while Load builds the document; afterwards Load
        /// sets Photo.ForceLargeImage back to false, whatever this holds.
        /// </summary>
        public static bool ForceLargeImage
        {
            get; set;
        }

        /// <summary>
        /// Elements in document order; each element's ElementId picks the zone of Paper.Zones it
        /// belongs to, and the Paper setter and LoadDocument refill this list.
        /// </summary>
        DocElementCollection _docelements = new DocElementCollection();

        ObservableCollection<AudioClip> _soundtrack = new ObservableCollection<AudioClip>();

        /// <summary>
        /// Mount name chosen by Load, such as "!pkg1"; it is empty until Load runs, and Dispose
        /// removes a mount only when it is non-empty.
        /// </summary>
        string _pkg = "";

        private Paper _paper;

        private bool _rectoverso = false;

        private bool _isLandscape = false;

        /// <summary>
        /// Load progress bounds: LoadDocument resets both to zero and sums entity counts from the
        /// XML into ProgressMax, and each setter raises PropertyChanged so a binding follows.
        /// </summary>
        private double _progressMax = 1.0;

        private double _progressValue = 0.0;

        /// <summary>
        /// Pages from the last Render, kept only while UseCachedPages is true; Print reuses them
        /// instead of calling GetPages, and they are replaced only by the next Render.
        /// </summary>
        private List<Page> _cachedPages = null;

        public Paper Paper
        {
            get
            {
                return _paper;
            }
            set
            {
                // Changing paper rebuilds every element for the new paper's zones. The element at
                // position i is recreated in zone i % zone count, whatever its old ElementId was,
                // so three elements on a two-zone paper land in zones 0, 1 and 0. With no
                // elements, as in the constructors, only the field changes.
                _paper = value;
                // The old elements are copied out first because AddElement appends to the same
                // collection that is cleared here.
                DocElement[] backDocElements = new DocElement[DocElements.Count];
                DocElements.CopyTo(backDocElements, 0);
                DocElements.Clear();
                int i = 0;
                foreach (DocElement e in backDocElements)
                {
                    DocElement newDocElt = AddElement(i % this.Paper.Zones.Count);
                    ++i;
                    // Each old entity j takes the size and clip of the fresh entity j and then
                    // replaces it, so its content survives; old entities past the new element's
                    // count are dropped, and fresh ones past the old count stay as created.
                    for (int j = 0; j < e.Entities.Count; ++j)
                    {
                        if (j < newDocElt.Entities.Count)
                        {
                            e.Entities[j].Width = newDocElt.Entities[j].Width;
                            e.Entities[j].Height = newDocElt.Entities[j].Height;
                            // A throwing Geometry assignment is ignored; the entity then keeps its
                            // earlier clip but already has the new size.
                            try
                            {
                                e.Entities[j].Geometry = newDocElt.Entities[j].Geometry;                                
                            }
                            catch (Exception exc) 
                            {
                            }
                            newDocElt.Entities[j] = e.Entities[j];
                        }
                    }
                }
            }
        }

        public bool RectoVerso
        {
            get
            {
                return _rectoverso;
            }
            set
            {
                // Throws before anything else when there is no paper, even if the value would stay
                // the same.
                if (this.Paper == null)
                {
                    throw new Exception("Paper is null");
                }
                // The effective value is the request AND the paper's own RectoVerso; requesting
                // true on a paper without recto-verso leaves false, the test fails and nothing
                // changes.
                if (_rectoverso != (this.Paper.RectoVerso && value))
                {
                    _rectoverso = this.Paper.RectoVerso && value;
                    Type type = typeof(T);
                    ConstructorInfo info = type.GetConstructor(new Type[] {});
                    // If T has no public parameterless constructor the flag still changes, but no
                    // entities are added or removed.
                    if (info != null)
                    {
                        foreach (DocElement doc in DocElements)
                        {
                            if (_rectoverso)
                            {
                                // The back side spans the whole zone, unsplit by folds; AddScene
                                // scales it and swaps its sides for landscape.
                                AddScene(doc, info, this.Paper.Zones[doc.ElementId].Element.Size.Width, this.Paper.Zones[doc.ElementId].Element.Size.Height);
                            }
                            else if (doc.Entities.Count > 1)
                            {
                                // The back side is always the last entity, since AddElement and
                                // the branch above append it last; an element with a single entity
                                // is left alone.
                                doc.Entities.RemoveAt(doc.Entities.Count - 1);
                            }
                        }
                    }
                }
            }
        }

        public bool IsLandscape
        {
            get
            {
                // No paper means not landscape, so AddScene then uses sizes as given.
                if (this.Paper == null)
                {
                     return false;
                }
                // Stored flag XOR a horizontal paper: a horizontal paper with the flag false reads
                // true, a vertical paper with the flag false reads false, and setting the flag
                // inverts both.
                return (_isLandscape && this.Paper.Orientation == Orientation.Vertical) || (!_isLandscape && this.Paper.Orientation == Orientation.Horizontal); 
            }
            set
            {
                // The setter compares and stores the raw flag, not what the getter returns; on
                // each real change every entity's width and height are swapped once.
                if (_isLandscape != value)
                {
                    _isLandscape = value;
                    foreach (DocElement doc in DocElements)
                    {
                        foreach (IEntity entity in doc.Entities)
                        {
                            double width = entity.Width;
                            entity.Width = entity.Height;
                            entity.Height = width;
                        }
                    }
                }
            }
        }

        public DocElementCollection DocElements
        {
            get
            {
                return _docelements;
            }
            // Replacing the collection keeps the new elements as they are; nothing is resized or
            // matched to the paper.
            set
            {
                _docelements = value;
            }
        }

        /// <summary>
        /// Opacity given to every rendered page and every printed FixedPage; the constructors and
        /// Clear set it to 1.0, fully opaque.
        /// </summary>
        public double EcoInk
        {
            get; set;
        }

        /// <summary>
        /// Passed through to Page.Render for both screen rendering and printing; the constructors
        /// and Clear set it to 1.0.
        /// </summary>
        public double OverPrint
        {
            get; set;
        }

        public string Filename { get; set; }

        public object Flag { get; set; }

        /// <summary>
        /// Number of slots GetPages leaves empty at the start of every zone before placing
        /// elements; Clear sets it back to 0.
        /// </summary>
        public int UsedPlace { get; set; }

        /// <summary>
        /// Cleared by Clear and by a successful Save(string, bool).
        /// </summary>
        public bool NeedToSave { get; set; }

        public Thickness Margin { get; set; }

        public double ProgressMax
        {
            get
            {
                return _progressMax;
            }
            set
            {
                _progressMax = value;
                RaisePropetyChanged("ProgressMax");
            }
        }

        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                RaisePropetyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// Chains to the constructor below, which already assigns Current; assigning it again here
        /// gives the same result.
        /// </summary>
        public Document():this(Paper.DefaultId)
        {
            Document.Current = this;
        }

        public Document(int paperid)
        {
            // Current is assigned before the paper loads; with the element list still empty, the
            // Paper setter only stores the paper.
            Document.Current = this;
            this.Paper = Paper.Load(paperid);
            this.EcoInk = 1.0;
            this.OverPrint = 1.0;
        }

        /// <summary>
        /// The same collection instance for the life of the document; callers change its contents
        /// in place.
        /// </summary>
        public ObservableCollection<AudioClip> Soundtrack
        {
            get
            {
                return _soundtrack;
            }
        }

        public virtual void Clear()
        {
            // Loading the default paper first makes the Paper setter rebuild the current elements,
            // which DocElements.Clear then removes. The RectoVerso and IsLandscape flags, the
            // Soundtrack and the progress values are left as they were.
            this.Paper = Paper.Load(Paper.DefaultId);
            this.EcoInk = 1.0;
            this.OverPrint = 1.0;
            Filename = "";
            DocElements.Clear();
            Flag = null;
            UsedPlace = 0;
            NeedToSave = false;
            Margin = new Thickness(0.0);
        }

        public DocElement AddElement()
        {
            return AddElement(0);
        }

        /// <summary>
        /// Creates an element in zone itype and appends it to DocElements. It throws for a missing
        /// paper or an itype at or past the zone count. Entities are made only when T has a public
        /// parameterless constructor; otherwise the element is added with none.
        /// </summary>
        public DocElement AddElement(int itype)
        {
            if (this.Paper == null || itype >= this.Paper.Zones.Count)
            {
                throw new Exception(itype + " itype does not exist");
            }
            DocElement e = new DocElement();
            e.ElementId = itype;
            Type type = typeof(T);
            ConstructorInfo info = type.GetConstructor(new Type[] {});
            if (info != null)
            {
                // w and h hold the offset of the last fold seen, so the entity added after the
                // loop takes what is left of the zone past the last fold. With no folds there is
                // one entity for the whole zone: a 400 x 600 zone gives one 400 x 600 entity
                // before AddScene scales it.
                double w = 0.0, h= 0.0;
                foreach (double f in this.Paper.Zones[e.ElementId].Element.Folds)
                {
                    double fold = (double) f;
                    AddScene(
                        e,
                        info, 
                        this.Paper.Zones[e.ElementId].Element.FoldsOrientation == Orientation.Vertical ? this.Paper.Zones[e.ElementId].Element.Size.Width : fold - w, 
                        this.Paper.Zones[e.ElementId].Element.FoldsOrientation == Orientation.Vertical ? this.Paper.Zones[e.ElementId].Element.Size.Height : fold - h
                    );
                    if (this.Paper.Zones[e.ElementId].Element.FoldsOrientation == Orientation.Vertical)
                    {
                        h = fold;
                    }
                    else
                    {
                        w = fold;
                    }
                }
                AddScene(
                    e, 
                    info, 
                    this.Paper.Zones[e.ElementId].Element.Size.Width - w, 
                    this.Paper.Zones[e.ElementId].Element.Size.Height - h
                );
                // Under recto-verso a back entity for the whole zone comes last; the RectoVerso
                // setter and GetPages treat the last entity as the back side.
                if (RectoVerso)
                {
                    AddScene(e, info, this.Paper.Zones[e.ElementId].Element.Size.Width, this.Paper.Zones[e.ElementId].Element.Size.Height);
                }
            }
            this.DocElements.Add(e);
            return e;
        }

        /// <summary>
        /// Makes one T, sizes it and appends it to the element. Sizes are in paper units,
        /// multiplied by Paper.GetUnitCoeff and swapped in landscape: width 10, height 15,
        /// coefficient 2 and landscape give an entity 30 wide and 20 high. The entity then takes
        /// the zone's clip geometry; if that assignment throws, it is ignored.
        /// </summary>
        private void AddScene(DocElement docelement, ConstructorInfo constructor, double width, double height)
        {
            IEntity entity = constructor.Invoke(null) as IEntity;
            entity.Width = ((IsLandscape ? height : width) * this.Paper.GetUnitCoeff());
            entity.Height = ((IsLandscape ? width : height) * this.Paper.GetUnitCoeff());
            try
            {
                entity.Geometry = this.Paper.Zones[docelement.ElementId].Element.Clip.Geometry;
            }
            catch (Exception exc)
            {
            }
            docelement.Entities.Add(entity);
        }

        /// <summary>
        /// Fills one slot with placeholders, walking pages the same way GetPages does. When index
        /// reaches the zone capacity it restarts at 0 and ipage moves on by 2 under recto-verso,
        /// since fronts and backs alternate, or by 1 otherwise. Missing pages are created, fronts
        /// with Recto true and backs false. The front page gets nbElements placeholders and the
        /// back page one.
        /// </summary>
        private void AddEmptyElement(List<Page> pages, ref int index, int elementcountinpage, ref int ipage, int nbElements)
        {
            if (index >= elementcountinpage)
            {
                index = 0;
                ipage += (RectoVerso ? 2 : 1);
            }
            if (ipage >= pages.Count)
            {
                pages.Add(new Page());
                pages[pages.Count - 1].Paper = this.Paper;
                pages[pages.Count - 1].Recto = true;
            }
            for (int j = 0; j < nbElements; j++)
            {
                pages[ipage].Entities.Add(new PelbeTro.Design.Entity());
            }
            if (RectoVerso)
            {
                if (ipage + 1 >= pages.Count)
                {
                    pages.Add(new Page());
                    pages[pages.Count - 1].Paper = this.Paper;
                    pages[pages.Count - 1].Recto = false;
                }
                pages[ipage + 1].Entities.Add(new PelbeTro.Design.Entity());
            }
            index++;
        }

        /// <summary>
        /// Builds the printable pages: every copy of every element fills its zone's slots, with a
        /// new page each time the zone's capacity is used up. Zones are filled one after another,
        /// each starting again at page 0, so a page's Entities list holds zone 0's entries first,
        /// then zone 1's, and so on. Under recto-verso front pages sit at even indexes, each back
        /// page right after its front.
        /// </summary>
        public List<Page> GetPages()
        {
            List<Page> pages = new List<Page>();
            // imaxElements becomes the largest number of pages any element needs in its zone,
            // Repeat divided by capacity and rounded up.
            int imaxElements = 0;
            foreach (DocElement doc in DocElements)
            {
                Zone zone = this.Paper.Zones[doc.ElementId];
                // Zone capacity is columns (at least 1) times rows, at least 1 overall, times the
                // number of positions. For 3 columns, 2 rows and 1 position it is 6, and Repeat 13
                // then needs 13 / 6 = 2 pages plus 1 for the remainder, 3 in all; with no rows the
                // capacity is just the position count.
                int ic = System.Math.Max(System.Math.Max(1, zone.Columns.Count) * System.Math.Max(0, zone.Rows.Count), 1) * zone.Positions.Count;
                imaxElements = System.Math.Max(imaxElements, doc.Repeat / ic + (doc.Repeat % ic > 0 ? 1 : 0));
            }
            
            for (int i = 0; i < this.Paper.Zones.Count; i++)
            {
                Zone zone = this.Paper.Zones[i];
                // Each zone restarts at the first slot of page 0, so zones overlay the same pages
                // instead of following one another.
                int index = 0;
                int ipage = 0;
                int ic = System.Math.Max(System.Math.Max(1, zone.Columns.Count) * System.Math.Max(0, zone.Rows.Count), 1) * zone.Positions.Count;
                // UsedPlace empty slots are reserved first, each with as many placeholders as the
                // first element has front entities, whatever zone is being filled.
                if (DocElements.Count > 0)
                {
                    for (int j = 0; j < UsedPlace; j++)
                    {
                        AddEmptyElement(pages, ref index, ic, ref ipage, DocElements[0].Entities.Count - (RectoVerso ? 1 : 0));
                    }
                }
                int repeated = 0;
                DocElement lastdoc = null;
                // These DocElement statics are reset before each zone, set to the current print
                // pass and repeat before each copy, and the two indexes are reset to 0 after the
                // zone.
                DocElement.PrintIndex = 0;
                DocElement.RepeatIndex = 0;
                DocElement.NeedRepeatUpdate = false;
                foreach (DocElement d in DocElements)
                {
                    DocElement doc = d;
                    bool first = true;
                    if (doc.ElementId == i)
                    {
                        // Each element is placed Repeat times per print pass, PrintIndexCount
                        // passes in all.
                        for (int print = 0; print < DocElement.PrintIndexCount; ++print)
                        {
                            DocElement.PrintIndex = print;
                            for (int j = 0; j < doc.Repeat; j++)
                            {
                                DocElement.RepeatIndex = j;
                                // && binds tighter than ||, so a copy is cloned for every print
                                // pass after the first and, within a pass, for every repeat after
                                // the first only while NeedRepeatUpdate is set. The clone replaces
                                // doc, so later copies clone from the previous clone, while the
                                // very first copy is always the original element.
                                if (DocElement.PrintIndex > 0 || DocElement.RepeatIndex > 0 && DocElement.NeedRepeatUpdate)
                                {
                                    doc = doc.Clone();
                                }
                                // At capacity the walk moves on by one page, or by two under
                                // recto-verso so the next front skips this front's back page.
                                if (index >= ic)
                                {
                                    index = 0;
                                    ipage += (RectoVerso ? 2 : 1);
                                }
                                if (ipage >= pages.Count)
                                {
                                    pages.Add(new Page());
                                    pages[pages.Count - 1].Paper = this.Paper;
                                    pages[pages.Count - 1].Recto = true;
                                }
                                // FirstPage is stored on the first copy, which is the original
                                // element; LastPage below goes on the last copy placed, which may
                                // be a clone.
                                if (first)
                                {
                                    doc.FirstPage = ipage;
                                    first = false;
                                }
                                int k;
                                // Front entities go on the front page after UpdateContent; the
                                // back entity, always last, goes on the page after it.
                                for (k = 0; k < doc.Entities.Count - (RectoVerso ? 1 : 0); k++)
                                {
                                    doc.Entities[k].UpdateContent();
                                    pages[ipage].Entities.Add(doc.Entities[k]);
                                }
                                if (RectoVerso)
                                {
                                    if (ipage + 1 >= pages.Count)
                                    {
                                        pages.Add(new Page());
                                        pages[pages.Count - 1].Paper = this.Paper;
                                        pages[pages.Count - 1].Recto = false;
                                    }
                                    pages[ipage + 1].Entities.Add(doc.Entities[doc.Entities.Count - 1]);
                                }
                                index++;
                            }
                            // repeated counts all slots this zone used, summed over every print
                            // pass.
                            repeated += doc.Repeat;
                        }
                        DocElement.NeedRepeatUpdate = false;
                        doc.LastPage = ipage;
                        lastdoc = doc;
                    }
                }
                DocElement.PrintIndex = 0;
                DocElement.RepeatIndex = 0;
                // Every zone but the last, if it placed any element, is filled with empty slots up
                // to imaxElements pages' worth of slots, keeping page entries in step before the
                // next zone appends to the same pages.
                if (lastdoc != null && i < this.Paper.Zones.Count - 1)
                {
                    for (int j = repeated; j < imaxElements * ic; j++)
                    {
                        AddEmptyElement(pages, ref index, ic, ref ipage, lastdoc.Entities.Count - (RectoVerso ? 1 : 0));
                    }
                }
            }
            return pages;
        }

        /// <summary>
        /// When true, Render keeps its pages in _cachedPages and Print prints those; the property
        /// is static, so it applies to every Document&lt;T&gt; with the same T.
        /// </summary>
        public static bool UseCachedPages
        {
            get; set;
        }

        public List<UIElement> Render()
        {
            return this.Render(null, 0.0, false);
        }

        /// <summary>
        /// One UIElement per Page from GetPages, back pages included and in page order; each is
        /// faded by EcoInk.
        /// </summary>
        public List<UIElement> Render(Brush borderbrush, double borderThickness, bool reverseMode)
        {
            List<UIElement> ret = new List<UIElement>();
            List<Page> pages = GetPages();
            foreach (Page page in pages)
            {
                UIElement element = page.Render(borderbrush, borderThickness, IsLandscape, reverseMode, OverPrint);
                element.Opacity = EcoInk;
                ret.Add(element);
            }
            if (Document<T>.UseCachedPages)
            {
                _cachedPages = pages;
            }
            return ret;
        }

        /// <summary>
        /// Paper size in paper units, unscaled; PrintPage multiplies it by Paper.GetUnitCoeff for
        /// the printed page.
        /// </summary>
        public double PageWidth
        {
            get
            {
                return Paper.Size.Width;
            }
        }
        public double PageHeight
        {
            get
            {
                return Paper.Size.Height;
            }
        }
        /// <summary>
        /// Counts elements, not the Pages GetPages builds; repeats, several zones and back pages
        /// make the two differ.
        /// </summary>
        public int PageCount
        {
            get
            {
                return this.DocElements.Count;
            }
        }

        public int AudioClipCount
        {
            get
            {
                return _soundtrack.Count;
            }
        }

        /// <summary>
        /// Plain index into Soundtrack; an index outside 0 to AudioClipCount - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public AudioClip GetAudioClip(int i)
        {
            return this._soundtrack[i];
        }

        /// <summary>
        /// Transparent, with each bitmap at its entity's own size.
        /// </summary>
        public List<RenderTargetBitmap> RenderElementToBitmap()
        {
            return RenderElementToBitmap(null, null, true);
        }

        public List<RenderTargetBitmap> RenderElementToBitmap(bool transparent)
        {
            return RenderElementToBitmap(null, null, transparent);
        }

        public List<RenderTargetBitmap> RenderElementToBitmap(double? width, double? height)
        {
            return RenderElementToBitmap(width, height, true);
        }

        /// <summary>
        /// pageNumber indexes DocElements, not the Pages from GetPages, and only the element's
        /// first entity is drawn. Its size is scaled by dpi over 96 and rounded up: 200 units wide
        /// at 300 dpi gives a width of 625.
        /// </summary>
        public RenderTargetBitmap RenderElementToBitmap(int pageNumber, int dpi)
        {
            ContainerEntity element = DocElements[pageNumber].Entities[0] as ContainerEntity;
            int w = (int) System.Math.Ceiling((double)(element.Width * dpi) / 96d);
            int h = (int) System.Math.Ceiling((double)(element.Height * dpi) / 96d);
            return RenderToBitmap(element, (double) w, (double) h, (double) dpi, (double) dpi, Page.Watermark);
        }

        /// <summary>
        /// Renders one bitmap for each page entry that is a ContainerEntity with children, walking
        /// each page's entries in zone, position, row and column order. width and height override
        /// the entity size when given; with transparent false a gray background is drawn behind.
        /// </summary>
        public List<RenderTargetBitmap> RenderElementToBitmap(double? width, double? height, bool transparent)
        {
            List<RenderTargetBitmap> ret = new List<RenderTargetBitmap>();
            List<Page> pages = GetPages();
            foreach (Page page in pages)
            {
                int j = 0;
                foreach (Zone zone in this.Paper.Zones)
                {
                    foreach (Point p in zone.Positions)
                    {
                        for (int k = 0; k < System.Math.Max(zone.Rows.Count, 1); k++)
                        {
                            for (int l = 0; l < System.Math.Max(zone.Columns.Count, 1); l++)
                            {
                                if (j < page.Entities.Count)
                                {
                                    ContainerEntity ce = page.Entities[j] as ContainerEntity;
                                    if (ce != null && ce.Children.Count > 0)
                                    {
                                        // The entity's Background, ClipToBounds and Clip are
                                        // changed only for this render and restored right after
                                        // it.
                                        Brush b = ce.Background;
                                        ce.Background = Brushes.White;
                                        bool clip = ce.ClipToBounds;
                                        ce.ClipToBounds = true;
                                        Geometry ceclip = ce.Clip;
                                        // The clip is the zone's clip repeated once per fold: each
                                        // copy is moved past the right edge of the union so far
                                        // for vertical folds, or past its bottom edge otherwise,
                                        // so a 100 x 150 clip with one vertical fold becomes a 200
                                        // x 150 union. Cloning leaves the zone's own geometry
                                        // unchanged when Transform is set.
                                        Geometry g = zone.Element.Clip.Geometry.Clone();
                                        foreach (double d in zone.Element.Folds)
                                        {
                                            Geometry added = zone.Element.Clip.Geometry.Clone();
                                            double 
                                                da = zone.Element.FoldsOrientation == Orientation.Vertical ? g.Bounds.X + g.Bounds.Width : 0.0,
                                                db = zone.Element.FoldsOrientation == Orientation.Vertical ? 0.0: g.Bounds.Y + g.Bounds.Height;
                                            added.Transform = new TranslateTransform(da, db);
                                            g = Geometry.Combine(g, added, GeometryCombineMode.Union, null);
                                        }

                                        // The union is moved to the origin and stretched to the
                                        // entity: a 200 x 150 union on an entity 400 x 150 is
                                        // scaled by 2 and 1.
                                        TransformGroup gt = new TransformGroup();
                                        gt.Children.Add(new TranslateTransform(-g.Bounds.X, -g.Bounds.Y));
                                        gt.Children.Add(new ScaleTransform(ce.Width / g.Bounds.Width, ce.Height / g.Bounds.Height));
                                        g.Transform = gt;
                                        ce.Clip = g;
                                        ret.Add(RenderToBitmap(ce, width != null ? (double) width : ce.Width, height != null ? (double) height : ce.Height, 96, 96, Page.Watermark, transparent ? null : Brushes.Gray));
                                        ce.Background = b;
                                        ce.ClipToBounds = clip;
                                        ce.Clip = ceclip;
                                        ++j;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A width or height of 0 keeps each page's own size.
        /// </summary>
        public List<RenderTargetBitmap> RenderToBitmap()
        {
            return RenderToBitmap(0.0, 0.0);
        }

        public List<RenderTargetBitmap> RenderToBitmap(double width, double height)
        {
            return RenderToBitmap(width, height, 96.0, 96.0);
        }

        /// <summary>
        /// Renders every page through Render with a black, zero-thickness border and returns one
        /// bitmap per page, back pages included.
        /// </summary>
        public List<RenderTargetBitmap> RenderToBitmap(double width, double height, double dpiX, double dpiY)
        {
            List<RenderTargetBitmap> ret = new List<RenderTargetBitmap>();
            List<UIElement> elements = Render(Brushes.Black, 0.0, false);
            foreach (FrameworkElement element in elements)
            {
                ret.Add(RenderToBitmap(element, width, height, 96.0, 96.0));
            }
            return ret;
        }

        public RenderTargetBitmap RenderToBitmap(FrameworkElement element, double width, double height, double dpiX, double dpiY)
        {
            return RenderToBitmap(element, width, height, dpiX, dpiY, Page.Watermark);
        }

        public RenderTargetBitmap RenderToBitmap(FrameworkElement element, double width, double height, double dpiX, double dpiY, FrameworkElement watermark)
        {
            return RenderToBitmap(element, width, height, dpiX, dpiY, watermark, null);
        }

        /// <summary>
        /// Prepares, draws and then releases the entity's content. Before drawing, every child with
        /// a photo runs its effects and metafile children leave thumbnail mode; a Canvas gets a
        /// white background, which is not undone. Afterwards, for an entity that is neither the
        /// current scene nor one of its direct children, photos are cleaned up and metafiles go
        /// back to thumbnails, so entities still shown in the open scene keep their prepared state.
        /// </summary>
        public RenderTargetBitmap RenderToBitmap(FrameworkElement element, double width, double height, double dpiX, double dpiY, FrameworkElement watermark, Brush background)
        {
            Entity entity = element as Entity;
            if (entity != null)
            {
                Entity[] entites = entity.GetChildren();
                foreach (Entity e in entites)
                {
                    if (e.Photo != null)
                    {
                        e.Photo.DoEffects();
                    }
                    else if (e is MetafileEntity)
                    {
                        ((MetafileEntity) e).IsThumbnail = false;
                    }
                }
            }
            if (element is Canvas)
            {
                ((Canvas) element).Background = Brushes.White;
            }
            // The element is painted through a VisualBrush onto a Border of the same size; a
            // Rectangle child on top carries the watermark, with Page.WatermarkBrush taking
            // precedence over the watermark argument, which is stretched uniformly.
            Brush b = new VisualBrush(element);
            Border border = new Border();
            border.Width = element.Width;
            border.Height = element.Height;
            border.Background = b;
            if (Page.WatermarkBrush != null)
            {
                Rectangle r = new Rectangle();
                r.Fill = Page.WatermarkBrush;
                border.Child = r;
            }
            else if (watermark != null)
            {
                VisualBrush brushw = new VisualBrush(watermark);
                brushw.Stretch = Stretch.Uniform;
                Rectangle r = new Rectangle();
                r.Fill = brushw;
                border.Child = r;
            }

            Border container = new Border();
            container.Width = element.Width;
            container.Height = element.Height;
            container.Child = border;
            // The outer container supplies the background; null leaves it transparent.
            container.Background = background;

            // UniformToFill scales the content to fill the requested size, cropping where the
            // aspect ratio differs; zero or negative sizes fall back to the element's size.
            Viewbox viewbox = new Viewbox();
            viewbox.Stretch = Stretch.UniformToFill;
            viewbox.Width = width > 0 ? width : element.Width;
            viewbox.Height = height > 0 ? height : element.Height;
            viewbox.Child = container;

            // None of these elements is in a visual tree, so each is measured and arranged by hand
            // to the element's size before RenderTargetBitmap can draw it.
            element.Measure(new Size(element.Width, element.Height));
            element.Arrange(new Rect(new Size(element.Width, element.Height)));
            border.Measure(new Size(element.Width, element.Height));
            border.Arrange(new Rect(new Size(element.Width, element.Height)));
            if (border.Child != null)
            {
                border.Child.Measure(new Size(element.Width, element.Height));
                border.Child.Arrange(new Rect(new Size(element.Width, element.Height)));
            }
            if (container != null)
            {
                container.Measure(new Size(element.Width, element.Height));
                container.Arrange(new Rect(new Size(element.Width, element.Height)));
            }
            if (viewbox != null)
            {
                viewbox.Measure(new Size(viewbox.Width, viewbox.Height));
                viewbox.Arrange(new Rect(new Size(viewbox.Width, viewbox.Height)));
                viewbox.UpdateLayout();
            }

            // Pixel size is the view size times dpi over 96, truncated: 200 wide at 300 dpi gives
            // 625 pixels, at 96 dpi 200.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int) ((viewbox.Width * dpiX) / 96.0), (int) ((viewbox.Height * dpiY) / 96.0), dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(viewbox);

            if (entity != null && entity != Scene.Current && Scene.Current != null && Scene.Current.Children != null && !Scene.Current.Children.Contains(entity))
            {
                Entity[] entites = (entity as ContainerEntity).GetChildren();
                foreach (Entity e in entites)
                {
                    if (e.Photo != null)
                    {
                        e.Photo.CleanUp(false);
                    }
                    else if (e is MetafileEntity)
                    {
                        ((MetafileEntity) e).IsThumbnail = true;
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Prints with no border, in normal mode.
        /// </summary>
        public bool Print()
        {
            return this.Print(null, 0.0, false);
        }

        /// <summary>
        /// Shows the print dialog and returns false if it is not accepted. Otherwise it prints the
        /// cached pages when UseCachedPages has some, or fresh pages from GetPages, and returns
        /// true; a failing print job is reported in a message box.
        /// </summary>
        public virtual bool Print(Brush borderBrush, double borderThickness, bool reverseMode)
        {
            
            PrintDialog printDialog = InitPrint();
            string title = "Print Studio";
            // The job title gets the file name without extension when Filename is set.
            if (Filename != null && Filename.Length > 0)
            {
                title += " - " + System.IO.Path.GetFileNameWithoutExtension(Filename); 
            }
            if (printDialog != null)
            {
                List<Page> pages = null;
                if (Document<T>.UseCachedPages && _cachedPages != null)
                {
                    pages = _cachedPages;
                }
                else
                {
                    pages = GetPages();
                }
                FixedDocument fixedDocument = new FixedDocument();
                // Under recto-verso the first job holds only the front pages at even indexes; the
                // user is then asked to flip the sheets, and a second job prints the back pages at
                // odd indexes.
                for (int i = 0; i < pages.Count; i += RectoVerso ? 2 : 1)
                {
                    PrintPage(pages[i], fixedDocument, borderBrush, borderThickness, reverseMode);
                }
                try
                {
                    printDialog.PrintDocument(fixedDocument.DocumentPaginator, title);
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Sorry but OpenType fonts are not supported. An update should be soon available");
                }
                if (RectoVerso)
                {
                    MessageBox.Show(PelbeTro.Utilities.Helpers.StringTableHelper.GetString(typeof(DocElement), "flipPage"));
                    fixedDocument = new FixedDocument();
                    for (int i = 1; i < pages.Count; i += 2)
                    {
                        PrintPage(pages[i], fixedDocument, borderBrush, borderThickness, reverseMode);
                    }
                    try
                    {
                        printDialog.PrintDocument(fixedDocument.DocumentPaginator, title);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Sorry but OpenType fonts are not supported. An update should be soon available");
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for all pages, allows a user page range and high-resolution media, and returns null
        /// unless the dialog returns true, so a closed dialog counts as cancel.
        /// </summary>
        public PrintDialog InitPrint()
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.PageRangeSelection = PageRangeSelection.AllPages;
            printDialog.UserPageRangeEnabled = true;
            printDialog.PrintTicket.PageMediaType = System.Printing.PageMediaType.HighResolution;
            bool? result = printDialog.ShowDialog();
            if (result != true)
            {
                return null;
            }
            return printDialog;
        }

        public void PrintPage(Page page, FixedDocument fixedDocument)
        {
            PrintPage(page, fixedDocument, null, 0.0, false);
        }

        /// <summary>
        /// Wraps one page in a FixedPage sized as the paper times Paper.GetUnitCoeff, the same
        /// factor AddScene uses for entity sizes, sets its opacity to EcoInk and appends it to
        /// fixedDocument.
        /// </summary>
        public void PrintPage(Page page, FixedDocument fixedDocument, Brush borderBrush, double borderThickness, bool reverseMode)
        {
            double dpi = Paper.GetUnitCoeff();
            FixedPage fixedPage = new FixedPage();
            FrameworkElement element = page.Render(borderBrush, borderThickness, IsLandscape, reverseMode, OverPrint) as FrameworkElement;
            fixedPage.Children.Add(element);
            fixedPage.Opacity = EcoInk;
            fixedPage.Width = Paper.Size.Width * dpi;
            fixedPage.Height = Paper.Size.Height * dpi;
            PageContent pageContent = new PageContent();
            ((IAddChild) pageContent).AddChild(fixedPage);
            fixedDocument.Pages.Add(pageContent);
        }

        /// <summary>
        /// Includes a thumbnail.
        /// </summary>
        protected virtual void SaveDocument(string filename, Package package)
        {
            SaveDocument(filename, package, true);
        }
        /// <summary>
        /// Writes a maximally compressed /Document.xml part and, when thumb is true, a /thumb.png
        /// part, reused if present, holding the first bitmap of RenderElementToBitmap. The root
        /// element carries Title, the file name without extension, plus Margin, PaperId,
        /// IsLandscape as the getter returns it, and IsRectoVerso. Elements follow under Elements,
        /// each saving itself and any parts it needs through DocElement.Save.
        /// </summary>
        protected virtual void SaveDocument(string title, Package package, bool thumb)
        {
            Uri uriXml = PackUriHelper.CreatePartUri(new Uri("/Document.xml", UriKind.Relative));
            PackagePart packagePartXml = package.CreatePart(uriXml, System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.Maximum);

            XmlDocument xdom = new XmlDocument();
            XmlProcessingInstruction instruction = xdom.CreateProcessingInstruction("xml", "version='1.0' encoding='utf-8'");
            XmlElement documentNode = xdom.CreateElement("Document");
            XmlAttribute documentNodeTitleAttribute = xdom.CreateAttribute("Title");
            documentNodeTitleAttribute.Value = System.IO.Path.GetFileNameWithoutExtension(title);
            documentNode.Attributes.Append(documentNodeTitleAttribute);

            if (thumb)
            {
                Uri uriThumb = new Uri("/thumb.png", UriKind.Relative);
                PackagePart packagePartThumb = package.PartExists(uriThumb) ? package.GetPart(uriThumb) : package.CreatePart(uriThumb, "application/octet-stream");

                // Nothing is written into the thumbnail part when there are no pages or no
                // bitmaps, though the part itself has already been created.
                List<Page> pages = GetPages();
                if (pages.Count > 0)
                {
                    List<RenderTargetBitmap> bitmaps = RenderElementToBitmap();
                    if (bitmaps.Count > 0)
                    {
                        using (Stream s = packagePartThumb.GetStream(System.IO.FileMode.OpenOrCreate))
                        {
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmaps[0]));
                            encoder.Save(s);
                        }
                    }
                }
            }

            if (Margin != null)
            {
                XmlAttribute documentNodeMarginAttribute = xdom.CreateAttribute("Margin");
                documentNodeMarginAttribute.Value = ConverterHelper.ToString(Margin);
                documentNode.Attributes.Append(documentNodeMarginAttribute);
            }
            XmlAttribute documentNodePaperIdAttribute = xdom.CreateAttribute("PaperId");
            documentNodePaperIdAttribute.Value = this.Paper.Id.ToString();
            documentNode.Attributes.Append(documentNodePaperIdAttribute);
            XmlAttribute documentNodeLandscapeAttribute = xdom.CreateAttribute("IsLandscape");
            documentNodeLandscapeAttribute.Value = IsLandscape.ToString();
            documentNode.Attributes.Append(documentNodeLandscapeAttribute);
            XmlAttribute documentNodeRectoVersoAttribute = xdom.CreateAttribute("IsRectoVerso");
            documentNodeRectoVersoAttribute.Value = RectoVerso.ToString();
            documentNode.Attributes.Append(documentNodeRectoVersoAttribute);

            // Animations are saved only when a scene is current and T is neither Scene nor a
            // subclass of it. The foreach casts each entity to ContainerEntity and throws for any
            // other type; each one gets a clone of the last current-scene animation whose root
            // actor is that entity, or a new Animation for it.
            if (Scene.Current != null && !typeof(T).Equals(typeof(Scene)) && !typeof(T).IsSubclassOf(typeof(Scene)))
            {
                XmlElement animationsNode = xdom.CreateElement("Animations");
                foreach (DocElement doc in DocElements)
                {
                    foreach (ContainerEntity container in doc.Entities)
                    {
                        Animation animation = new Animation(container);
                        foreach (Animation anim in Scene.Current.Animations)
                        {
                            if (anim.RootActor.Entity == container)
                            {
                                animation = anim.Clone();
                            }
                        }
                        XmlElement animationNode = xdom.CreateElement("Animation");
                        animation.WriteToXml(package, animationNode);
                        animationsNode.AppendChild(animationNode);
                    }
                }
                documentNode.AppendChild(animationsNode);
            }
            XmlElement xmlElements = xdom.CreateElement("Elements");
            foreach (DocElement doc in DocElements)
            {
                XmlElement xmlElement = xdom.CreateElement("Element");
                doc.Save(package, xmlElement);
                xmlElements.AppendChild(xmlElement);
            }
            documentNode.AppendChild(xmlElements);
            // The processing instruction is appended before the root so it leads the file.
            xdom.AppendChild(instruction);
            xdom.AppendChild(documentNode);
            xdom.Save(packagePartXml.GetStream(FileMode.OpenOrCreate, FileAccess.Write));
        }

        /// <summary>
        /// Rebuilds the document from /Document.xml. Paper comes first, then IsLandscape and
        /// RectoVerso, since those setters need the paper; what they do to the elements present
        /// before loading is discarded by the Clear below, but the flags stay and shape every
        /// element made afterwards. PaperId is required; Margin, IsLandscape and IsRectoVerso are
        /// optional and keep their current values when absent.
        /// </summary>
        protected virtual void LoadDocument(Package package)
        {
            Uri uriXml = PackUriHelper.CreatePartUri(new Uri("/Document.xml", UriKind.Relative));
            PackagePart packagePartXml = package.GetPart(uriXml);
            XmlDocument xdom = new XmlDocument();
            // With no resolver, references to external resources in the XML are not fetched.
            xdom.XmlResolver = null;
            xdom.Load(packagePartXml.GetStream(FileMode.Open, FileAccess.Read));
            XmlElement documentNode = xdom.GetElementsByTagName("Document")[0] as XmlElement;
            this.Paper = Paper.Load(int.Parse(documentNode.Attributes["PaperId"].Value));
            if (documentNode.HasAttribute("Margin"))
            {
                this.Margin = ConverterHelper.ParseThickness(documentNode.Attributes["Margin"].Value);
            }
            if (documentNode.HasAttribute("IsLandscape"))
            {
                // The file holds the getter's value, so it is converted back to the raw flag: a
                // saved true on a horizontal paper stores false, which the getter again reads as
                // true.
                this.IsLandscape = bool.Parse(documentNode.Attributes["IsLandscape"].Value) != (this.Paper.Orientation == Orientation.Horizontal);
            }
            if (documentNode.HasAttribute("IsRectoVerso"))
            {
                this.RectoVerso = bool.Parse(documentNode.Attributes["IsRectoVerso"].Value);
            }
            DocElements.Clear();
            XmlNodeList elementsNode = xdom.GetElementsByTagName("Elements");
            // A first pass over the scenes only sums entity counts into ProgressMax, so the bound
            // is known before any element loads.
            this.ProgressValue = 0.0;
            this.ProgressMax = 0.0;
            foreach (XmlElement xmlElement in elementsNode[0].ChildNodes)
            {
                foreach (XmlElement xmlScene in xmlElement.GetElementsByTagName("Scenes")[0].ChildNodes)
                {
                    if (xmlScene.GetElementsByTagName("Entities").Count > 0)
                    {
                        this.ProgressMax += CountEntities(xmlScene.GetElementsByTagName("Entities"));
                    }
                }
            }
            foreach (XmlElement xmlElement in elementsNode[0].ChildNodes)
            {
                DocElement doc = new DocElement();
                doc.Load(package, this.Paper, xmlElement, typeof(T));
                this.DocElements.Add(doc);
            }
            // Zones with no loaded element get a fresh one: a file with one element on a
            // three-zone paper gains elements for zones 1 and 2.
            for (int i = DocElements.Count; i < Paper.Zones.Count; ++i)
            {
                AddElement(i % this.Paper.Zones.Count);
            }
        }

        /// <summary>
        /// Adds the child node count of each Entities element and, recursively, the counts from
        /// Entities elements found inside it; a null or empty list counts 0.
        /// </summary>
        private double CountEntities(XmlNodeList xmlEntities)
        {
            double i = 0.0;
            if (xmlEntities != null)
            {
                foreach (XmlElement e in xmlEntities)
                {
                    XmlNodeList childEntities = e.GetElementsByTagName("Entities");
                    if (childEntities != null && childEntities.Count > 0)
                    {
                        i += this.CountEntities(childEntities);
                    }
                    i += e.ChildNodes.Count;
                }
            }
            return i;
        }

        /// <summary>
        /// Saves without a thumbnail.
        /// </summary>
        public virtual void Save(string filename)
        {
            this.Save(filename, false);
        }

        public virtual void Save(string filename, bool thumb)
        {
            try
            {
                // The package is built fully in memory before the old file is deleted, so a failed
                // save leaves the file as it was. Any error is shown to the user, and Filename and
                // NeedToSave then stay unchanged, which tells the caller.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (Package package = Package.Open(ms, FileMode.Create))
                    {
                        SaveDocument(filename, package, thumb);
                    }
                    // The temporary file sits beside the target, named after it with ".tmp"
                    // appended, and is filled from the memory stream in 512-byte blocks.
                    string tmp = filename + ".tmp";
                    using (FileStream fs = new FileStream(tmp, FileMode.Create))
                    {
                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        byte[] buf = new byte[512];
                        int i = 0;
                        while ((i = ms.Read(buf, 0, buf.Length)) > 0)
                        {
                            fs.Write(buf, 0, i);
                        }
                    }
                    // The target is deleted first because File.Move throws when the destination
                    // exists.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    File.Move(tmp, filename);
                    // The package mounts of this file (see Load) read its parts again, so the
                    // photos read from them are found where the rewritten file holds them.
                    Uri uri = new Uri(filename);
                    // Loops over a copy of the list, since Assign may replace entries in the
                    // collection being searched.
                    foreach (FileSystem mount in FileManager.Current.FileSystems.ToArray())
                    {
                        if (mount is ZipFileSystem && mount.Uri == uri)
                        {
                            FileManager.Current.Assign(mount.Name, new ZipFileSystem(uri));
                        }
                    }
                }
                // Reached only when every step above succeeded.
                this.NeedToSave = false;
                this.Filename = filename;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds a package titled "Document", with no thumbnail, into a new MemoryStream that the
        /// caller owns and must dispose.
        /// </summary>
        public MemoryStream Save()
        {
            MemoryStream ms = new MemoryStream();
            using (Package package = Package.Open(ms, FileMode.Create))
            {
                SaveDocument("Document", package, false);
            }
            return ms;
        }

        /// <summary>
        /// Loads a package file. A missing file throws, and any failure inside is rethrown as a
        /// plain Exception carrying only the original message.
        /// </summary>
        public virtual void Load(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    // Picks the first free mount name: with "!pkg1" and "!pkg2" already assigned,
                    // this document gets "!pkg3".
                    int i = 1;
                    while (PelbeTro.IO.FileManager.Current.Contains("!pkg" + i))
                    {
                        ++i;
                    }
                    _pkg = "!pkg" + i;
                    PelbeTro.IO.FileManager.Current.Assign(_pkg, new ZipFileSystem(new Uri(filename)));
                    // The whole file is copied into memory in 1 KB blocks, and the package is
                    // opened read-only from that copy.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (FileStream fs = System.IO.File.OpenRead(filename))
                        {
                            byte[] buf = new byte[1024];
                            int i1 = 0;
                            while ((i1 = fs.Read(buf, 0, 1024)) > 0)
                            {
                                ms.Write(buf, 0, i1);
                            }
                        }
                        using (Package package = Package.Open(ms, FileMode.Open, System.IO.FileAccess.Read))
                        {
                            PelbeTro.Photos.Photo.ForceLargeImage = Document<T>.ForceLargeImage;
                            // The wait cursor shows while loading; the arrow cursor and
                            // Photo.ForceLargeImage are restored after LoadDocument returns.
                            Application.Current.MainWindow.Cursor = Cursors.Wait;
                            // Undo recording is off while the document is built, as in Scene.Load,
                            // so its entities record nothing into the undo manager of another
                            // scene and no document is marked modified.
                            // Photos are read from this document's own mount, not from another
                            // open document's package that holds a part of the same name.
                            PelbeTro.Design.Entity.DocumentMount = _pkg;
                            try
                            {
                                PelbeTro.Design.Entity.WithoutUndo(() => this.LoadDocument(package));
                            }
                            finally
                            {
                                // Cleared even when loading throws.
                                PelbeTro.Design.Entity.DocumentMount = null;
                            }
                            Application.Current.MainWindow.Cursor = Cursors.Arrow;
                            PelbeTro.Photos.Photo.ForceLargeImage = false;
                            this.Filename = filename;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
            else
            {
                throw new Exception(filename+ " not found");
            }
        }

        /// <summary>
        /// Reads /thumb.png straight from the file without mounting it and returns its first frame
        /// frozen, so it can be used from any thread; returns null when the file or the part is
        /// missing.
        /// </summary>
        public BitmapSource GetThumb(string filename)
        {
            if (File.Exists(filename))
            {
                using (Package package = Package.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    Uri uriThumb = new Uri("/thumb.png", UriKind.Relative);
                    if (package.PartExists(uriThumb))
                    {
                        using (Stream fs = package.GetPart(uriThumb).GetStream())
                        {
                            PngBitmapDecoder dec = new PngBitmapDecoder(fs, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
                            BitmapSource b = dec.Frames[0];
                            b.Freeze();
                            return b;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Only a document that Load gave a mount removes one; Current is left as it is.
            if (_pkg.Length > 0)
            {
                PelbeTro.IO.FileManager.Current.Desassign(_pkg);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise PropertyChanged; within this class only the ProgressMax
        /// and ProgressValue setters call it.
        /// </summary>
        public void RaisePropetyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
