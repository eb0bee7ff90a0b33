/*
 * Plain holder for one XML element's name and its inner text.
 */
namespace DebugPlugIn
{
    public class XmlNoteItem
    {
        public string name;
        public string value;

        public XmlNoteItem(string _name, string _value)
        {
            name = _name;
            value = _value;
        }
    }
}
