/*
 * Holds the thumbnail list that the calibration pages bind to, along with the selected index and
 * the selected item derived from it, and turns a double click into a request to show an image.
 * Subclasses fill and update the list through the virtual hooks. On a double click, a subclass
 * picks the image in OnDisplayThumbImage and passes it to DisplayThumbImage, which raises
 * DisplayThumb for the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Thumbnail list of the calibration pages: the list view binds ThumbList and SelectedIndex; a
    /// double click shows the selected image through DisplayThumb.
    /// </summary>
    public class CorrectionTemplateImageList : NotifyObject
    {
        /// <summary>
        /// Raised only through DisplayThumbImage, and only with a non-null image.
        /// </summary>
        public event Action<TelmeNiaImageData> DisplayThumb;

        private ObservableCollection<ImageListItem> thumbList;
        public ObservableCollection<ImageListItem> ThumbList
        {
            get { return thumbList; }
            set
            {
                thumbList = value;
                NotifyPropertyChanged("ThumbList");
            }
        }

        private int selectedIndex;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                NotifyPropertyChanged("SelectedIndex");
                // SelectedItem has no backing field and is computed from SelectedIndex, so its
                // change is announced here to keep bindings on it current.
                NotifyPropertyChanged("SelectedItem");
            }
        }

        public ImageListItem SelectedItem
        {
            get
            {
                // Returns null when there is no list or the index is out of range, for example -1
                // after the list view clears its selection.
                if (ThumbList == null || SelectedIndex < 0 || SelectedIndex >= ThumbList.Count)
                {
                    return null;
                }
                return ThumbList[SelectedIndex];
            }
        }

        /// <summary>
        /// Does nothing here. Subclasses build their thumbnails from the kV entries and the
        /// per-image byte size they are given.
        /// </summary>
        public virtual void InitThumbList(string[] kvArray, int imageSize)
        {
        }

        public virtual void DeInitThumbList()
        {
        }

        public virtual void UpdateImage(int index, TelmeNiaImageData image)
        {
        }

        protected virtual void OnDisplayThumbImage()
        {
        }

        public void ClearThumb(int index)
        {
            // An index outside the list, or a missing list, is ignored without error.
            if (ThumbList != null && index >= 0 && index < ThumbList.Count)
            {
                ThumbList[index].ClearThumb();
            }
        }

        public void ClearThumbs()
        {
            if (ThumbList != null)
            {
                ThumbList.Clear();
            }
            // Runs after the items are removed, so a subclass's DeInitThumbList sees an empty
            // list.
            DeInitThumbList();
        }

        /// <summary>
        /// Has the signature of a mouse event handler so the view can wire it directly. The choice
        /// of image is left to the subclass hook.
        /// </summary>
        public void DoubleClick(object sender, MouseButtonEventArgs e)
        {
            OnDisplayThumbImage();
        }

        protected void DisplayThumbImage(TelmeNiaImageData image)
        {
            // Does nothing when no page has subscribed or the image is null.
            if (DisplayThumb != null && image != null)
            {
                DisplayThumb(image);
            }
        }
    }
}
