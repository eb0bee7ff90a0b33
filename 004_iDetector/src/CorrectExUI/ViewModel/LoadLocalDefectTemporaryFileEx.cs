/*
 * Tracks a caller-driven, one-at-a-time load of a fixed grid of local template files: groupNumber
 * groups of oneGroupDefectImageNumber files each, all addressed by one running index.
 * StartLoadLocalFile must run first, because it creates the progress window that LoadNextLocalFile
 * writes to. The caller then reports each file's outcome through LoadNextLocalFile, which stores
 * it in the status grid, advances the index and raises LoadNextGroupFiles when a group fills.
 * IsAllFileLoaded tells the caller when to stop, and InitLocalFile resets the grid for another
 * pass.
 */
using System;
using System.Windows;


namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// 加载本地模板数据
    /// </summary>
    class LoadLocalDefectTemporaryFileEx
    {
        public event Action<LoadLocalFileStatus> LoadNextGroupFiles;

        public int CurLocalFileIndex
        {
            get { return curLocalFileIndex; }
        }

        public int CurGroupIndex
        {
            get
            {
                // Integer division maps the running index to its group, so the per-group count
                // must be non-zero; with 5 files per group, index 12 is in group 2.
                return curLocalFileIndex / OneGroupDefectImageNumber;
            }
        }


        public LoadLocalDefectTemporaryFileEx(Window owner, int groupNumber, int oneGroupDefectImageNumber, int timeoutSeconds)
        {
            MessageBoxOwner = owner;
            GroupNumber = groupNumber;
            TaskTimeOutSeconds = timeoutSeconds;

            OneGroupDefectImageNumber = oneGroupDefectImageNumber;
            TotalDefectFiles = GroupNumber * OneGroupDefectImageNumber;
            // One flag per file, false until LoadNextLocalFile records a result, so a file never
            // reported counts as failed in the completeness check.
            LocalTemplateFileStatus = new bool[groupNumber, oneGroupDefectImageNumber];
        }

        public void InitLocalFile()
        {
            curLocalFileIndex = 0;
            // Clears every flag back to false so that results from an earlier pass do not carry
            // into the next completeness check.
            Array.Clear(LocalTemplateFileStatus, 0, LocalTemplateFileStatus.Length);
        }

        public void StartLoadLocalFile()
        {
            //创建一个UI状态栏，提示当前正在加载数据
            UpdateLoadLocalStatus = new iDetector.UpdateStatusProgress(MessageBoxOwner, "Load local file", 100, TaskTimeOutSeconds * 1000);
            UpdateLoadLocalStatus.RunTask();
            UpdateLoadLocalStatus.SetStatus("Start load local template file");
        }

        public void StopLoadLocalFile()
        {
            UpdateLoadLocalStatus.StopTask();
        }

        /// <summary>
        /// 检查是否已经载入完本地文件
        /// </summary>
        /// <returns></returns>
        public bool IsAllFileLoaded()
        {
            if (curLocalFileIndex >= TotalDefectFiles)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Call only while IsAllFileLoaded is false, or the computed group index falls outside the
        /// grid. With 5 files per group and index 9, the result goes to group 1, file 4; the index
        /// becomes 10, and 10 % 5 is 0, so the event fires for group 1 before the status text is
        /// updated.
        /// </summary>
        public void LoadNextLocalFile(bool prevStatus)
        {
            int groupIndex = curLocalFileIndex / OneGroupDefectImageNumber;
            int fileIndex = curLocalFileIndex % OneGroupDefectImageNumber;
            LocalTemplateFileStatus[groupIndex, fileIndex] = prevStatus;
            curLocalFileIndex++;
            int newFileIndex = curLocalFileIndex % OneGroupDefectImageNumber;

            if (newFileIndex == 0 && LoadNextGroupFiles != null)
            {
                LoadNextGroupFiles(CheckLocalFileCompleteness(groupIndex));
            }

            string msg = "Load local file:" + curLocalFileIndex.ToString() + "/" + TotalDefectFiles.ToString();
            if (prevStatus)
            {
                msg += " - Succeed";
            }
            else
            {
                msg += " - Failed";
            }
            UpdateLoadLocalStatus.SetStatus(msg);
        }

        /// <summary>
        /// 检查当前组的文件是否读完
        /// </summary>
        /// <param name="groupIndex"></param>
        public LoadLocalFileStatus CheckLocalFileCompleteness(int groupIndex)
        {
            // Counts flags that are still false. If all are false the result is None, if none are
            // false it is Ok, and anything between gives Incomplete; 2 failures out of 5 yields
            // Incomplete.
            int defaultCount = 0;
            for (int imageIndex = 0; imageIndex < OneGroupDefectImageNumber; imageIndex++)
            {
                if (!LocalTemplateFileStatus[groupIndex, imageIndex])
                {
                    defaultCount++;
                }
            }

            if (defaultCount == OneGroupDefectImageNumber)
            {
                return LoadLocalFileStatus.None;
            }
            else if (defaultCount == 0)
            {
                return LoadLocalFileStatus.Ok;
            }
            return LoadLocalFileStatus.Incomplete;
        }



        protected bool[,] LocalTemplateFileStatus;
        private iDetector.UpdateStatusProgress UpdateLoadLocalStatus;

        private int curLocalFileIndex;
        private int OneGroupDefectImageNumber;
        private int GroupNumber;
        private int TotalDefectFiles;
        private Window MessageBoxOwner;
        private int TaskTimeOutSeconds;
    }

}
