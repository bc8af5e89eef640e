/*
 * Keeps the editable handles of one path. Point handles are collected with Add, then ComputeList
 * wraps each one in a new PathHandle and chains them through Prev and Next in insertion order,
 * joining last and first when IsClosed is set. Each ComputeList builds fresh PathHandle objects,
 * so Links, LinkSource and TangenteMode on the old ones are dropped, while the PointHandle objects
 * are reused. Drawing, hit testing, unselecting and link resetting then walk HandleList in that
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace PelbeTro.Plugin.Plugins
{
    /// <summary>
    /// The unified list of all handles, its links, and kind of stuff like that, in order to make a good one
    /// </summary>
    public class Handles
    {
        private List<PointHandle> _pointlist;
        /// <summary>
        /// Valid only after ComputeList; the entry at index i wraps the PointHandle at index i of
        /// the point list.
        /// </summary>
        private List<PathHandle> _list;
        /// <summary>
        /// Read only by ComputeList, so a change takes effect at the next rebuild.
        /// </summary>
        private bool _closed;

        #region Property
        private List<PointHandle> PtHList
        {
            get { return _pointlist; }
            set { _pointlist = value; }
        }

        public List<PathHandle> HandleList
        {
            get { return _list; }
            set { _list = value; }
        }

        public bool IsClosed
        {
            get { return this._closed; }
            set { this._closed = value; }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Create list of Handles
        /// </summary>
        public Handles()
        {
            this.HandleList = new List<PathHandle>();
            this.PtHList = new List<PointHandle>();
        }
        #endregion

        #region List manips

        /// <summary>
        /// Add a new pointhandle, manipulated by the user
        /// </summary>
        public void Add(PointHandle ph)
        {
            // There is no duplicate check, so adding the same PointHandle twice gives two
            // PathHandle entries that share one point.
            PtHList.Add(ph);
        }

        /// <summary>
        /// Calculate the full list.
        /// </summary>
        public void ComputeList()
        {
            // A new list is assigned rather than the old one cleared, so earlier references to
            // HandleList or its PathHandles stop reflecting the current handles.
            this.HandleList = new List<PathHandle>();
            for (int i = 0; i < PtHList.Count; i++)
            {
                HandleList.Add(new PathHandle(PtHList[i]));
            }
            
            // Example with A, B, C: A.Prev is null, A.Next is B, B links back to A and on to C,
            // and C.Next is null.
            for (int i = 0; i < HandleList.Count; i++)
            {
                HandleList[i].Prev = ((i - 1) >= 0 ? HandleList[i - 1] : null);
                HandleList[i].Next = (((i + 1) < HandleList.Count) ? HandleList[i + 1] : null);
            }
            // The count check avoids indexing an empty list; with a single handle, closing makes
            // it its own Prev and Next.
            if (IsClosed && HandleList.Count > 0)
            {
                HandleList[0].Prev = HandleList[HandleList.Count - 1];
                HandleList[HandleList.Count - 1].Next = HandleList[0];
            }
        }
        #endregion

        /// <summary>
        /// Draw the handles + control handles
        /// </summary>
        public void DrawAll(DrawingContext dc)
        {
            foreach (PathHandle ph in this.HandleList)
            {
                ph.Draw(dc);
            }
        }

        /// <summary>
        /// Drawall the handles, the controls of the clicked one
        /// </summary>
        public void DrawAll(DrawingContext dc, PathHandle handle)
        {
            foreach (PathHandle ph in this.HandleList)
            {
                if (!ph.Handle.IsControl)
                    ph.Draw(dc);
                if (ph.Equals(handle))
                    ph.Draw(dc);
            }
        }


        /// <summary>
        /// Compares by reference and returns the zero-based position in HandleList, or -1 when
        /// absent.
        /// </summary>
        public int FindHandle(PathHandle handle)
        {
            int i = 0;
            foreach (PathHandle ph in this.HandleList)
            {
                if (ph == handle)
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// The first match in list order wins when handles overlap; returns null if no clickable
        /// handle contains the point.
        /// </summary>
        public PathHandle GetClickedHandle(Point mousePos)
        {
            foreach (PathHandle ph in this.HandleList)
            {
                if (ph.Handle.Clickable && ph.Hit(mousePos))
                    return ph;
            }
            return null;
        }

        public void Clear()
        {
            PtHList.Clear();
            HandleList.Clear();
        }


        /// <summary>
        /// Reset all links between handles
        /// </summary>
        public void ResetLinks()
        {
            // Clears both directions of every link so a later LinkHandles pass starts without
            // stale entries.
            for (int i = 0; i < this.HandleList.Count; i++)
            {
                HandleList[i].Links.Clear();
                HandleList[i].LinkSource = null;
            }
        }

        /// <summary>
        /// Unselect all handles
        /// </summary>
        public void UnselectAll()
        {
            for (int i = 0; i < this.HandleList.Count; i++)
            {
                HandleList[i].Handle.IsSelected = false;
            }
        }
    }
}
