/*
 * Exports frames from a cine source to disk on a worker thread while a modal message box shows
 * progress. The frame range and frame count are set first, through SetMultiDataSource or
 * SaveToRaw. SaveImages2File then starts SaveImageThread and blocks in ShowDialog until the worker
 * closes the dialog. For each index the worker fills mImage through the mImgDataProducer delegate
 * and writes it either to one file, through the ISave from SaverFactory within its maximum file
 * size, or to one file per frame. The worker writes progress text into mCurProgress, and a timer
 * callback copies it to the dialog on the dialog's dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Cinema
{
    partial class CineSaveCtrl
    {
        string mDstPath = null;
        private string mSrcPath = null;

        /// <summary>
        /// Optional source buffer; when it is set, StopSave also stops its reading.
        /// </summary>
        private CineBuffer mSrcParams = null;
        private int TotalFrameNumber;

        private ISave mCineSave;
        private IPlayer mReader;

        Thread mSaveThread = null;
        iDetector.StoreFileParams mRangePara;
        private MsgBoxWnd mMsgBox = null;
        /// <summary>
        /// Picks DoSaveToSingleFile or DoSaveToMultiFile in the worker.
        /// </summary>
        private bool mSaveToOneFile = false;

        private iDetector.TelmeNiaImageData mImage;

        SourceDataProducer mImgDataProducer = null;

        iDetector.MMTimer mTimer = null;

        private string mCurProgress;

        public CineSaveCtrl(string saveFilePath, bool saveToOneFile = true)
        {
            mSaveToOneFile = saveToOneFile;
            mDstPath = saveFilePath;
            mCineSave = SaverFactory.Create(saveFilePath);
            mRangePara.endIndex = 0x3fffffff;  // 假设为1Gframe
        }

        public void SetMultiDataSource(string CineSrcPath, iDetector.StoreFileParams para, CineBuffer ParamsBuf, int _totalFrames)
        {
            mSrcPath = CineSrcPath;
            mRangePara = para;
            TotalFrameNumber = _totalFrames;

            // Without a buffer, mImage keeps what earlier setup gave it, and its width and height
            // set the frame size used when saving.
            if(null != ParamsBuf)
            {
                mSrcParams = ParamsBuf;
                
                mImage = new iDetector.TelmeNiaImageData(mSrcParams.ImgWidth, mSrcParams.ImgHeight, 2);

                mImage.nPhysicalPixelSize = mSrcParams.PhysicalPixelSize;
            }
        }

        /// <summary>
        /// Returns Invalid_FileType only when SaverFactory gave no saver. Otherwise it returns OK
        /// once the dialog closes, whatever the worker's outcome; errors are shown in the dialog
        /// and written to the log.
        /// </summary>
        public save_error SaveImages2File()
        {
            if (mCineSave == null)
            {
                iDetector.Log.Instance().Write("Saver is null!");
                return save_error.Invalid_FileType;
            }

            mMsgBox = new MsgBoxWnd("Save Progress");
            string message = "Start to save : " + mDstPath;
            mMsgBox.SetMessage(message);

            mSaveThread = new Thread(() => SaveImageThread());
            mSaveThread.Start();
            // ShowDialog blocks this thread, so only the worker's call on the dialog's dispatcher
            // lets it return.
            mMsgBox.ShowDialog();
            return save_error.OK;
        }

        #region save file
      
        public void SaveToTiff(string srcPath, int imgWidth, int imgHeight)
        {
            mImage = new iDetector.TelmeNiaImageData(imgWidth, imgHeight, 2);

            mImage.Params = new iDetector.TelmeNiaVariantMapItem[3];
            // 图像宽
            mImage.Params[0] = new iDetector.TelmeNiaVariantMapItem{ nMapKey = (int)iDetector.TELMENIA_IMAGE_PARAM_KEY.IMAGE_WIDTH };
            mImage.Params[0].varMapVal.vt = iDetector.TELMENIA_VAR_TYPE.INT_VAL;
            mImage.Params[0].varMapVal.val.nVal = imgWidth;
            // 图像高
            mImage.Params[1] = new iDetector.TelmeNiaVariantMapItem { nMapKey = (int)iDetector.TELMENIA_IMAGE_PARAM_KEY.IMAGE_HEIGHT };
            mImage.Params[1].varMapVal.vt = iDetector.TELMENIA_VAR_TYPE.INT_VAL;
            mImage.Params[1].varMapVal.val.nVal = imgHeight;
            // 图像位数
            mImage.Params[2] = new iDetector.TelmeNiaVariantMapItem { nMapKey = (int)iDetector.TELMENIA_IMAGE_PARAM_KEY.IMAGE_PIXELDEPTH };
            mImage.Params[2].varMapVal.vt = iDetector.TELMENIA_VAR_TYPE.INT_VAL;
            mImage.Params[2].varMapVal.val.nVal = 16;   

            SaveToRaw(srcPath, imgWidth, imgHeight);
        }


        public void SaveToRaw(string srcPath, int imgWidth, int imgHeight)
        {
            mReader = PlayerFactory.Create(srcPath);
            if (mReader == null)
            {
                return;
            }

            mImage = new iDetector.TelmeNiaImageData(imgWidth, imgHeight, 2);

            // The reader's frame count bounds the range saved later; with zero frames the method
            // returns without saving.
            TotalFrameNumber = mReader.InitParas(srcPath, imgWidth, imgHeight);
            if (0 == TotalFrameNumber)
            {
                mReader.Close();
                return;
            }

            // Cleared so that StopSave does not stop a buffer left from an earlier
            // SetMultiDataSource.
            mSrcParams = null;

            SaveImages2File();
        }

        public void SaveToDcm(string srcPath, int imgWidth, int imgHeight)
        {
            SaveToRaw(srcPath, imgWidth, imgHeight);
        }
        #endregion

        #region imagesave
        private void SaveImageThread()
        {
            try
            {
                StartSave();

                // The progress timer starts after StartSave and is closed on both the success and
                // the error paths.
                mTimer = new iDetector.MMTimer(30, OnUpdateProgress);
                mTimer.Start();
                
                if(mSaveToOneFile)
                {
                    DoSaveToSingleFile();
                }else
                {
                    DoSaveToMultiFile();
                }

                StopSave();

                mTimer.Close();
                // Invoke waits until the dialog has closed, which lets ShowDialog in
                // SaveImages2File return.
                mMsgBox.Dispatcher.Invoke(new Action(() => 
                    {mMsgBox.Close(); }));
            }
            catch (Exception err)
            {
                StopSave();
                 if (mTimer != null)
                {
                    mTimer.Close();
                }
                mMsgBox.Dispatcher.BeginInvoke(new Action(() =>
                { mMsgBox.SetMessage(err.Message); }));

                iDetector.Log.Instance().Write("SaveCine failed! {0}", err.Message);

                // The error text stays visible until the delay timer closes the dialog.
                new iDetector.DelayTimer(5000, () => mMsgBox.Dispatcher.Invoke(new Action(() => 
                    { mMsgBox.Close(); }))).Start();
            }

        }

        private void OnUpdateProgress()
        {
            // The timer callback marshals through Invoke because a WPF window may be touched only
            // from its own thread.
            mMsgBox.Dispatcher.Invoke(
                new Action(() =>
                {
                    if(null != mMsgBox)
                    {
                        mMsgBox.SetMessage(mCurProgress);
                    }
                })

            );
        }


        #region save impl
        private void StopSave()
        {
            if (null != mSrcParams)
            {
                mSrcParams.StopRead();
            }

            mCineSave.StopSave();
        }

        private void GetSaveRange(int framesize, out int startIndex, out int endIndex)
        {
            // Frames that fit one file = maximum size / (frame bytes + per-image header). For
            // example, with TotalFrameNumber 100, startIndex 10, room for 50 frames and a range
            // end of 200, totalFrames is 60 and endIndex is 60, so frames 10..59 are written. The
            // result endIndex is exclusive, hence the +1 on the inclusive range end.
            ulong maxFrames = mCineSave.GetMaxFileSize() / 
                (ulong)(framesize + mCineSave.ImageHeaderSize());
            startIndex = Math.Max(0 , mRangePara.startIndex);
            int totalFrames = (int)Math.Min((ulong)TotalFrameNumber, 
                (ulong)startIndex + maxFrames); 

            endIndex = Math.Min(totalFrames, mRangePara.endIndex + 1);
        }
        private void DoSaveToSingleFile()
        {
            int startIndex = 0, endIndex = 0;
            GetSaveRange(mImage.nWidth *  mImage.nHeight * 2, out startIndex,
                out endIndex);

            int saveFrames = endIndex - startIndex;
            mCineSave.StartSave (mDstPath, mImage.nWidth, mImage.nHeight, 
                        saveFrames);

            for (int i = startIndex; i < endIndex; ++i)
            {
                // i is the absolute frame index, so when the range starts above zero the shown
                // counter also starts above 0.
                mCurProgress = string.Format("Saving image to {0}:{1}/{2}",
                    mDstPath, i, saveFrames);
                
                // The producer fills mImage for index i before the saver writes it.
                mImgDataProducer(ref mImage, i);
                mCineSave.DoSave(ref mImage);

            }
        }

        private void DoSaveToMultiFile()
        {
            // Splits at the last dot, so "scan.raw" gives the header "scan" and the suffix "raw".
            string dstPathHeader = mDstPath.Substring(0, 
                mDstPath.LastIndexOf("."));
            string Suffix = mDstPath.Substring(
                mDstPath.LastIndexOf(".") + 1, mDstPath.Length-
                mDstPath.LastIndexOf(".") -1);

            // Each frame goes to its own file, so the single-file size limit does not apply.
            int startIndex = Math.Max(0, mRangePara.startIndex);
            int endIndex = Math.Min(TotalFrameNumber, mRangePara.endIndex + 1);

            int saveFrames = endIndex - startIndex;
            for (int i = startIndex; i < endIndex; ++i)
            {
               

                mCurProgress = "Saving image to " + mDstPath +": "
                    + i.ToString() + "/" + saveFrames.ToString();

                mImgDataProducer(ref mImage, i);
              

                // The placeholders are ordered header, suffix, number, and names are one-based:
                // index 0 of "scan.raw" is written as "scan-1.raw".
                string dstPath = string.Format("{0}-{2}.{1}", 
                    dstPathHeader, Suffix, i + 1);
                iDetector.FileSave.Save(dstPath, mImage);
            }
           
        }


        #endregion

        #endregion
    }
}
