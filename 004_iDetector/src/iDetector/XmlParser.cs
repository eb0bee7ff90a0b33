using System;
using System.Collections.Generic;
using System.Xml;

namespace iDetector
{
    /// <summary>
    /// Reads values out of an XML file or string by XPath.
    /// </summary>
    public class XmlParser
    {
        public XmlDocument xmlDoc = new XmlDocument();

        public bool Load(string filePath)
        {
            try
            {
                xmlDoc.Load(filePath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Load xml {0} failed: {1}", filePath, ex.Message);
                return false;
            }
        }

        public bool LoadXml(string xml)
        {
            try
            {
                xmlDoc.LoadXml(xml);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Load xml failed: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>The inner text of every node the path selects, in document order.</summary>
        public List<string> GetNodes(string xpath)
        {
            List<string> values = new List<string>();
            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    values.Add(node.InnerText);
                }
            }
            return values;
        }

        /// <summary>The inner text of the first node the path selects, or "" when there is none.</summary>
        public string GetSingleNoteValue(string xpath)
        {
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            return node == null ? "" : node.InnerText;
        }
    }
}
