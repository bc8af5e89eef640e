/*
 * Describes where an XmlNode sits in its document: its 1-based index among the parent's children,
 * an XPath of element names with same-name sibling indexes, each ancestor prefix of that XPath,
 * its depth, and an ancestor picked by depth. GetNodeXPath walks upward and prepends one step for
 * each element or attribute until it reaches the document node. GetParentsXPath splits that
 * output, and GetParentFromLevel expects levels computed by GetNodeLevel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace PelbeTro.Utilities.Helpers
{
    public static class XmlHelper
    {
        public static int GetNodePosition(XmlNode node)
        {
            // Direct children of the document return 1 without any scan.
            if (node.ParentNode is XmlDocument)
            {
                return 1;
            }
            // ChildNodes also holds text and comment nodes, so they count toward the index;
            // reference equality tells apart siblings with equal content.
            for (int i = 0; i < node.ParentNode.ChildNodes.Count; ++i)
            {
                if (object.ReferenceEquals(node.ParentNode.ChildNodes[i], node))
                {
                    return i + 1;
                }
            }
            throw new ArgumentException("Couldn't find node within parent");
        }

        private static int GetElementPosition(XmlNode node)
        {
            int position = 1;
            // Only preceding elements with the same Name count, e.g. the third <item> after two
            // earlier <item>s gives 3.
            for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
            {
                if (sibling.NodeType == XmlNodeType.Element && sibling.Name == node.Name)
                    ++position;
            }
            return position;
        }

        public static string GetNodeXPath(XmlNode node)
        {
            var builder = new StringBuilder();
            while (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute:
                        builder.Insert(0, "/@" + node.Name);
                        // An attribute has no ParentNode, so the walk goes on through its owning
                        // element.
                        node = ((XmlAttribute)node).OwnerElement;
                        break;
                    case XmlNodeType.Element:
                        // Calculate the position of the current node among its same-named sibling elements
                        int position = GetElementPosition(node);

                        // Prefix the xpath with the current node
                        builder.Insert(0, "/" + node.Name + "[" + position + "]");

                        // Setup to go to the parent node
                        node = node.ParentNode;
                        break;
                    // Reaching the document ends the path, e.g. "/root[1]/item[2]/@id".
                    case XmlNodeType.Document:
                        return builder.ToString();
                    default:
                        // Text, comment and other node kinds are rejected.
                        throw new ArgumentException("Only elements and attributes are supported");
                }
            }

            // Reached when the parent chain ends without a document, as for a detached node.
            throw new ArgumentException("Node was not in a document");
        }

        public static List<string> GetParentsXPath(XmlNode node)
        {
            List<string> xPaths = new List<string>();
            string xPath = GetNodeXPath(node);
            int pos = 0;
            // Searching from pos + 1 skips the leading slash; for "/a[1]/b[2]/@id" this adds
            // "/a[1]" and "/a[1]/b[2]", then the full path.
            while ((pos = xPath.IndexOf('/', pos + 1)) > 0)
            {
                xPaths.Add(xPath.Substring(0, pos));
            }
            xPaths.Add(xPath);
            return xPaths;
        }

        /// <summary>
        /// Counts ParentNode steps until null: the document itself is 0 and its root element is 1.
        /// </summary>
        public static int GetNodeLevel(XmlNode node)
        {
            int nodeLevel = 0;
            while (true)
            {
                node = node.ParentNode;
                if (node == null)
                    break;
                ++nodeLevel;
            }
            return nodeLevel;
        }

        public static XmlNode GetParentFromLevel(XmlNode node, int parentLevel, int nodeLevel)
        {
            if (parentLevel >= nodeLevel)
                return (XmlNode)null;
            // E.g. a node at level 4 with parentLevel 2 climbs two parents.
            int num = nodeLevel - parentLevel;
            while (--num >= 0)
                node = node.ParentNode;
            return node;
        }    
    }
}
