namespace DetectorCorrect
{
    /// <summary>
    /// Template kinds of the correction library, as the template pages pass them on to the download
    /// check (InitCheckDownload: 1 gain, 2 defect, 3 factory gain).
    /// </summary>
    public class CorrectTemplate
    {
        public enum GenerateTemplateType
        {
            TemplateType_Gain = 1,
        }
    }
}
