/*
 * Writes an object to an XML file with XmlSerializer and reads it back, picking the reader by file
 * extension. LoadFromXml hands any path ending in ".cfg" to LoadFromEncryptedXml. That method
 * first turns the file's text of two-digit hex pairs back into ASCII with the nested
 * StringBytesConverter, then deserializes it. StringToBinary produces that hex form, but SaveToXml
 * itself writes plain XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;



namespace iDetector.AttrVisibilityManager
{
    class XmlSerializerHelper
    {
        public static void SaveToXml(string filePath, object sourceObj, Type type = null, string xmlRootName = "")
        {
            // A blank path or a null object returns silently, so the caller gets no sign that
            // nothing was written.
            if (string.IsNullOrWhiteSpace(filePath) || sourceObj == null)
            {
                return;
            }

            type = type == null ? sourceObj.GetType() : type;

            using (StreamWriter sw = new StreamWriter(filePath))
            {
                // A non-blank xmlRootName replaces the root element name, and reading such a file
                // back needs a serializer built with the same root attribute.
                System.Xml.Serialization.XmlSerializer serializer = string.IsNullOrWhiteSpace(xmlRootName) ?
                    new System.Xml.Serialization.XmlSerializer(type) :
                    new System.Xml.Serialization.XmlSerializer(type, new System.Xml.Serialization.XmlRootAttribute(xmlRootName));
                serializer.Serialize(sw, sourceObj);
            }
        }

        public static object LoadFromXml(string filePath, Type type)
        {
            // The extension test is case-sensitive: "a.cfg" takes the hex route, while "a.CFG" is
            // parsed as plain XML.
            if (filePath.EndsWith(".cfg"))
            {
                return LoadFromEncryptedXml(filePath, type);
            }

            object resultObj = null;
            // A missing file yields null instead of an exception, but malformed XML still throws
            // from Deserialize.
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(type);
                    resultObj = serializer.Deserialize(sr);
                }
            }

            return resultObj;
        }
        public static object LoadFromEncryptedXml(string filePath, Type type)
        {

            object resultObj = null;
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string xmlStr = StringBytesConverter.BinaryToString(sr.ReadToEnd());
                    using (StringReader srXml = new StringReader(xmlStr))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(type);
                        resultObj = serializer.Deserialize(srXml);
                    }
                }
            }

            return resultObj;
        }


        class StringBytesConverter
        {
            /// <summary>
            /// Each ASCII byte becomes two lower-case hex digits, so "AB" gives "4142". Non-ASCII
            /// characters are turned into '?' before this step.
            /// </summary>
            public static string StringToBinary(string str)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(str);
                StringBuilder strBinary = new StringBuilder(bytes.Length * 8);
                foreach (var byteItem in bytes)
                {
                    strBinary.Append(Convert.ToString(byteItem, 16).PadLeft(2, '0'));
                }

                return strBinary.ToString();
            }

            public static string BinaryToString(string str)
            {
                // Regex.Match returns only the first run of consecutive pairs, and each capture of
                // group 1 is one pair. So "4142" gives "41" and "42", which decode to "AB", and
                // any text after that first run is ignored.
                CaptureCollection cs = Regex.Match(str, @"([0-f]{2})+").Groups[1].Captures;
                Byte[] bytes = new Byte[cs.Count];
                for (int i = 0; i < cs.Count; i++)
                    bytes[i] = Convert.ToByte(cs[i].Value, 16);
                return Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            }
        }
    }

}
