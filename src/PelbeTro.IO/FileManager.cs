/*
 * Keeps one shared registry of file sources, each registered under a text id, and routes paths of
 * the form "[id]://[path]" to them. A request splits the path at "://" and collects every source
 * registered under that id; several sources can share an id when added with add set. Depending on
 * the method, it then merges the answers of those sources in list order or takes the first one
 * that succeeds. Several read and name methods also accept a path without an id: Find searches all
 * sources, trying ids that answered recently first, and the sources under the id it returns are
 * used. Adding, removing and searching lock the source list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PelbeTro.Utilities.Helpers;
using System.Windows.Controls;

namespace PelbeTro.IO {
    public class FileManager {
        /// <summary>
        /// Created once when the type initializes and returned by Current.
        /// </summary>
        private static FileManager _fileManager = new FileManager();
        // liste des systèmes de fichiers ajoutés
        private List<FileSystem> _fs = new List<FileSystem>();
        // derniers systèmes de fichiers où une recherche a abouti
        private List<string> _lastSearchedFileSystem = new List<string>();
        // liste des system de fiichiers
        public List<FileSystem> FileSystems {
            // Returns the list object itself, so callers see later Assign and Desassign changes.
            get { return _fs; }
        }
        // recherche un system de fichier via son id
        public FileSystem this[string id] {
            get {
                // Returns the first source whose Name equals id with ordinal, case-sensitive
                // comparison; other sources sharing the id are not reachable through the indexer.
                FileSystem f = null;
                foreach (FileSystem fs in _fs)
                    if (fs.Name == id) {
                        f = fs;
                        break;
                    }
                // An unknown id throws IndexOutOfRangeException instead of returning null, unlike
                // FindFileSystem.
                if (f == null)
                    throw new IndexOutOfRangeException("\"" + id + "\" Not Found !");

                return f;
            }
        }
        // vérifie la présence d'un system de fichier
        public bool Contains(string id) {
            foreach (FileSystem fs in _fs)
                if (fs.Name == id)
                    return true;

            return false;
        }

        // retourne le manager courant
        public static FileManager Current {
            get {
                return _fileManager;
            }
        }

        // constructeur protégé
        protected FileManager() { }

        // retourne les systèmes de fichier correspondant au path
        public FileSystem[] GetFileSystems(string path, out string p) {
            if (path.Contains("://") == false)
                throw new ArgumentException("path is not well-formatted, usage '[id]://[path]'.");

            string[] args = StringHelper.Split(path, "://");
            List<FileSystem> l = new List<FileSystem>();
            foreach (FileSystem fs in _fs)
                if (fs.Name == args[0])
                    l.Add(fs);

            // A path that ends right after the separator can split into a single piece, so p falls
            // back to the empty string.
            p = (args.Length >= 2) ? args[1] : "";

            // An id with no registered source gives an empty array, not an exception; callers that
            // index [0] meet that case.
            return l.ToArray();
        }

        // retourne le système de fichier correspondant au path
        public FileSystem FindFileSystem(string path, out string p) {
            if (path.Contains("://") == false)
                throw new ArgumentException("path is not well-formatted, usage '[id]://[path]'.");

            string[] args = StringHelper.Split(path, "://");
            FileSystem fs = null;
            p = (args.Length >= 2) ? args[1] : "";
            // Unlike GetFileSystems, a source is returned only when its Find reports the file; the
            // result is null when no source does.
            foreach (FileSystem mfs in _fs)
                if (mfs.Name == args[0] && mfs.Find(p)) {
                    fs = mfs;
                    break;
                }

            return fs;
        }

        // ajoute un système de fichier
        public void Assign(string id, FileSystem fileSystem) {
            Assign(id, fileSystem, false);
        }

        // ajoute un système de fichier
        public void Assign(string id, FileSystem fileSystem, bool add) {
            // Desassign, DesassignAll and Find take the same lock, so the list does not change
            // while they run.
            lock (_fs) {
                bool assigned = false;
                // With add false, the first source already using id is replaced in place. With add
                // true the loop stops without replacing, the new source is appended, and the id
                // then names several sources, all of which GetFileSystems returns.
                for (int i = 0; i < _fs.Count; i++)
                    if (_fs[i].Name == id) {
                        if (add)
                            break;

                        _fs[i] = fileSystem;
                        // Every lookup compares Name, and the id is written into it. A source
                        // object assigned under two ids therefore ends up with only the last one,
                        // even in its first slot.
                        fileSystem.Name = id;
                        assigned = true;
                        break;
                    }

                if (assigned == false) {
                    _fs.Add(fileSystem);
                    fileSystem.Name = id;
                }

                // The list is re-sorted after each change using FileSystem's default ordering,
                // which sets the order in which sources sharing an id are tried.
                _fs.Sort();
            }
        }

        // suipprime un système de fichier
        public void Desassign(string id) {
            lock (_fs) {
                // Removes only the first source with this id; any others added under it with add
                // true stay registered.
                for (int i = 0; i < _fs.Count; i++)
                    if (_fs[i].Name == id) {
                        _fs.RemoveAt(i);
                        break;
                    }

            }
        }

        // suipprime tous les systèmes de fichier
        public void DesassignAll() {
            lock (_fs) {
                // _lastSearchedFileSystem is left as is; Find skips names that are no longer
                // registered.
                _fs.Clear();
            }
        }


        // ajoute un système de fichier
        public void Assign(string id, Uri uri) {
            // Only file: URIs are accepted; any other scheme throws UriFormatException.
            switch (uri.Scheme) {
                case "file":
                    // The extension test is case-sensitive: ".../a.zip" becomes a ZipFileSystem,
                    // while ".../a.ZIP" or a folder becomes a LocalFileSystem. Either one replaces
                    // an existing source with this id.
                    switch (System.IO.Path.GetExtension(uri.AbsolutePath))
                    {
                        case ".zip":
                            Assign(id, new ZipFileSystem(uri));
                            break;
                        default:
                            Assign(id, new LocalFileSystem(uri));
                            break;
                    }
                    break;
                default:
                    throw new UriFormatException("The uri must be a file.");
            }
        }

        // retourne les chemins
        public List<string> GetPaths(string path, bool recurse) {
            string p;
            // Results from every source under the id are concatenated with no id prefix and no
            // duplicate removal.
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            if (fses.Length > 0) {
                foreach (FileSystem fs in fses)
                    l.AddRange(fs.GetPath(p, recurse));
            }

            return l;
        }

        // retourne les chemins
        public string[] GetDirectories(string path, bool recurse) {
            string p;
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            if (fses.Length > 0) {
                foreach (FileSystem fs in fses)
                    l.AddRange(fs.GetPath(p, recurse));

                // Each path gets the id prefix again. fses[0].Name serves for all of them, since
                // every returned source shares the id.
                for (int i = 0; i < l.Count; i++)
                    l[i] = fses[0].Name + "://" + l[i];
            }

            return l.ToArray();
        }

        // retourne les chemins
        public string[] GetDirectoriesWithDisplayNames(string path, bool recurse, out string[] displayNames) {
            string p;
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            List<string> names = new List<string>();
            if (fses.Length > 0)
            {
                foreach (FileSystem fs in fses)
                {

                    string[] displaynames = null;
                    List<string> newL = null;
                    // If a source's display-name listing throws, it falls back to plain GetPath
                    // and each path is used as its own display name. If that also throws, the
                    // source adds nothing.
                    try
                    {
                        newL = fs.GetDirectoriesWithDisplayNames(p, recurse, out displaynames);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            newL = fs.GetPath(p, recurse);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (newL != null && newL.Count > 0)
                    {
                        // A path already collected from an earlier source is skipped together with
                        // its display name, which keeps names aligned with l by index.
                        for (int i = 0; i < newL.Count; i++)
                            if (!l.Contains(newL[i]))
                            {
                                l.Add(newL[i]);
                                names.Add(displaynames != null  ? displaynames[i] : newL[i]);
                            }
                    }
                }

                string fsName = fses[0].Name + "://";
                string fsDisplayName = fses[0].DisplayName + "://";

                for (int i = 0; i < l.Count; i++)
                {
                    l[i] = l[i].Insert(0, fsName);
                    names[i] = names[i].Insert(0, fsDisplayName);
                }
            }

            displayNames = names.ToArray();
            return l.ToArray();
        }

        // retourne les chemins
        public string[] GetFilesWithDisplayNames(string path, string pattern, bool recurse, out string[] displayNames) {
            string p;
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            List<string> names = new List<string>();
            if (fses.Length > 0) {
                foreach (FileSystem fs in fses) {

                    string[] displaynames = null;
                    List<string> newL = null;
                    try {
                        // Same fallback as the directory version: plain GetFiles is used when the
                        // display-name call throws, and a source that fails both adds nothing.
                        newL = fs.GetFilesWithDisplayNames(p, pattern, recurse, out displaynames);
                    } catch (Exception) {
                        try {
                            newL = fs.GetFiles(p, pattern, recurse);
                        } catch (Exception) {
                        }
                    }
                    // No duplicates are removed here, and display names are appended as a whole
                    // array. l and names stay aligned index by index only while each source
                    // returns one name per file.
                    if (newL != null && newL.Count > 0) {
                        l.AddRange(newL);
                        if (displaynames == null)
                        {
                            foreach (string value in newL)
                                names.Add(value);
                        }
                        else
                        {
                            names.AddRange(displaynames);
                        }
                    }
                }
                for (int i = 0; i < l.Count; i++)
                {
                    l[i] = fses[0].Name + "://" + l[i];
                    names[i] = fses[0].DisplayName + "://" + names[i];
                }
            }

            displayNames = names.ToArray();
            return l.ToArray();
        }

        // retourne les chemins
        public List<string> GetPaths(string path) {
            return GetPaths(path, false);
        }

        // retourne les chemins
        public List<string> GetFiles(string path, string pattern, bool recurse) {
            string p;
            // Paths come back without the id prefix; GetFiles2 returns the same list with the
            // prefix.
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            if (fses.Length > 0) {
                foreach (FileSystem fs in fses)
                    l.AddRange(fs.GetFiles(p, pattern, recurse));
            }

            return l;
        }

        // retourne les chemins
        public string[] GetFiles2(string path, string pattern, bool recurse) {
            string p;
            FileSystem[] fses = GetFileSystems(path, out p);
            List<string> l = new List<string>();
            if (fses.Length > 0) {
                foreach (FileSystem fs in fses)
                    l.AddRange(fs.GetFiles(p, pattern, recurse));

                for (int i = 0; i < l.Count; i++)
                    l[i] = fses[0].Name + "://" + l[i];
            }

            return l.ToArray();
        }


        // retourne les chemins
        public List<string> GetFiles(string path, string patern) {
            return GetFiles(path, patern, false);
        }

        // retourne les chemins
        public List<string> GetFiles(string path, bool recursion) {
            // An empty pattern is passed to each source as is; what it matches depends on the
            // source.
            return GetFiles(path, "", recursion);
        }

        // retourne les chemins
        public List<string> GetFiles(string path) {
            return GetFiles(path, "", false);
        }
        // recherche le système de fichier contenant un fichier
        public string Find(string file) {
            return Find(file, null);
        }

        // cherche le système de fichier contenant un fichier
        public string Find(string file, Type type) {
            // Resolves a file to the id of a source that holds it, or "" when none is found.
            string result = "";
            lock (_fs) {
                string p;
                FileSystem[] fses;
                // A path with "://" returns its id without checking that the file exists. When no
                // source has that id, fses[0] throws and the full string is searched for below
                // instead.
                try {
                    fses = GetFileSystems(file, out p);
                    result = fses[0].Name;
                    return result;
                } catch (Exception) {
                    // Ids that answered before are tried first, most recent first, and names no
                    // longer registered are skipped. The type filter compares exact runtime types,
                    // so subclasses do not match. An exception from Find in this loop leaves the
                    // method.
                    foreach (string s in _lastSearchedFileSystem) {
                        if (Contains(s)) {
                            foreach (FileSystem f in _fs)
                            if (f.Name == s && (type == null || type == f.GetType()))
                                if (f.Find(file)) {
                                    // The id is moved to the front. The list is changed while it
                                    // is being enumerated, but the method returns at once, so the
                                    // enumeration does not continue.
                                    if (this._lastSearchedFileSystem.Contains(s))
                                        _lastSearchedFileSystem.Remove(s);

                                    _lastSearchedFileSystem.Insert(0, s);

                                    result = s;
                                    return result;
                                }
                        }
                    }
                    // Each remaining source is probed once; an exception from its Find is ignored
                    // here.
                    foreach (FileSystem ffs in this._fs)
                        if (!this._lastSearchedFileSystem.Contains(ffs.Name))
                            if (type == null || type == ffs.GetType())
                                try {
                                    if (ffs.Find(file)) {
                                        // Recording the id at the front makes the next search try
                                        // it first. After hits on "b" and then "a", the order is
                                        // a, b.
                                        this._lastSearchedFileSystem.Insert(0, ffs.Name);
                                        result = ffs.Name;
                                        return result;
                                    }
                                } catch (Exception) {
                                }
                }
            }
            return "";
        }

        public void Delete(string filename)
        {
            string p;
            // The inner path is deleted on every source under the id; a path without "://" throws
            // ArgumentException.
            var fileSystems = GetFileSystems(filename, out p);
            foreach (var fileSystem in fileSystems)
                fileSystem.Delete(p);
        }

        // retourne le nom d'affichage d'un répertoire
        public string GetDirectoryDisplayName(string path) {
            // p is preset so it still holds the given path when GetFileSystems throws before
            // writing it.
            string p = path;
            FileSystem[] fss = null;
            // An explicit id is used as given. Otherwise the path is searched among all sources,
            // and the sources under the id found handle it with the unprefixed path.
            try {
                fss = GetFileSystems(path, out p);
            } catch (Exception) {
                string s = Find(path);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            string result = "";

            if (fss != null)
                foreach (FileSystem fs in fss)
                    try {
                        // The first source whose GetPath call returns without throwing supplies
                        // the name, prefixed with its DisplayName; the result stays "" when none
                        // does.
                        List<string> l = fs.GetPath(p, false);
                        if (l.Count >= 0) {
                            result = fs.DisplayName + "://" + fs.GetDirectoryDisplayName(p);
                            break;
                        }
                    } catch (Exception) {
                    }

            return result;
        }

        // retourne le nom d'un fichier
        public string GetFileDisplayName(string file) {
            string p = file;
            FileSystem[] fss = null;
            try {
                fss = GetFileSystems(file, out p);
            } catch (Exception) {
                string s = Find(file);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            string result = "";

            if (fss != null) {
                // A source is asked for the name only when its Find reports the file; an exception
                // from Find is not caught here.
                foreach (FileSystem fs in fss)
                    if (fs.Find(p)) {
                        result = fs.DisplayName + "://" + fs.GetFileDisplayName(p);
                        break;
                    }
            }

            return result;
        }

        // lit et renvoi une image
        public Stream Read(string file, bool forceMemory) {
            // On failure, an empty name gives null and any other name rethrows the exception.
            try {
                FileSystemInfos infos;
                return Read(file, forceMemory, out infos);
            } catch (Exception ex) {
                if (file.Length == 0)
                    return null;
                throw ex;
            }
        }

        // reads and returns an image
        public Stream Read(string file, bool forceMemory, out FileSystemInfos infos) {
            infos = null;
            string p = file;
            FileSystem[] fss = null;
            try {
                fss = GetFileSystems(file, out p);
            } catch (Exception) {
                string s = Find(file);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            // Sources are tried in list order and the first non-null stream wins. A source that
            // throws or returns null is skipped, and the result is null when none supplies a
            // stream.
            if (fss != null)
                foreach (FileSystem fs in fss)
                    try {
                        Stream result = fs.Read(p, forceMemory, out infos);
                        if (result != null)
                            return result;
                    } catch (Exception) {
                    }
            return null;
        }

        // lit et renvoi une miniature
        public Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos) {
            // Same source resolution and first-non-null rule as Read, but asks each source for a
            // thumbnail.
            infos = null;
            string p = file;
            FileSystem[] fss = null;
            try {
                fss = GetFileSystems(file, out p);
            } catch (Exception) {
                string s = Find(file);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            if (fss != null)
                foreach (FileSystem fs in fss)
                    try {
                        Stream result = fs.ReadThumb(p, forceMemory, out infos);
                        if (result != null)
                            return result;
                    } catch (Exception) {
                    }
            return null;
        }

        // lit et renvoi la miniature d'un dossier
        public Stream ReadFolderThumb(string path) {
            string p = path;
            FileSystem[] fss = null;
            try {
                fss = GetFileSystems(path, out p);
            } catch (Exception) {
                string s = Find(path);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            if (fss != null)
                foreach (FileSystem fs in fss)
                    try {
                        // Each source is asked for the folder's thumbnail; the first non-null
                        // stream is returned.
                        Stream result = fs.ReadFolderThumb(p);
                        if (result != null)
                            return result;
                    } catch (Exception) {
                    }
            return null;
        }
        
        // vérifie l'existence d'un fichier
        public bool Exists(string file) {
            // Only paths with an explicit id are checked. A bare path, an unknown id or any
            // exception gives false, with no search.
            string p = file;
            try {
                FileSystem[] fss = GetFileSystems(file, out p);
                foreach (FileSystem fs in fss)
                    if (fs.Find(p))
                        return true;

                return false;
            } catch (Exception) {
                return false;
            }
        }
        // lit et renvoi une image
        public Stream Read(string file) {
            // forceMemory defaults to true.
            return Read(file, true);
        }
        // retourne la taille d'une image
        public Size GetSize(string file, bool forceMemory, out FileSystemInfos infos) {
            infos = null;
            string p = file;
            Size size = new System.Windows.Size(0, 0);
            FileSystem[] fss = null;
            try {
                fss = GetFileSystems(file, out p);
            } catch (Exception) {
                string s = Find(file);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            // The first source whose GetSize does not throw decides, even when it reports 0 by 0.
            // Size(0, 0) is returned when every source throws or none is resolved.
            if (fss != null)
                foreach (FileSystem fs in fss)
                    try {
                        return fs.GetSize(p, forceMemory, out infos);
                    } catch (Exception) {
                        continue;
                    }
            return size;
        }
        // sauvegarde un fichier
        public void Save(Stream file, string path) {
            string p;
            // Writes to the first source under the id only. An unknown id makes fss[0] throw
            // IndexOutOfRangeException, and a bare path throws ArgumentException.
            FileSystem[] fss = GetFileSystems(path, out p);
            fss[0].Save(file, p);
        }

        // get the image dimensions
        public bool GetImageSize(string file, out int width, out int height)
        {
            width = 0;
            height = 0;
            string p = file;
            FileSystem[] fss = null;
            try
            {
                fss = GetFileSystems(file, out p);
            }
            catch (Exception)
            {
                string s = Find(file);
                if (s.Length > 0 && this.Contains(s))
                    fss = _fs.FindAll(x => x.Name == s).ToArray();
            }

            if (fss != null)
                foreach (FileSystem fs in fss)
                {
                    // Returns true at the first source that reports a size. When all report false,
                    // width and height hold what the last source wrote, or 0 when no source was
                    // tried; exceptions from a source are not caught here.
                    if (fs.GetImageSize(p, out width, out height))
                        return true;
                }
            return false;
        }
    }
}
