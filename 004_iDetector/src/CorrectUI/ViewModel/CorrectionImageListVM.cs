/*
 * Pairs a thumbnail list of numbered, kV-labelled items with an in-memory map file that holds each
 * slot's full image. UpdateImage writes to both, and showing the selected thumbnail reads its
 * image back from the map. The map is created on the first InitThumbList and kept until
 * DeInitThumbList, so later calls reuse it.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using iDetector;

using MapFile;

namespace CorrectUI.ViewModel
{
    public class CorrectionImageListVM:CorrectionTemplateImageList
    {
        private MapFileMgr fileMap = null;

        public CorrectionImageListVM()
        {  
            ThumbList = new ObservableCollection<ImageListItem>();
        }

        public override void InitThumbList(string[] kvArray, int imageSize)
        {
            if (kvArray == null)
                return;

            ThumbList.Clear();
            for (int i = 0; i < kvArray.Length; ++i)
            {
                // Numbering starts at 1, so slot index i shows as i + 1.
                ThumbList.Add(new ImageListItem(i + 1, kvArray[i],false));
            }

            if (fileMap == null)
            {
                fileMap = new MapFileMgr(kvArray.Length + 1, Enum_FileStoreMedium.FSM_LOCAL_MEM);
                fileMap.CreateFileMap(kvArray.Length, imageSize);
            }
            try
            {
                // Any exception from reserving the slots is caught and dropped. The thumbnail list
                // is already filled by then.
                fileMap.OccupiedImageList(kvArray.Length);
            }
            catch { }
        }

        public override void DeInitThumbList()
        {
            if (fileMap != null)
            {
                fileMap.DisposeMemoryMapFile();
                fileMap = null;
            }
        }

        public override void UpdateImage(int index, TelmeNiaImageData image)
        {
            // Ignored before InitThumbList, after DeInitThumbList, or for an index outside the
            // list.
            if (fileMap == null || index < 0 || index >= ThumbList.Count)
                return;
            
            ThumbList[index].UpdateImage(ref image);

            fileMap.InsertImageToFile(index, image.ImgData,image.nWidth,image.nHeight,image.Params);
        }

        protected override void OnDisplayThumbImage()
        {
            if (fileMap == null)
                return;

            this.DisplayThumbImage(fileMap.ReadImageFromFile(SelectedIndex));
        }
    }
}
