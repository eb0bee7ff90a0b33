using System.Collections.Generic;
using System.Collections.ObjectModel;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Thumbnail list of the dynamic pages: one cine-flagged thumbnail per cine buffer file; the
    /// cover of each is the last image stored for it.
    /// </summary>
    public class CorrectionCineListVM : CorrectionTemplateImageList
    {
        private List<TelmeNiaImageData> Covers;

        public CorrectionCineListVM(string[] cineFiles, int width, int height)
        {
            ThumbList = new ObservableCollection<ImageListItem>();
            Covers = new List<TelmeNiaImageData>();
            for (int i = 0; i < cineFiles.Length; ++i)
            {
                ThumbList.Add(new ImageListItem(i + 1, "", true));
                Covers.Add(null);
            }
        }

        public override void UpdateImage(int index, TelmeNiaImageData image)
        {
            if (image == null || index < 0 || index >= ThumbList.Count)
            {
                return;
            }
            ThumbList[index].UpdateImage(ref image);
            Covers[index] = new TelmeNiaImageData((byte[])image.ImgData.Clone(), image.nWidth, image.nHeight, image.nBytesPerPixel);
        }

        protected override void OnDisplayThumbImage()
        {
            if (SelectedIndex >= 0 && SelectedIndex < Covers.Count)
            {
                DisplayThumbImage(Covers[SelectedIndex]);
            }
        }
    }
}
