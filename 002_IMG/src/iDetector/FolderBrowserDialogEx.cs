/*
 * Wraps a Windows Forms folder picker behind settable properties: ShowDialog copies Description,
 * SelectedPath and ShowNewFolderButton into a new dialog, shows it, and writes the chosen folder
 * back to SelectedPath only when the user confirms.
 */
using System.Windows.Forms;

namespace iDetector
{
    /// <summary>
    /// Folder picker with the options the calibration and post-process windows set.
    /// </summary>
    public class FolderBrowserDialogEx
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowFullPathInEditBox { get; set; }

        public DialogResult ShowDialog()
        {
            // The dialog is disposed after each call, so every opening starts from these
            // properties.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.SelectedPath = SelectedPath;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                DialogResult result = dialog.ShowDialog();
                // On Cancel, SelectedPath keeps its earlier value.
                if (result == DialogResult.OK)
                {
                    SelectedPath = dialog.SelectedPath;
                }
                return result;
            }
        }
    }
}
