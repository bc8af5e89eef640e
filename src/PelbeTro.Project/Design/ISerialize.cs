/*
 * Saves and loads an object's state through an XML element inside a package.
 */
using System.Xml;
using System.IO.Packaging;

namespace PelbeTro.Design
{
    public interface ISerialize
    {
        void Save(Package package, XmlElement element);
        void Load(Package package, XmlElement element);
    }
}
