using System;
using System.Windows;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Result for one group: Ok when every file loaded, None when none did, Incomplete when some
    /// did.
    /// </summary>
    public enum LoadLocalFileStatus
    {
        Ok,
        None,
        Incomplete,
    };

    /// <summary>
    /// Tracks the reloading of earlier saved defect files, one flat index split into group and
    /// image. A group's completeness is reported when its last file has been handled.
    /// </summary>
    public class LoadLocalDefectTemporaryFile
    { 
        //The first Index indicate the Group index, the second Index indicate the Image Index in Group,
        //e.g. if there are 7 images in a group, then the second Index value will between 0-6.
        protected bool[,] LocalTemplateFileStatus;  //indicate if load from file succeed
        public event Action<LoadLocalFileStatus> LoadNextGroupFiles;    //means all defect temporary file are loaded from iDetector\Log\Templ directory
        UpdateStatusProgress UpdateLoadLocalStatus;

        int curLocalFileIndex;                  //tell the callback that we have load next file from disk
        int OneGroupDefectImageNumber;      //Defect template acquire images for every group
        int GroupNumber;                    //Defect template acquire group number
        int TotalDefectFiles;               //Total template files in disk
        Window MessageBoxOwner;             //used to display dialog to user
        int TaskTimeOutSeconds;             //waiting seconds to Start and Stop load local file task.

        // the following 2 properties are same, here is to distinguish different using scenario.
        public int CurLocalFileIndex
        {
            get
            {
                return curLocalFileIndex;
            }
        }

        public int CurGroupIndex
        {
            get
            {
                // Integer division: with 7 images per group, files 0-6 give group 0 and 7 gives
                // group 1.
                return curLocalFileIndex / OneGroupDefectImageNumber;
            }
        }

        public LoadLocalDefectTemporaryFile(Window owner, int groupNumber, int oneGroupDefectImageNumber, int timeoutSeconds)
        {
            MessageBoxOwner = owner;
            GroupNumber = groupNumber;
            TaskTimeOutSeconds = timeoutSeconds;

            OneGroupDefectImageNumber = oneGroupDefectImageNumber;
            // For example, 3 groups of 7 images make 21 files; IsAllFileLoaded turns true once the
            // index reaches 21.
            TotalDefectFiles = GroupNumber * OneGroupDefectImageNumber;
            LocalTemplateFileStatus = new bool[groupNumber, oneGroupDefectImageNumber];
        }

        public void InitLocalFile()
        {
            curLocalFileIndex = 0;              //always start from file 0
            Array.Clear(LocalTemplateFileStatus, 0, LocalTemplateFileStatus.Length);
        }

        public void StartLoadLocalFile()
        {
            // StartLoadLocalFile must run before LoadNextLocalFile, which writes its status here.
            UpdateLoadLocalStatus = new UpdateStatusProgress(MessageBoxOwner, "Load local file", 100, TaskTimeOutSeconds * 1000);
            UpdateLoadLocalStatus.RunTask();
            UpdateLoadLocalStatus.SetStatus("Start load local template file");
        }

        public void StopLoadLocalFile()
        {
            UpdateLoadLocalStatus.StopTask();
        }

        public bool IsAllFileLoaded()
        {
            if (curLocalFileIndex >= TotalDefectFiles)          //all file reload finished
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Records the result of the file just handled, then advances the index. Calling it again
        /// after all files are done indexes past the array and throws.
        /// </summary>
        public void LoadNextLocalFile(bool prevStatus)
        {
            int groupIndex = curLocalFileIndex / OneGroupDefectImageNumber;
            int defectIndex = curLocalFileIndex % OneGroupDefectImageNumber;
            LocalTemplateFileStatus[groupIndex, defectIndex] = prevStatus;     //previous file load status

            curLocalFileIndex++;

            //need to check next group of local files
            int remain = curLocalFileIndex % OneGroupDefectImageNumber;
            // The group is complete once the new index is a multiple of the group size. groupIndex
            // still names the group just finished, and it is reported before the status text
            // updates.
            if ((0 == remain) && (null != LoadNextGroupFiles))
            {
                //we can start group check at main page callback.
                LoadNextGroupFiles(CheckLocalFileCompleteness(groupIndex));
            }

            //update statusbar
            string statusInfo = "Load local file:" + curLocalFileIndex.ToString() + "/" + this.TotalDefectFiles.ToString();
            if (prevStatus)
            {
                statusInfo += " - Succeed";
            }
            else
            {
                statusInfo += " - Failed";
            }
            UpdateLoadLocalStatus.SetStatus(statusInfo);
        }

        public LoadLocalFileStatus CheckLocalFileCompleteness(int groupIndex)
        {
            int failNumber = 0;
            for (int i = 0; i < OneGroupDefectImageNumber; ++i)
            {
                if (!LocalTemplateFileStatus[groupIndex, i])       //At least one load failed
                {
                    failNumber++;
                }
            }

            // With a group size of 0 this reports None, since no failures equal zero images.
            if (failNumber == OneGroupDefectImageNumber)       //none loaded
            {
                return LoadLocalFileStatus.None;
            }
            else if (0 == failNumber)                           //all load success
            {
                return LoadLocalFileStatus.Ok;
            }
            else                                                //patchy load failed
            {
                return LoadLocalFileStatus.Incomplete;
            }
        }
    }
}
