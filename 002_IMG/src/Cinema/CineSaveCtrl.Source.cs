namespace Cinema
{
    partial class CineSaveCtrl
    {
        /// <summary>
        /// Picks where the frames to save come from: the recorded cine buffer when one was set by
        /// SetMultiDataSource, otherwise the player opened on the source file.
        /// </summary>
        private void StartSave()
        {
            if (null != mSrcParams)
            {
                CineBuffer source = mSrcParams;
                mImgDataProducer = (ref iDetector.TelmeNiaImageData image, int index) => source.ReadData(ref image, index);
            }
            else
            {
                IPlayer reader = mReader;
                mImgDataProducer = (ref iDetector.TelmeNiaImageData image, int index) => reader.ReadSpecifiedImage(ref image, index);
            }
        }
    }
}
