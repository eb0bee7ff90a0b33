using System.Collections.ObjectModel;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Thumbnail list of the dynamic pages: one cine-flagged thumbnail per cine buffer file,
    /// showing the last image stored for it. A double click replays the cine file (the page's
    /// own handler), so the list keeps no images to display.
    /// </summary>
    public class CorrectionCineListVM : CorrectionTemplateImageList
    {
        public CorrectionCineListVM(string[] cineFiles, int width, int height)
        {
            ThumbList = new ObservableCollection<ImageListItem>();
            for (int i = 0; i < cineFiles.Length; ++i)
            {
                ThumbList.Add(new ImageListItem(i + 1, "", true));
            }
        }

        public override void UpdateImage(int index, TelmeNiaImageData image)
        {
            if (image == null || index < 0 || index >= ThumbList.Count)
            {
                return;
            }
            ThumbList[index].UpdateImage(ref image);
        }
    }
}
