using System;
using System.Collections.Generic;
using PelbeTro.IO;

namespace Template.FileSystem
{
    /// <summary>
    /// One folder of Data\WizardTemplates as a template source: like a template database, the
    /// folder is one category (its name) and its files are the templates. The files are given with
    /// their full path, as Templates opens the package at the path after "://".
    /// </summary>
    public class TemplateFileSystem : LocalFileSystem
    {
        public TemplateFileSystem(Uri uri)
            : base(uri)
        {
        }

        public override List<string> GetPath(string path, bool recursion)
        {
            List<string> retour = new List<string>();

            // At the root the folder name is the only category; it has no sub category.
            if (path.Length == 0 || path == "." || path == "/" || path == "\\")
                retour.Add(System.IO.Path.GetFileName(Uri.LocalPath.TrimEnd('\\', '/')));

            return retour;
        }

        public override List<string> GetFiles(string path, string patern, bool recursion)
        {
            List<string> retour = base.GetFiles(path, patern, recursion);

            for (int i = 0; i < retour.Count; i++)
                retour[i] = System.IO.Path.Combine(Uri.LocalPath, retour[i]);

            return retour;
        }
    }
}
