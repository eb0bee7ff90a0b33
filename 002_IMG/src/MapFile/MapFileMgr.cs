using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using iDetector;

namespace MapFile
{
    public enum Enum_ItemType
    {
        FrameImage,
        LinearImage,
        CineImage,
    }

    public enum Enum_FileStoreMedium
    {
        RAM = 0,
        FSM_LOCAL_MEM = RAM,
    }

    /// <summary>
    /// Thumbnail image store: a memory-mapped file of equal slots, one image per slot. Items are
    /// addressed in the order they were added (index 0 the oldest), matching the thumbnail list;
    /// when every slot is used, adding an item drops the oldest.
    /// </summary>
    public class MapFileMgr
    {
        class SlotInfo
        {
            public Enum_ItemType Type;
            public int Width;
            public int Height;
            public int Length;
            public TelmeNiaVariantMapItem[] Params;
            public int Frames;
        }

        private readonly object mLocker = new object();
        private MemoryMappedFile mMapFile;
        private long mSlotSize;
        private SlotInfo[] mSlots = new SlotInfo[0];
        private List<int> mOrder = new List<int>();

        /// <summary>
        /// Every caller keeps its images in memory (RAM), so the map is an anonymous one.
        /// </summary>
        public MapFileMgr(int index, Enum_FileStoreMedium medium)
        {
        }

        public void CreateFileMap(int number, int slotSize)
        {
            lock (mLocker)
            {
                DisposeMemoryMapFile();
                mSlotSize = slotSize;
                mSlots = new SlotInfo[number];
                mOrder.Clear();
                long capacity = Math.Max(1, number * mSlotSize);
                mMapFile = MemoryMappedFile.CreateNew(null, capacity);
            }
        }

        public void SaveImageToFile(TelmeNiaImageData image, Enum_ItemType type)
        {
            lock (mLocker)
            {
                int slot = NextSlot();
                if (slot < 0)
                {
                    return;
                }
                WriteSlot(slot, image.ImgData, image.nWidth, image.nHeight, image.Params, type);
            }
        }

        /// <summary>
        /// Writes the image into a fixed slot (see OccupiedImageList); out-of-range slots are ignored.
        /// </summary>
        public void InsertImageToFile(int index, byte[] data, int width, int height, TelmeNiaVariantMapItem[] param)
        {
            lock (mLocker)
            {
                if (index < 0 || index >= mOrder.Count)
                {
                    return;
                }
                WriteSlot(mOrder[index], data, width, height, param, Enum_ItemType.FrameImage);
            }
        }

        /// <summary>
        /// Reserves the first number slots so that item i is slot i.
        /// </summary>
        public void OccupiedImageList(int number)
        {
            lock (mLocker)
            {
                mOrder.Clear();
                for (int i = 0; i < Math.Min(number, mSlots.Length); i++)
                {
                    mOrder.Add(i);
                }
            }
        }

        /// <summary>
        /// The image of item index, or null for an empty, cine or missing item.
        /// </summary>
        public TelmeNiaImageData ReadImageFromFile(int index)
        {
            lock (mLocker)
            {
                if (mMapFile == null || index < 0 || index >= mOrder.Count)
                {
                    return null;
                }
                SlotInfo info = mSlots[mOrder[index]];
                if (info == null || info.Type == Enum_ItemType.CineImage)
                {
                    return null;
                }
                TelmeNiaImageData image = new TelmeNiaImageData(new byte[info.Length], info.Width, info.Height, 2);
                image.Params = info.Params;
                using (MemoryMappedViewAccessor view = mMapFile.CreateViewAccessor(mOrder[index] * mSlotSize, info.Length, MemoryMappedFileAccess.Read))
                {
                    view.ReadArray(0, image.ImgData, 0, info.Length);
                }
                return image;
            }
        }

        /// <summary>
        /// Size of the cine of item index (as an image without pixels) and its frame count.
        /// </summary>
        public Tuple<TelmeNiaImageData, int> ReadCineImage(int index)
        {
            lock (mLocker)
            {
                SlotInfo info = (index >= 0 && index < mOrder.Count) ? mSlots[mOrder[index]] : null;
                if (info == null || info.Type != Enum_ItemType.CineImage)
                {
                    return null;
                }
                TelmeNiaImageData image = new TelmeNiaImageData { nWidth = info.Width, nHeight = info.Height, nBytesPerPixel = 2 };
                return new Tuple<TelmeNiaImageData, int>(image, info.Frames);
            }
        }

        public void SaveCineFilePath(int width, int height, string path, int totalFrames)
        {
            lock (mLocker)
            {
                int slot = NextSlot();
                if (slot < 0)
                {
                    return;
                }
                mSlots[slot] = new SlotInfo { Type = Enum_ItemType.CineImage, Width = width, Height = height, Frames = totalFrames };
            }
        }

        public void RemoveCineItem()
        {
            lock (mLocker)
            {
                for (int i = 0; i < mOrder.Count; i++)
                {
                    SlotInfo info = mSlots[mOrder[i]];
                    if (info != null && info.Type == Enum_ItemType.CineImage)
                    {
                        RemoveItem(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Drops item index; the later items move up one, as in the thumbnail list.
        /// </summary>
        public void RemoveItem(int index)
        {
            lock (mLocker)
            {
                if (index >= 0 && index < mOrder.Count)
                {
                    mSlots[mOrder[index]] = null;
                    mOrder.RemoveAt(index);
                }
            }
        }

        public void ResetFileMap()
        {
            lock (mLocker)
            {
                mOrder.Clear();
                Array.Clear(mSlots, 0, mSlots.Length);
            }
        }

        public void DisposeMemoryMapFile()
        {
            lock (mLocker)
            {
                if (mMapFile != null)
                {
                    mMapFile.Dispose();
                    mMapFile = null;
                }
                mOrder.Clear();
            }
        }

        /// <summary>
        /// A free slot appended as the newest item; when none is free, the oldest item's slot.
        /// </summary>
        private int NextSlot()
        {
            if (mSlots.Length == 0)
            {
                return -1;
            }
            int slot;
            if (mOrder.Count >= mSlots.Length)
            {
                slot = mOrder[0];
                mOrder.RemoveAt(0);
            }
            else
            {
                slot = 0;
                while (mOrder.Contains(slot))
                {
                    slot++;
                }
            }
            mOrder.Add(slot);
            return slot;
        }

        private void WriteSlot(int slot, byte[] data, int width, int height, TelmeNiaVariantMapItem[] param, Enum_ItemType type)
        {
            if (mMapFile == null || data == null)
            {
                return;
            }
            int length = (int)Math.Min(data.Length, mSlotSize);
            using (MemoryMappedViewAccessor view = mMapFile.CreateViewAccessor(slot * mSlotSize, length))
            {
                view.WriteArray(0, data, 0, length);
            }
            mSlots[slot] = new SlotInfo { Type = type, Width = width, Height = height, Length = length, Params = param };
        }
    }
}
