/*
 * Keeps a rolling list of thumbnails of captured frames, long (linear) images and at most one cine
 * recording. The full data of each image is held in a RAM-backed MapFileMgr. InitImageParam sizes
 * the map. AddImage and AddCineImage store the data, make an 8-bit copy using an automatic window
 * level and width, shrink it into a shared 100x100 buffer and show it as a tile. The context menu
 * saves or deletes the selected tile by using the list index as the map index. OnClose releases
 * the map.
 */
using MapFile;
using MSG;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using iDetector;

namespace IMG
{
    public partial class ImageList : UserControl
    {
        /// <summary>
        /// These are the dots per inch for every BitmapSource and WriteableBitmap built in this
        /// assembly, so one pixel maps to one device-independent unit.
        /// </summary>
        internal const double DPIX = 96D;
        internal const double DPIY = 96D;


        /// <summary>
        /// This counter is shared across instances. Each ImageList passes the current value to its
        /// MapFileMgr and then increments it, so no two lists get the same number.
        /// </summary>
        private static int ListIndex = 0;
        private CRouteEvent m_clickEvent;
        public MapFileMgr fileMap;
        public TelmeNiaImageData CurImage;
        public Action<StoreFileParams, int,int,int> SaveCine;
        private ImageCompress compressor;
        AImageCompress.TPicRegion dstRegion;

        /// <summary>
        /// These are defaults until InitImageParam replaces them. ImgWidth, ImgHeight and Bps also
        /// set the size of each map slot and the space check.
        /// </summary>
        public int PhysicalPixelSize = 139;
        public int ImgWidth = 1024;
        public int ImgHeight=1024;
        public int Bps = 2;
        public int ImgNumber
        {
            get
            {
                return m_nFileNum;
            }
        }

        public ImageList()
        {
            InitializeComponent();
        }


        /// <summary>
        /// init
        /// </summary>
        private void OnInitialize(object sender, EventArgs e)
        {
            m_clickEvent = new CRouteEvent();

            fileMap = new MapFileMgr(ListIndex, Enum_FileStoreMedium.RAM);

            ListIndex = ListIndex + 1;
        }

        private void ScrollToEnd()
        {
            if (ImageListPanel.Items.Count == 0)
            {
                return;
            }

            ImageListPanel.ScrollIntoView(ImageListPanel.Items[ImageListPanel.Items.Count - 1]);
        }

 

        public void InitImageParam(int physicalPixelSize, int _imgFullWidth, int _imgFullHeight, int bps, int number = 10)
        {
            PhysicalPixelSize = physicalPixelSize;
            ImgWidth = _imgFullWidth;
            ImgHeight = _imgFullHeight;
            Bps = bps;
            SetMapFileNumber(number, _imgFullWidth, _imgFullHeight);
        }

    
        private int m_nFileNum = 10;
        /// <summary>
        /// Clears the tiles because the map is rebuilt. It makes number slots of width*height*Bps
        /// bytes each; for example, 1024*1024*2 = 2,097,152 bytes.
        /// </summary>
        private void SetMapFileNumber(int number, int fullWidth, int fullHeight)
        {
            m_nFileNum = number;
            ImageListPanel.Items.Clear();
            fileMap.CreateFileMap(number, fullWidth * fullHeight * Bps);
        }



        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
            {
                return;
            }

            if (item.Header.ToString() == "Save")
            {
                ImageItem imgItem = ImageListPanel.SelectedItem as ImageItem;
                if(imgItem==null)
                {
                    return;
                }

               

                string filePath = FileDialog.SaveFile();
                if(filePath == null)
                {
                    return;
                }

               long space = Utility.GetDiskFreeSpace(Utility.GetDiskName(filePath));
               // The image size in whole MiB, plus 2. For 1024x1024 this is 2 + 2 = 4.
               int needSpace = (ImgWidth * ImgHeight *2) / (1024 * 1024) + 2;
               if (space <= needSpace)
               {
                   MessageBox.Show("No enough space!");
               }

                try
                {
                    // A frame or linear item holds one image in the map. A cine item holds the
                    // recording's frame size and frame count, which are handed to SaveCine.
                    if (Enum_ItemType.CineImage != imgItem.ItemType)
                    {
                        TelmeNiaImageData imgBuffer = fileMap.ReadImageFromFile(ImageListPanel.SelectedIndex);
                        if (imgBuffer == null)
                        {
                            return;
                        }

                        FileSave.Save(filePath, imgBuffer);
                    }
                    else
                    {
                        if(SaveCine!=null)
                        {
                            Tuple<TelmeNiaImageData, int> cineData= fileMap.ReadCineImage(ImageListPanel.SelectedIndex);
                            // All frames are saved into one file; for 50 frames the range is 0 to
                            // 49.
                            SaveCine(new StoreFileParams() {
                                filePath = filePath,
                                SaveToOneFile =true,
                                startIndex = 0,
                                endIndex = cineData.Item2 - 1
                            }, cineData.Item1.nWidth, cineData.Item1.nHeight, cineData.Item2);
                        }
                    }

                }
                catch (Exception err)
                {
                    MessageBox.Show(string.Format("Save failed! Err={0}", err.Message));
                }


            }
            else if (item.Header.ToString() == "Delete" && ImageListPanel.SelectedIndex >= 0)
            {
                // The map drops the same item, so list positions keep matching map items.
                fileMap.RemoveItem(ImageListPanel.SelectedIndex);
                ImageListPanel.Items.RemoveAt(ImageListPanel.SelectedIndex);
            }

        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            
            // The right press that opens the context menu drops any earlier selection first, so
            // Save and Delete act on what is selected after this press.
            ImageListPanel.SelectedItem = null;
            base.OnPreviewMouseRightButtonDown(e);
        }


