/*
 * Saves frames of an image sequence to disk, either by appending every frame's raw bytes to one
 * file or by writing each frame to its own numbered file. SaveTofile gets its target from
 * GetFilePath, which reads SavedFrames, so the caller must advance SavedFrames between calls to
 * get separate file names.
 */
using System;

namespace iDetector
{
    public struct CombineImage
    {
        public TelmeNiaImageData NewImage;
        public TelmeNiaImage OriImage;
        public CombineImage(TelmeNiaImageData img1, TelmeNiaImage img2)
        {
            NewImage = img1; OriImage = img2;
        }
    }

    public struct OQCSeqSaveParam
    {
        public bool EnableSave;
        public int TotalFrames;
        public int SavedFrames;
        public bool EnableSaveToOneFile;
        public string Path;
        /// <summary>
        /// In per-frame mode the frame index goes before the extension, so Path "C:\out\a.raw" with
        /// SavedFrames 3 gives "C:\out\a_3.raw".
        /// </summary>
        private string GetFilePath()
        {
            if (EnableSaveToOneFile)
                return Path;
            else
                return System.IO.Path.GetDirectoryName(Path) +  "\\" +  System.IO.Path.GetFileNameWithoutExtension(Path) + "_" + SavedFrames + System.IO.Path.GetExtension(Path);
        }
        public bool SaveTofile(CombineImage img)
        {
            if (EnableSaveToOneFile)
                return FileOperation.AddToRawFile(GetFilePath(), img.NewImage.ImgData);
            else
            {
                // When Utility.GetFileExt returns "tif" in any letter case, the original image is
                // saved as TIFF. Otherwise only the processed image's raw bytes are written.
                if (Utility.GetFileExt(Path).ToLower().Equals("tif"))
                    return FileOperation.SaveTiffFile(GetFilePath(), img.OriImage);
                else
                    return FileOperation.SaveRawFile(GetFilePath(), img.NewImage.ImgData,img.NewImage.ImgData.Length);
            }
        }
    }
}
