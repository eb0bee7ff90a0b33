namespace PlugInInterface
{
    /// <summary>
    /// Contract of a debug panel: LoadComponent hands back the element to show, and
    /// InitDetectorInstance binds the panel to a detector (false when it cannot serve it).
    /// </summary>
    public interface IPlugIn
    {
        object LoadComponent();

        bool InitDetectorInstance(object obj);
    }
}
