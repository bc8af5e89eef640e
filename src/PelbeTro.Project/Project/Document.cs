/*
 * Keeps one current IDocument in a static slot that any code can read or replace through Current.
 */
#pragma warning disable 0649

using PelbeTro.IO;
using System.Windows;
using System.Xml.Serialization;
using PelbeTro.Project.Design.Animation;

namespace PelbeTro.Project
{
    public class Document
    {
        private static IDocument _current;
        public static IDocument Current { get { return Document._current; } set { Document._current = value; } }

    }
}
