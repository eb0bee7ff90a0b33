/*
 * Adds an extension to XmlParser that lists the children of the document's second top-level node
 * as name and inner-text pairs. It returns an empty list when that node or the first one is
 * missing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using iDetector;
using System.Xml;

namespace DebugPlugIn
{
    static class ExtendXmlParser
    {
        public static List<XmlNoteItem> GetAllNotes(this XmlParser xmlParser)
        {
            var noteList = new List<XmlNoteItem>();

            if (xmlParser.xmlDoc.FirstChild == null)
            {
                return noteList;
            }

            // The first top-level node is skipped. When the file starts with an XML declaration,
            // the second node is the root element.
            XmlNode root = xmlParser.xmlDoc.FirstChild.NextSibling;
            if (root == null)
            {
                return noteList;
            }

            if (root.HasChildNodes )
            {
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    noteList.Add(new XmlNoteItem(root.ChildNodes[i].Name, root.ChildNodes[i].InnerText));
                }
            }

            return noteList;
        }
    }
}
