/*
 * Passes each incoming frame either to an averaging accumulator or through a chain of processors
 * (denoise and offline correction), and caches the processed frames in a cine file so that a frame
 * index seen again is read back instead of processed again. Averaging mode is switched on by
 * SetDenoiseParams and bypasses the chain and the cache entirely. Any real change of denoise or
 * correction settings, and ResetParams, clear the cache (prevFrameIndex, resultDict, file) and
 * recreate the file sized by eachFrameSize. CloseFileForSave suspends the file, and the next
 * ProcessImage recreates it before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IMG.Process
{
    class ProcessImageProxy
    {
        private DoDenoise DenoiseProcessor;
        private DoOfflineCorrection CorrectionProcessor;
        private DoAverage AverageProcessor;
        private iDetector.SaveProcessedImage filesaver;
        public bool IsProcessing { get; private set; }
        /// <summary>
        /// Bytes per frame, used to size each frame slot in the cine file.
        /// </summary>
        private int eachFrameSize;
        /// <summary>
        /// Last zero-based index handled; -1 after a reset so frame 0 passes the ordering check.
        /// </summary>
        private int prevFrameIndex;
        private FileState fileState;
        /// <summary>
        /// Zero-based indices already written to the cine file; a hit means the stored result is
        /// read back into the caller's buffer.
        /// </summary>
        private Dictionary<int, bool> resultDict = new Dictionary<int, bool>();
        /// <summary>
        /// Run in the order they were added, so whether denoise or correction runs first depends on
        /// which setter enabled it first.
        /// </summary>
        private List<ProcessingImage<Byte>> processors;
        private string writefilename;
        public ProcessImageProxy()
        {
            IsProcessing = false;
            this.prevFrameIndex = -1;
            processors = new List<ProcessingImage<Byte>>();
        }
        /// <summary>
        /// With averaging off, returns early when the denoise state and frame size are unchanged;
        /// otherwise it clears the cache, reinitialises the denoiser and recreates the file. With
        /// averaging on, a fresh DoAverage replaces any earlier one and its sums are lost.
        /// </summary>
        public Boolean SetDenoiseParams(ref ProcessedCoeff curCoeff, int framesize)
        {
            if (!curCoeff.enableAverage)
            {
                this.AverageProcessor = null;
                if (DenoiseProcessor == null)
                {
                    DenoiseProcessor = new DoDenoise();
                }
                if (!DenoiseProcessor.IsStateChanged(ref curCoeff) && this.eachFrameSize == framesize)
                {
                    return true;
                }
                eachFrameSize = framesize;
                // Cached results from the old settings must not be read back, so the cache is
                // cleared and the file closed before the new settings apply.
                ResetCineParams();
                Boolean reval = DenoiseProcessor.Init(ref curCoeff, framesize);
                InitFileSaver(curCoeff.tempDataPath);
                if (curCoeff.enableReduceNoise || curCoeff.enableSuperostion)
                {
                    AddProcessor(DenoiseProcessor);
                } else
                {
                    RemoveProcessor(DenoiseProcessor);
                }

                return reval;
            }
            // framesize is in bytes and DoAverage takes a pixel count, hence the halving; the
            // processor list is left as it is.
            AverageProcessor = new DoAverage(framesize / 2);
            return true;
        }
        public Byte[] GetAverage()
        {
            if(this.AverageProcessor != null)
            {
                return AverageProcessor.GetAverage();
            }
            return null;
        }
        public void ReleaseDenoiseParams()
        {
            if (DenoiseProcessor != null)
            {
                DenoiseProcessor.Dispose();
            }
        }
        /// <summary>
        /// The Contains check keeps a processor from being added, and so run, twice.
        /// </summary>
        private void AddProcessor(ProcessingImage<Byte> processor)
        {
            if (processors.Contains(processor))
            {
                return;
            }
            processors.Add(processor);
        }
        private void RemoveProcessor(ProcessingImage<Byte> processor)
        {
            if (processors.Contains(processor))
            {
                processors.Remove(processor);
            }
        }
        public void Process(Byte[] data, int frameIndex)
        {
            foreach (ProcessingImage<Byte> i in processors)
            {
                i.Process(data, frameIndex);
            }
        }
        /// <summary>
        /// Returns 0 without any reset when the state is unchanged. Otherwise the frame size is
        /// height*width*2 bytes, e.g. 1024x1024 gives 2,097,152, and the denoiser is resized to
        /// match before the cache is cleared.
        /// </summary>
        public int SetCorrectionOption(iDetector.OfflineCorrectionInfo param)
        {
            if(CorrectionProcessor == null)
            {
                CorrectionProcessor = new DoOfflineCorrection();
            }
            if (!CorrectionProcessor.IsStateChanged(ref param))
            {
                return 0;
            }
            this.eachFrameSize = param.nImgHeight * param.nImgWidth * 2;
            if (DenoiseProcessor != null)
            {
                DenoiseProcessor.Reset(this.eachFrameSize);
            }
            ResetCineParams();
            int reval = CorrectionProcessor.SetCorrectionOption(param);
            // The file path comes from the static temp path, not from the correction parameters.
            InitFileSaver(iDetector.SaveProcessedImage.tempDataPath);
            if (param.bDoDefect || param.bDoGain || param.bDoPreOffset)
            {
                AddProcessor(CorrectionProcessor);
            } else
            {
                RemoveProcessor(CorrectionProcessor);
            }
                return reval;
        }
        public void ResetCorrectionOpotion()
        {
            if (CorrectionProcessor != null)
            {
                CorrectionProcessor.ResetCorrection();
            }
        }
        public void ReleaseCorrectionOption()
        {
            if (CorrectionProcessor != null)
            {
                CorrectionProcessor.Dispose();
            }
        }
        /// <summary>
        /// Disposes the processors but keeps them in the list, so Process would still call them;
        /// with an empty list it returns before IsProcessing is cleared.
        /// </summary>
        public void Dispose()
        {
            if(processors.Count == 0)
            {
                return;
            }
            foreach(var proc in processors)
            {
                proc.Dispose();
            }
            IsProcessing = false;
        }
        /// <summary>
        /// Unlike Dispose, it also empties the list, so later ProcessImage calls return at the
        /// empty-list check.
        /// </summary>
        public void Close()
        {
            foreach (var proc in processors)
            {
                proc.Dispose();
            }
            processors.Clear();
        }
        /// <summary>
        /// Averaging takes precedence: while an averager exists, frames are only accumulated and
        /// are never processed or cached.
        /// </summary>
        public void ProcessImage(Byte[] imgData, int frameIndex)
        {
            if(this.AverageProcessor != null)
            {
                AverageProcessor.ProcessImage(imgData, frameIndex);
                return;
            }

            // Without a processor nothing is cached: a frame number that comes again (each energy
            // of one exposure) would read back the other frame.
            if (!IsProcessing || processors.Count == 0)
            {
                return;
            }

            // A file suspended by CloseFileForSave is recreated here; a file marked closed by
            // ResetCineParams is not.
            if(fileState == FileState.suspend)
            {
                filesaver.ReCreateFile();
            }
            fileState = FileState.opend;

            // Caller indices are shifted down by one, so frame 1 is stored and looked up under key
            // 0.
            frameIndex -= 1;
            if (resultDict.ContainsKey(frameIndex))
            {
                filesaver.ReadData(imgData, frameIndex);
            }
            else if (this.prevFrameIndex <= frameIndex)
            {
                Process(imgData, frameIndex);

                // Without a saver nothing is recorded, so a repeated index is processed again.
                if (filesaver != null)
                {
                    filesaver.WriteToCineFile(imgData, frameIndex);
                    resultDict.Add(frameIndex, true);
                }
            }
            this.prevFrameIndex = frameIndex;


        }

        /// <summary>
        /// A null name leaves the saver, the file state and IsProcessing untouched. The saver is
        /// built once with the first name, and later names are ignored, but the file is always
        /// recreated at the current eachFrameSize.
        /// </summary>
        private void InitFileSaver(string filename)
        {
            if (filename == null)
            {
                return;
            }
            if (filesaver == null)
            {
                this.writefilename = filename;
                filesaver = new iDetector.SaveProcessedImage(filename);
            }
            filesaver.CreateFile(eachFrameSize);
            fileState = FileState.opend;
            IsProcessing = true;
        }
        public void CloseFileForSave()
        {
            if(filesaver != null)
            {
                filesaver.CloseFile();
            }
            // suspend, not closed, is the state that makes ProcessImage recreate the file on the
            // next frame.
            fileState = FileState.suspend;
        }
        private void CloseFile()
        {
            if (filesaver != null)
            {
                filesaver.CloseFile();
            }
            fileState = FileState.closed;
        }
        /// <summary>
        /// In averaging mode the averager is replaced, sized in pixels (width*height). Without an
        /// averager, denoiser or corrector it stops here, and it also stops when no processor is
        /// active. Otherwise both processors get the new size, width*height*2 bytes, and the cache
        /// restarts.
        /// </summary>
        public void ResetParams(int imgWidth, int imgHeight)
        {
            if (AverageProcessor != null)
            {
                AverageProcessor = new DoAverage(imgWidth * imgHeight);
            }
            else if (DenoiseProcessor == null && CorrectionProcessor == null)
            {
                return;
            }
            if(processors.Count == 0)
            {
                return;
            }
            if (DenoiseProcessor != null)
            {
                DenoiseProcessor.Reset(imgWidth * imgHeight * 2);
            }
            if (CorrectionProcessor != null)
            {
                CorrectionProcessor.ResetImageSize(imgWidth, imgHeight);
            }
            IsProcessing = true;

            ResetCineParams();
            // Reuses the first file name; if none was ever set, InitFileSaver does nothing.
            InitFileSaver(this.writefilename);
        }

        /// <summary>
        /// The index, the cache keys and the file must be reset together, otherwise stale frame
        /// indices would point into a closed or resized file.
        /// </summary>
        private void ResetCineParams()
        {
            prevFrameIndex = -1;
            resultDict.Clear();
            CloseFile();
        }

    }
}
