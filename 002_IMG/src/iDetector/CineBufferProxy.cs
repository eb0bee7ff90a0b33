/*
 * Keeps one CineBuffer per TFT index for a single recording, each backed by a file whose name
 * comes from the original path with the TFT index added before the extension. Writes are routed by
 * the energy index of each image, while reads and the displayed path follow the TFT chosen by
 * SetDisplayTftIndex or StartWrite. The size and frame properties report the first buffer's
 * values, or 0 when there are none. The usual order is construct, StartWrite, WriteData per frame,
 * StopWrite, then SaveImages2File, Reset or Close.
 */
using Cinema;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iDetector
{
    public class CineBufferProxy
    {
        class CineItem
        {
            /// <summary>
            /// Matched against the image's energy index in WriteData and against _curTftIndex for
            /// reads; with duplicate indexes only the first matching item is ever used.
            /// </summary>
            public int TftIndex;
            public CineBuffer Cine;
            public string FilePath;
        }
        private List<CineItem> _cineList;
        /// <summary>
        /// Stays 0 until set; if no item has this index, reads return null and CurDisplayCinePath
        /// returns an empty string.
        /// </summary>
        private int _curTftIndex;   //当前显示的数据对应使用哪一个tft

        public int FrameCount
        {
            get
            {
                if (_cineList.Count == 0)
                    return 0;
                // Every buffer is created with the same parameters, so the first one stands for
                // all.
                return _cineList[0].Cine.FrameCount;
            }
        }
        public int MaxFrameCount
        {
            get
            {
                if (_cineList.Count == 0)
                    return 0;
                return _cineList[0].Cine.MaxFrameCount;
            }
        }
        public int PhysicalPixelSize
        {
            get
            {
                if (_cineList.Count == 0)
                    return 0;
                return _cineList[0].Cine.PhysicalPixelSize;
            }
        }
        public int ImgWidth
        {
            get
            {
                if (_cineList.Count == 0)
                    return 0;
                return _cineList[0].Cine.ImgWidth;
            }
            // The setter updates every buffer to keep them alike; the getter reads only the first.
            set
            {
                foreach (var item in _cineList)
                    item.Cine.ImgWidth = value;
            }
        }
        public int ImgHeight
        {
            get
            {
                if (_cineList.Count == 0)
                    return 0;
                return _cineList[0].Cine.ImgHeight;
            }
            set
            {
                foreach (var item in _cineList)
                    item.Cine.ImgHeight = value;
            }
        }
        public string CurDisplayCinePath
        {
            get
            {
                foreach (var item in _cineList)
                {
                    if (item.TftIndex == _curTftIndex)
                        return item.FilePath;
                }
                return "";
            }
        }
        public string OriFilePath { private set; get; }
        public CineBufferProxy(string cineFilePath, List<int> tftList, int physicalPixelSize, int frames, int width, int height)
        {
            _cineList = new List<CineItem>();
            OriFilePath = cineFilePath;

            InitCineParams(cineFilePath, tftList, physicalPixelSize, frames, width, height);
        }
        /// <summary>
        /// Rebuilds buffers for a new TFT list with the old dimensions and original path; with no
        /// buffers it does nothing, because those dimensions would read as 0, and with the same TFT
        /// list it keeps the recording.
        /// </summary>
        public void Reset(List<int> tftList)
        {
            if (_cineList.Count == 0 || tftList.SequenceEqual(_cineList.Select(item => item.TftIndex)))
                return;
            int size = PhysicalPixelSize;
            int maxFrames = MaxFrameCount;
            int width = ImgWidth;
            int height = ImgHeight;
            this.Close();

            InitCineParams(OriFilePath, tftList, size, maxFrames, width, height);
        }
        /// <summary>
        /// Path example: directory D, SplitFilename parts a and b, and TFT 2 give D\a_2.b. The list
        /// is cleared first, so the items from before a Reset are dropped.
        /// </summary>
        private void InitCineParams(string cineFilePath, List<int> tftList, int physicalPixelSize, int frames, int width, int height)
        {
            string dir = System.IO.Path.GetDirectoryName(cineFilePath);
            string[] names = Utility.SplitFilename(cineFilePath);
            _cineList.Clear();
            foreach (var item in tftList)
            {
                CineItem One = new CineItem()
                {
                    Cine = new CineBuffer(physicalPixelSize, frames, width, height),
                    TftIndex = item,
                    FilePath = string.Format("{0}\\{1}_{2}.{3}", dir, names[0], item, names[1]),
                };
                _cineList.Add(One);
            }
        }

        /// <summary>
        /// Items stay in the list after their buffers close; InitCineParams clears them when Reset
        /// rebuilds.
        /// </summary>
        public void Close()
        {
            foreach (var item in _cineList)
                item.Cine.Close();
        }
        public void SetDisplayTftIndex(int tftIndex)
        {
            _curTftIndex = tftIndex;
        }
        /// <summary>
        /// `&amp;=` still calls StartWrite on every buffer after one fails; the result is true only
        /// if all of them started, and false when there are no buffers.
        /// </summary>
        public bool StartWrite(int selectedTftIndex)
        {
            SetDisplayTftIndex(selectedTftIndex);

            if (_cineList.Count > 0)
            {
                Boolean flag = true;
                foreach (var item in _cineList)
                {
                    flag &= item.Cine.StartWrite(item.FilePath);
                }
                return flag;
            }
            return false;
        }
        /// <summary>
        /// The image's energy index picks the buffer; a frame from a TFT that is not in the list is
        /// dropped without notice.
        /// </summary>
        public void WriteData(ref TelmeNiaImageData image)
        {
            int tftIndex = image.GetEnergyIndex();
            CineBuffer cine = GetCurCine(tftIndex);
            if (cine == null)
                return;

            cine.WriteData(ref image);
        }
        public void StopWrite()
        {
            foreach (var item in _cineList)
                item.Cine.StopWrite();
        }
        /// <summary>
        /// Reads from the displayed TFT's buffer, not the one last written.
        /// </summary>
        public TelmeNiaVariantMapItem[] ReadParasByIndex(int index)
        {
            CineBuffer cine = GetCurCine(_curTftIndex);
            if (cine == null)
                return null;
            else
                return cine.ReadParasByIndex(index);
        }

        private CineBuffer GetCurCine(int tftIndex)
        {
            foreach (var item in _cineList)
            {
                if (item.TftIndex == tftIndex)
                    return item.Cine;
            }
            return null;
        }

        /// <summary>
        /// Output naming: with one buffer the file is para.filePath itself; with several, the list
        /// position goes in place of the TFT index, so TFTs 3 and 5 save to name_0 and name_1.
        /// </summary>
        public string SaveImages2File(bool saveToOneFile, StoreFileParams para, int imgWidth, int imgHeight, int totalFrames)
        {
            string dir = System.IO.Path.GetDirectoryName(para.filePath);
            string[] names = Utility.SplitFilename(para.filePath);

            string msg = "";
            foreach(var item in _cineList)
            {
                string fileName = para.filePath;
                if (_cineList.Count > 1)
                {
                    fileName = string.Format("{0}\\{1}_{2}.{3}", dir, names[0], _cineList.IndexOf(item), names[1]);
                }
                CineSaveCtrl saveCLi = new CineSaveCtrl(fileName, para.SaveToOneFile);

                // Each problem is added to msg and the loop goes on to the next buffer, so an
                // empty return means no buffer reported a problem.
                if (item.Cine == null)
                    msg += string.Format("Source file instance is null; ");
                else if(!File.Exists(item.FilePath))
                    msg += string.Format("Source file:{0} no existed; ", item.FilePath);
                else
                {
                    // Writing stops and the caller's dimensions are applied before the buffer goes
                    // to the saver.
                    item.Cine.StopWrite();
                    item.Cine.ImgWidth = imgWidth;
                    item.Cine.ImgHeight = imgHeight;
                    saveCLi.SetMultiDataSource(item.FilePath, para, item.Cine, totalFrames);
                    save_error result = saveCLi.SaveImages2File();
                    if (result != save_error.OK)
                        msg += string.Format("Save failed:{0}; ", result.ToString());

                    saveCLi = null;
                }
            }
            return msg;
        }
    }
}
