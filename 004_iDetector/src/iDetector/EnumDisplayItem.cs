namespace iDetector
{
    /// <summary>
    /// One entry of an SDK enum as a combo box shows it.
    /// </summary>
    public class EnumDisplayItem
    {
        public string Label { get; set; }
        public int Val { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// One row of a parameter table: its label, the attribute it reads and the one it writes.
    /// </summary>
    public class AttrItem
    {
        public string Label { get; set; }
        public int ReadAttrID { get; set; }
        public int WriteAttrID { get; set; }
        public bool IsBooleanVal { get; set; }

        public AttrItem(string label, int readAttrID, int writeAttrID, bool isBooleanVal)
        {
            Label = label;
            ReadAttrID = readAttrID;
            WriteAttrID = writeAttrID;
            IsBooleanVal = isBooleanVal;
        }
    }
}