        /// <summary>
        /// Reads the map at the selected index and stamps the pixel size last given to
        /// InitImageParam onto the result, which is also kept in CurImage.
        /// </summary>
        public TelmeNiaImageData ReadSelectedImage()
        {
            CurImage = fileMap.ReadImageFromFile(ImageListPanel.SelectedIndex);
            if(CurImage != null)
            {
                CurImage.nPhysicalPixelSize = PhysicalPixelSize;
            }

            return CurImage;
        }



        private void SelectFile(object sender, SelectionChangedEventArgs e)
        {
            
        }


        public void RegisterEvent(RoutedEventHandler hander)
        {
            m_clickEvent.SendEvent += hander;
        }

        private void InitCompressor()
        {
            // The compressor is created once and reused. All thumbnails share the 100x100
            // destination and its 10,000-byte buffer.
            if (compressor == null)
            {
                compressor = new ImageCompress();
                dstRegion = new AImageCompress.TPicRegion { stride = 100, width = 100, height = 100 };
                dstRegion.pdata = new byte[dstRegion.width * dstRegion.height];
            }
        }

        public void AddImage(TelmeNiaImageData image, int frameNo, ImageDisplayMode imgType)
        {
            if (image == null)
            {
                return;
            }

            // Any mode other than linear is shown as a frame tile. The image is written to the map
            // before its thumbnail is built.
            ImageItem item = new ImageItem(ImageDisplayMode.Linear == imgType ? Enum_ItemType.LinearImage : Enum_ItemType.FrameImage, frameNo);
            fileMap.SaveImageToFile(image, item.ItemType);

            InitCompressor();

            // Converts the image to 8-bit grey, one byte per pixel, so stride equals width.
            // PicZoom then fills the shared 100x100 destination.
            AImageCompress.TPicRegion src = new AImageCompress.TPicRegion { stride = image.nWidth, height = image.nHeight, width = image.nWidth, pdata = CalcWinLevelWinWidth.GetGray8ImageByAutoWinLevelAndWidth(image.ImgData, image.nWidth, image.nHeight)};
            compressor.PicZoom(ref dstRegion, src);


            item.Source = BitmapSource.Create(dstRegion.width, dstRegion.height,  DPIX,  DPIY,  PixelFormats.Gray8, BitmapPalettes.BlackAndWhite,  dstRegion.pdata, dstRegion.width);
            // When the list is full, the oldest tile at index 0 is dropped before the new one is
            // added.
            if (ImageListPanel.Items.Count >= m_nFileNum)
            {
                ImageListPanel.Items.RemoveAt(0);
            }
             ImageListPanel.Items.Add(item);
             ScrollToEnd();
        }

        public void AddCineImage(TelmeNiaImageData image, string path,int totalFrames)
        {
            if (image == null)
            {
                return;
            }

            // Only one cine tile is kept. If one already exists, it is taken out of the list and
            // reused instead of a new one being made.
            ImageItem item = RemoveCineItem();
            if (item == null)
            {
                item = new ImageItem(Enum_ItemType.CineImage, path);
            }
            
            InitCompressor();

            AImageCompress.TPicRegion src = new AImageCompress.TPicRegion { stride = image.nWidth, height = image.nHeight, width = image.nWidth, pdata = CalcWinLevelWinWidth.GetGray8ImageByAutoWinLevelAndWidth(image.ImgData, image.nWidth, image.nHeight) };
            compressor.PicZoom(ref dstRegion, src);


            item.Source = BitmapSource.Create(dstRegion.width, dstRegion.height, DPIX, DPIY, PixelFormats.Gray8, BitmapPalettes.BlackAndWhite, dstRegion.pdata, dstRegion.width);
            if (ImageListPanel.Items.Count >= m_nFileNum)
            {
                ImageListPanel.Items.RemoveAt(0);
            }
            ImageListPanel.Items.Add(item);


            // Recorded in the map after the tile is in the list, with the preview frame's size and
            // the total frame count.
            fileMap.SaveCineFilePath(image.nWidth, image.nHeight, path, totalFrames);


            ScrollToEnd();
        }


        /// <summary>
        /// Finds the first cine tile, tells the map to drop its cine entry, removes the tile from
        /// the list and returns it. Returns null if there is no cine tile.
        /// </summary>
        private ImageItem RemoveCineItem()
        {
            ImageItem removeItem = null;
            foreach (ImageItem item in ImageListPanel.Items)
            {
                if (Enum_ItemType.CineImage == item.ItemType)
                {
                    removeItem = item;
                    fileMap.RemoveCineItem();
                    break;
                }
            }

            if (removeItem != null)
            {
                ImageListPanel.Items.Remove(removeItem);
            }

            return removeItem;
        }



        /// <summary>
        /// Returns 0 for an empty list. Otherwise it reads the frame number from the map entry at
        /// the last list position.
        /// </summary>
        public int GetLastItemImageFrameNo()
        {
            if (ImageListPanel.Items.Count == 0)
            {
                return 0;
            }

            int lastItemIndex = ImageListPanel.Items.Count-1;
            TelmeNiaImageData imgData = fileMap.ReadImageFromFile(lastItemIndex);
            return imgData.GetFrameNo();
        }

        public void OnClose()
        {
            fileMap.DisposeMemoryMapFile();
        }

        /// <summary>
        /// Empties the tiles and the map together.
        /// </summary>
        public void Clear()
        {
            ImageListPanel.Items.Clear();
            fileMap.ResetFileMap();
        }
    }
}
