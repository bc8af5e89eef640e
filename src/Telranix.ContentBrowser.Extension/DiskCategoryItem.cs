/*
 * Builds a category tree from a content-tree XML file, attaches content items to leaf categories,
 * and answers keyword searches and favorite queries by walking that tree recursively.
 * LoadContentTree must run first, because it sets the base path that every search, index and
 * favorite decision compares against. Subclasses supply the concrete category and content types
 * through the factory overrides. Search indexes load lazily: per category from a sibling
 * _index.dat file, or, when IsESDVersion is set, from one ContentTree_index.dat whose entries go
 * into a static dictionary guarded by a lock. Favorites are read from, and written back to, the
 * XML file named in LoadFavorites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.Remoting.Messaging;

using Telranix.SearchEngine.Search;
using Telranix.ContentBrowser.Extension.TemplateItems;
namespace Telranix.ContentBrowser.Extension
{
	/// <summary>
	/// Only nodes built from a hascontent element get content children, and those nodes get no
	/// category children; the favorite walks rely on this split and treat a node with content as a
	/// leaf.
	/// </summary>
	public class DiskCategoryItem : ContentBroswer.Core.CategoryItem
	{
        /// <summary>
        /// Directory of the content-tree XML. LoadContentTree sets it on the root, and each child
        /// category gets a copy as it is created, so all nodes test the same root.
        /// </summary>
        string basepath = string.Empty;
        private SearchIndex<SearchItemIntId> _searchIndex;
        public bool IsESDVersion { get; set; }
        /// <summary>
        /// Static, so every instance in the process shares it. Lookups use a lower-cased item path
        /// relative to the base path, such as "art\\dogs.lax", and get that item's serialized index
        /// bytes. Code in this class touches it only under a lock on the dictionary itself.
        /// </summary>
        private static Dictionary<string, byte[]> searchIndexDict = new Dictionary<string, byte[]>();
        /// <summary>
        /// Parses a flat record file. Each record is a 4-byte total length, a 4-byte keyword
        /// length, the UTF-8 keyword, then the data bytes, whose length is the total minus the
        /// keyword length.
        /// </summary>
        private void LoadIndexFileToMemory(Dictionary<string, byte[]> searchIndexDict, string indexpath)
        {
            FileStream fs = null;
            BinaryReader binReader = null;

            try
            {
                fs = new FileStream(indexpath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                binReader = new BinaryReader(fs);
                int streamLength = (int)fs.Length;

                int position = 0;
                while (position < streamLength)
                {
                    int itemLength = binReader.ReadInt32();
                    int keywordLength = binReader.ReadInt32();
                    int datalength = itemLength - keywordLength;

                    byte[] keywordBytes = new byte[keywordLength];
                    byte[] databytes = new byte[datalength];
                    binReader.Read(keywordBytes, 0, keywordLength);
                    binReader.Read(databytes, 0, datalength);

                    string keyword = Encoding.UTF8.GetString(keywordBytes, 0, keywordLength);

                    // Add throws on a repeated keyword. That, like any read error, lands in the
                    // empty catch, which ends the loop and keeps the records already added.
                    searchIndexDict.Add(keyword, databytes);
                    // Example: total length 20 with keyword length 8 means 8 keyword bytes and 12
                    // data bytes, so the record spans 4 + 4 + 20 = 28 bytes.
                    position += (4 + 4 + itemLength);
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                if (binReader != null)
                    binReader.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Preloads the index for this node or, where it gets none, for its descendants.
        /// AsyncLoadSearchIndex runs it on a pool thread so that later searches find _searchIndex
        /// already set.
        /// </summary>
        private void LoadSearchIndex()
        {
            if (_searchIndex == null)
            {
                // ESD trees use the shared cache, except under the en-us blanks folder, which
                // takes the per-file branch. The lock statement is this if's whole body, so the
                // else below pairs with this if.
                if (IsESDVersion && !basepath.ToLower().Contains("layouts - blanks\\en-us"))
                lock (searchIndexDict)
                {
                    bool isdefaultpath = true;
                    // At the root, whose path equals the base path, only the shared index file is
                    // read into the cache; the root gets no index of its own and goes on to load
                    // its children.
                    if(this.Path.ToLower() == basepath.ToLower())
                    {
                        string fullindexpath = this.Path.ToLower() + "\\ContentTree_index.dat";
                        if (File.Exists(fullindexpath))
                        {
                            LoadIndexFileToMemory(searchIndexDict, fullindexpath);
                        }
                    }
                    else
                    {

                        // Example: base d:\\content and path d:\\content\\Art\\Dogs give
                        // "art\\dogs". With no extension this becomes "art\\dogs.lax", or
                        // "art\\dogs.aex" when the full path contains "graphic".
                        string itemName = this.Path.ToLower().Replace(basepath.ToLower(), "").TrimStart(new char[] { '\\' });
                        string extension = System.IO.Path.GetExtension(itemName);
                        if (string.IsNullOrEmpty(extension))
                            itemName += (this.Path.ToLower().Contains("graphic") ? ".aex" : ".lax");

                        // A hit gives this node its index and ends the descent here. A miss leaves
                        // isdefaultpath true, so each child tries its own key.
                        if (searchIndexDict.Count > 0 && searchIndexDict.ContainsKey(itemName))
                        {
                            var newSearchIndex = new SearchIndex<SearchItemIntId>();
                            newSearchIndex.LoadBinary(searchIndexDict[itemName]);
                            _searchIndex = newSearchIndex;
                            isdefaultpath = false;
                        }
                    }

                    if (isdefaultpath)
                    {
                        foreach (DiskCategoryItem dci in this.CategoryChildren)
                        {
                            dci.LoadSearchIndex();
                        }
                    }

                }
                else
                {
                    // A file path loads the index beside it named <stem>_index.dat, so
                    // Art\\dogs.lax uses Art\\dogs_index.dat. A directory recurses into the
                    // children, and any other path leaves _searchIndex null.
                    if (File.Exists(this.Path))
                    {
                        string dirPath = System.IO.Path.GetDirectoryName(this.Path);
                        string filename = System.IO.Path.GetFileNameWithoutExtension(this.Path) + "_index.dat";

                        string fullindexpath = System.IO.Path.Combine(dirPath, filename);
                        SearchIndex<SearchItemIntId> newSearchIndex = new SearchIndex<SearchItemIntId>();
                        newSearchIndex.Load(fullindexpath);
                        _searchIndex = newSearchIndex;
                    }
                    else if (Directory.Exists(this.Path))
                    {
                        foreach (DiskCategoryItem dci in this.CategoryChildren)
                        {
                            dci.LoadSearchIndex();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order search for the node whose Path equals the argument, ignoring case.
        /// The first match wins, and null means no node in this subtree matched.
        /// </summary>
        public DiskCategoryItem GetCategoryItem(string path)
        {
            if (string.Compare(this.Path, path, true) == 0) {
                return this;
            }

            foreach (DiskCategoryItem dci in this.CategoryChildren) {
                DiskCategoryItem diskCategoryItem = dci.GetCategoryItem(path);
                if (diskCategoryItem != null) {
                    return diskCategoryItem;
                }
            }

            return null;
        }

		/// <summary>
		/// Get search result of ContentItem
		/// </summary>
		/// <param name="keyword">search keyword</param>
		/// <returns>List of ContentItem</returns>
        public override List<ContentBroswer.Core.ContentItem> GetSearchResult(string keyword)
        {
            List<ContentBroswer.Core.ContentItem> result = new List<ContentBroswer.Core.ContentItem>();

            //No search input, take all content items
            if (string.IsNullOrEmpty(keyword))
            {
                // With no keyword every content item matches, and the child loop at the end adds
                // the items of the whole subtree.
                if (this.ContentChildren.Count > 0) result.AddRange(this.ContentChildren);
            }
            else if (this.ContentChildren.Count > 0)
            {
                // Under a bonus graphics base path the index is bypassed, and only the name match
                // in the else branch applies.
                if (!basepath.ToLower().Contains("bonus graphics"))
                {
                    // Lazy load for a node that had nothing preloaded. Unlike LoadSearchIndex, it
                    // fills the shared cache itself when the cache is empty, so searching works
                    // even if no background load has run.
                    if (_searchIndex == null)
                    {
                        // The lock statement is this if's whole body, so the else below is the
                        // non-ESD case. The en-us blanks folder is not excluded here.
                        if (IsESDVersion)
                        lock (searchIndexDict)
                        {
                            if (searchIndexDict.Count == 0)
                            {
                                // The file is read only while the cache is empty, so the first ESD
                                // search to reach this point pays for loading and later searches
                                // reuse the entries.
                                string fullindexpath = basepath.ToLower() + "\\ContentTree_index.dat";
                                if (File.Exists(fullindexpath))
                                {
                                    LoadIndexFileToMemory(searchIndexDict, fullindexpath);
                                }
                            }

                            string itemName = this.Path.ToLower().Replace(basepath.ToLower(), "").TrimStart(new char[] { '\\' });
                            string extension = System.IO.Path.GetExtension(itemName);
                            if (string.IsNullOrEmpty(extension))
                                itemName += (this.Path.ToLower().Contains("graphic") ? ".aex" : ".lax");

                            if (searchIndexDict.Count > 0 && searchIndexDict.ContainsKey(itemName))
                            {
                                var newSearchIndex = new SearchIndex<SearchItemIntId>();
                                newSearchIndex.LoadBinary(searchIndexDict[itemName]);
                                _searchIndex = newSearchIndex;
                            }
                        }
                        else
                        {
                            // Non-ESD expects this.Path to name a file and looks for
                            // <stem>_index.dat in the same directory.
                            string dirPath = System.IO.Path.GetDirectoryName(this.Path);
                            string filename = System.IO.Path.GetFileNameWithoutExtension(this.Path) + "_index.dat";

                            string fullindexpath = System.IO.Path.Combine(dirPath, filename);
                            _searchIndex = new SearchIndex<SearchItemIntId>();
                            _searchIndex.Load(fullindexpath);
                        }
                    }

                    if (_searchIndex != null)
                    {
                    SearchResult<SearchItemIntId> srs = _searchIndex.QueryItemsBySearchExpression(keyword);

                    // Hit ids become positions in ContentChildren after the base is subtracted.
                    // With base 1, id 3 selects ContentChildren[2]; with base 0 it selects
                    // ContentChildren[3].
                    int index_base = GetSearchIndexBase();
                    foreach (SearchItemIntId srsItem in srs)
                    {
                        try
                        {
                            // An id past either end of the list throws. The report names this
                            // node's path, and the loop goes on with the other hits.
                            ContentBroswer.Core.ContentItem ci = this.ContentChildren[srsItem.Id - index_base];
                            result.Add(ci);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            Welridex.CSReportError.ReportError("Search index is out of range. Content path: " + this.Path);
                        }
                    }

                    }

                    // For the en-us blanks layouts, case-insensitive name matches are added on top
                    // of the index hits, skipping items already in the result.
                    if (basepath.ToLower().Contains("layouts - blanks\\en-us"))
                    {
                        foreach (var ci in this.ContentChildren)
                        {
                            if (ci.Name.ToLower().Contains(keyword.ToLower()) && !result.Contains(ci))
                            {
                                result.Add(ci);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var ci in this.ContentChildren)
                    {
                        if (ci.Name.ToLower().Contains(keyword.ToLower()) && !result.Contains(ci))
                        {
                            result.Add(ci);
                        }
                    }

                }
            }

            //Filter all category item to get content item
            foreach (var child in this.CategoryChildren) {
                // Children are searched after this node's own items, so the results of the whole
                // subtree arrive in pre-order.
                List<ContentBroswer.Core.ContentItem> temp = child.GetSearchResult(keyword);
                result.AddRange(temp);
            }

            return result;
        }

        #region Selection & Expand Supporting
        private bool _isSelected = false;
        private bool _isExpanded = false;

        public bool IsSelected {
            get { return _isSelected; }
            set {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Returns at once and runs LoadSearchIndex for this node on a pool thread through the
        /// delegate's BeginInvoke. Nothing is queued once this node holds an index.
        /// </summary>
        public void AsyncLoadSearchIndex()
        {
            if (_searchIndex == null)
            {
                AsynLoadSearchIndexDelegate asyncLoadSearchIndex = new AsynLoadSearchIndexDelegate(AsynLoadSearchIndexThread);
                asyncLoadSearchIndex.BeginInvoke(this, new AsyncCallback(AsynLoadSearchIndexThread_Completed), null);
            }
        }

        private delegate void AsynLoadSearchIndexDelegate(DiskCategoryItem ci);

        private void AsynLoadSearchIndexThread(DiskCategoryItem ci)
        {
            ci.LoadSearchIndex();
        }

        private void AsynLoadSearchIndexThread_Completed(IAsyncResult iar)
        {
            AsyncResult ar = iar as AsyncResult;
            AsynLoadSearchIndexDelegate del = ar.AsyncDelegate as AsynLoadSearchIndexDelegate;
            try
            {
                // EndInvoke rethrows anything LoadSearchIndex threw; the error is reported with
                // this node's path rather than escaping the callback thread.
                del.EndInvoke(iar);
            }
            catch (Exception)
            {
                Welridex.CSReportError.ReportError("Search index load failed. Content path: " + this.Path);
            }
        }

        /// <summary>
        /// Offset subtracted from each search hit id before it indexes ContentChildren. Subclasses
        /// whose ids start at 1 return 1.
        /// </summary>
        protected virtual int GetSearchIndexBase()
        {
            return 0;
        }

        #endregion

        #region ContentTree parsing

        /// <summary>
        /// The XML's directory becomes both the base path and the root that relative path
        /// attributes are joined to. Only the root element's first child is parsed, as the category
        /// this instance stands for. The finished tree is then sorted by name at every level.
        /// </summary>
        public void LoadContentTree(string xmlPath)
        {
            string rootPath = System.IO.Path.GetDirectoryName(xmlPath);
            this.basepath = rootPath;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);

            XmlElement root = doc.DocumentElement;
            if (root != null) {
                LoadCategoryNode(root.FirstChild as XmlElement, this, rootPath);
                SortCategories();
            }
        }

        private void SortCategories()
        {
            // Uses string.CompareTo, which is culture-sensitive. A pair where either name is null
            // compares as equal, and since List.Sort is not stable, such nodes may change places.
            Comparison<ContentBroswer.Core.CategoryItem> comparer = (left, right) =>
            {
                if (left.Name != null && right.Name != null)
                {
                    return left.Name.CompareTo(right.Name);
                }
                return 0;
            };
            SortCategoriesByName(this, comparer);
        }

        private void SortCategoriesByName(ContentBroswer.Core.CategoryItem diskCategoryItem, Comparison<ContentBroswer.Core.CategoryItem> comparer)
        {
            diskCategoryItem.CategoryChildren.Sort(comparer);

            foreach (ContentBroswer.Core.CategoryItem child in diskCategoryItem.CategoryChildren)
            {
                SortCategoriesByName(child, comparer);
            }
        }

        /// <summary>
        /// Both factories must be overridden, because LoadCategoryNode calls them for every node it
        /// creates; a base instance cannot load a tree.
        /// </summary>
        protected virtual DiskCategoryItem CreateCategoryInstance()
        {
            throw (new Exception("Must override"));
        }

        protected virtual DiskContentItem CreateContentInstance()
        {
            throw (new Exception("Must override"));
        }

        /// <summary>
        /// Hook applied to every category name that LoadCategoryNode reads, including this root's;
        /// the base returns the name as given.
        /// </summary>
        protected virtual string FormatCategoryName(string orginalName)
        {
            return orginalName;
        }

        /// <summary>
        /// Recursion always runs on the instance LoadContentTree was called on, with the node being
        /// filled passed as cate. The factories, FormatCategoryName, IsESDVersion and basepath used
        /// at every depth are therefore that instance's. A missing name attribute throws; a missing
        /// path attribute maps the node to rootPath itself.
        /// </summary>
        private void LoadCategoryNode(XmlElement elem, DiskCategoryItem cate, string rootPath)
        {
            cate.Name = FormatCategoryName(elem.Attributes["name"].Value);
            XmlAttribute xploc = elem.Attributes["path"];
            if (xploc != null)
                cate.Path = System.IO.Path.Combine(rootPath, xploc.Value);
            else
                cate.Path = rootPath;

            // Only the attribute's presence counts, not its value. A node with it gets content
            // items from its child elements; a node without it gets child categories.
            bool hascontent = (elem.Attributes["hascontent"] != null);

            if (hascontent)
            {
                // Non-ESD trees, and any base path containing "layouts - blanks", give items
                // flagged non-ESD. Otherwise items take IsESDVersion and are never marked as blank
                // templates.
                if (!IsESDVersion || basepath.ToLower().Contains("layouts - blanks"))
                {
                    int idx = 1;
                    foreach (XmlElement imgElem in elem.ChildNodes) {
                        DiskContentItem dci = CreateContentInstance();
                        dci.Name = imgElem.Attributes["name"].Value;
                        dci.Parent = cate;
                        dci.ContentPath = cate.Path;
                        dci.IsESDVersion = false;
                        dci.ContentIndex = idx;
                        dci.IsBlankTemplate = cate.Path.ToLower().Contains("- blanks");
                        cate.ContentChildren.Add(dci);
                        // Example: path attribute "Art\\dogs.lax" and the third child give
                        // ContentId "Art\\dogs.lax?3"; with no path attribute it is "?3". The
                        // number is 1-based, matching ContentIndex.
                        dci.ContentId = (xploc != null ? xploc.Value : "") + '?' + idx;
                        idx++;
                    }
                }
                else
                {
                    int idx = 1;
                    foreach (XmlElement imgElem in elem.ChildNodes) {
                        DiskContentItem dci = CreateContentInstance();
                        dci.Name = imgElem.Attributes["name"].Value;
                        dci.Parent = cate;
                        dci.ContentPath = cate.Path;
                        dci.IsESDVersion = IsESDVersion;
                        dci.ContentIndex = idx;
                        dci.IsBlankTemplate = false;
                        cate.ContentChildren.Add(dci);
                        dci.ContentId = (xploc != null ? xploc.Value : "") + '?' + dci.ContentIndex;
                        idx++;
                    }
                }
            } else {
                foreach (XmlElement catElem in elem.ChildNodes) {
                    DiskCategoryItem dcat = CreateCategoryInstance();
                    dcat.Parent = cate;
                    dcat.IsESDVersion = IsESDVersion;
                    // Each child needs its own copy, because search, index loading and favorite
                    // marking on that child read basepath from the child.
                    dcat.basepath = basepath;
                    cate.CategoryChildren.Add(dcat);
                    LoadCategoryNode(catElem, dcat, rootPath);
                }
            }
        }

        #endregion

        #region Favorite Supporting

        /// <summary>
        /// Null until LoadFavorites runs. SaveFavorites writes to this path, so LoadFavorites must
        /// come first.
        /// </summary>
        string _favoriteStoragePath = null;

        /// <summary>
        /// Load user favorite information from favorite xml
        /// </summary>
        /// <param name="filename">favorite xml path</param>
        public void LoadFavorites(string filename)
        {
            // Stored before the existence check, so a missing file still gives a later
            // SaveFavorites a place to create it.
            _favoriteStoragePath = filename;

            if (!File.Exists(filename)) return;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                System.Xml.XmlNodeList notelist = doc.GetElementsByTagName("favorite");

                Dictionary<string, List<int>> favoriteMap = new Dictionary<string, List<int>>();

                foreach (XmlElement elm in notelist)
                {
                    string path = elm.Attributes["path"].Value;
                    if (!favoriteMap.ContainsKey(path)) favoriteMap.Add(path, new List<int>());
                    // A missing attribute or a non-numeric index throws into the empty catch below
                    // before MarkFavoriteFlag runs, so one bad entry leaves nothing marked.
                    favoriteMap[path].Add(int.Parse(elm.Attributes["index"].Value));
                }

                MarkFavoriteFlag(favoriteMap);
            }
            catch { }
        }

        /// <summary>
        /// Stored indexes are 1-based, matching ContentIndex, in ESD layouts as elsewhere. An
        /// index out of range ends marking for the rest of that node.
        /// </summary>
        private void MarkFavoriteFlag(Dictionary<string, List<int>> favorateMap)
        {
            if (this.ContentChildren.Count > 0)
            {
                // The lookup is exact and case-sensitive against Path. It matches because saved
                // entries use ContentPath, which LoadCategoryNode sets to the category's Path.
                if (favorateMap.ContainsKey(this.Path))
                {
                    List<int> favorateIndex = favorateMap[this.Path];
                    try
                    {
                        foreach (int idx in favorateIndex)
                        {
                            if (!IsESDVersion)
                                (this.ContentChildren[idx - 1] as DiskContentItem).IsFavorite = true;
                            else
                            {
                                //DataPack calls GetContentCategoryList with ESD version, so there's no way
                                //to tell if it's DataPackCategoryItem. Unfortunately, need use a different
                                //method to decide if it's Template/Layout
                                if (basepath.ToLower().Contains("layouts")) //Layout also stores the 1-based ContentIndex
                                    (this.ContentChildren[idx - 1] as DiskContentItem).IsFavorite = true;
                                else
                                    (this.ContentChildren[idx - 1] as DiskContentItem).IsFavorite = true;
                            }
                        }
                    }
                    catch { }
                }
            }
            else
            {
                foreach (DiskCategoryItem child in this.CategoryChildren)
                {
                    child.MarkFavoriteFlag(favorateMap);
                }
            }
        }

        /// <summary>
        /// Get user favorite content item list
        /// </summary>
        /// <returns></returns>
        public List<ContentBroswer.Core.ContentItem> GetFavorites()
        {
            List<ContentBroswer.Core.ContentItem> result = new List<ContentBroswer.Core.ContentItem>();
            GetFavoritesRecursively(result);
            return result;
        }

        public void GetFavoritesRecursively(List<ContentBroswer.Core.ContentItem> list)
        {
            if (this.ContentChildren.Count > 0)
            {
                foreach (DiskContentItem ci in this.ContentChildren)
                {
                    if (ci.IsFavorite)
                        list.Add(ci);
                }
            }
            else
            {
                foreach (DiskCategoryItem child in this.CategoryChildren)
                {
                    child.GetFavoritesRecursively(list);
                }
            }
        }

        /// <summary>
        /// Save favorite information to xml
        /// </summary>
        public void SaveFavorites()
        {
            // Rewrites the whole file from the current IsFavorite flags across this subtree, so an
            // item unflagged before saving drops out of the file.
            XmlTextWriter writer = new XmlTextWriter(_favoriteStoragePath, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();
            writer.WriteStartElement("favorites");

            BuildFavoriteXmlNode(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        private void BuildFavoriteXmlNode(XmlTextWriter writer)
        {
            if (this.ContentChildren.Count > 0)
            {
                foreach (DiskContentItem dci in this.ContentChildren)
                {
                    if (dci.IsFavorite)
                    {
                        writer.WriteStartElement("favorite");
                        // Path and 1-based index form the same pair that LoadFavorites reads back
                        // and MarkFavoriteFlag matches against category Path.
                        writer.WriteAttributeString("path", dci.ContentPath);
                        writer.WriteAttributeString("index", dci.ContentIndex.ToString());
                        writer.WriteEndElement();
                    }
                }
            }
            else
            {
                foreach (DiskCategoryItem dcat in this.CategoryChildren)
                {
                    dcat.BuildFavoriteXmlNode(writer);
                }
            }
        }

        #endregion
    }
}
