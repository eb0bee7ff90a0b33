using System.Linq;
using iDetector;
using iDetector.CorrectExUI.ViewModel;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// The earlier wizard's loader of saved defect files: groupNumbers groups of the same size,
    /// loaded by the current wizard's loader.
    /// </summary>
    public class SyncLoadLocalDefectTemporaryFile : SyncLoadLocalDefectTemporaryFileEx
    {
        public SyncLoadLocalDefectTemporaryFile(DetectorInfo detector, string filePath, int groupNumbers, int oneGroupDefectImageNumber, int timeoutSeconds)
            : base(detector, filePath, Enumerable.Repeat(oneGroupDefectImageNumber, groupNumbers).ToList(), timeoutSeconds)
        {
        }
    }
}
