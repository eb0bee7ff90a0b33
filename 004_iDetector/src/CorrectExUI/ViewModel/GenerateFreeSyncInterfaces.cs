namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>Marks a template view model that makes the FreeSync AED gain (acquire only in sub-flow 4).</summary>
    interface IGenerateFreeSyncAEDGain
    {
    }

    /// <summary>Marks a template view model of the FreeSync AEC flow (no acquire in sub-flow 3).</summary>
    interface IGenerateFreeSyncAEC
    {
    }
}
