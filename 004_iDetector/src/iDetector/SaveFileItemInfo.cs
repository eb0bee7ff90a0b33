/*
 * Holds the default extension and dialog filter that SaveFile offers for each source file type.
 */
namespace iDetector
{
    internal struct SaveFileItemInfo
    {
        public string DefaultExt;

        public string Filter;

        public SaveFileItemInfo(string defaultExt_, string filter_)
        {
            DefaultExt = defaultExt_;
            Filter = filter_;
        }
    }
}
