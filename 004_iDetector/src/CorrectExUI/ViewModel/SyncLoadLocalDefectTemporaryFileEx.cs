/*
 * Loads a detector's temporary defect files from a local path on a background thread, grouped by a
 * list of per-group file counts, and reports progress and per-group results on the UI thread.
 * StartLoadLocalFile opens the progress window and starts the worker. The worker walks every file
 * in order with one running index and asks the detector to load each file through
 * LoadTemporaryDefectFile. It counts successes per group in LocalTemplateFileStatusSum and raises
 * GroupLoadFinished through the dispatcher after each group. For the last group it first closes
 * the progress window, and that notification carries true as its first argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using iDetector;
using System.Threading;
using System.Windows.Threading;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// 加载本地模板数据
    /// </summary>
    public class SyncLoadLocalDefectTemporaryFileEx
    {
        /// <summary>
        /// 通知父界面一组缺陷数据已经装载成功
        /// </summary>
        public event Action<bool, int, LoadLocalFileStatus> GroupLoadFinished;

        public SyncLoadLocalDefectTemporaryFileEx(DetectorInfo detector, string filePath, List<int> oneGroupDefectImageNumberList, int timeoutSeconds)
        {
            DetInstance = detector;
            LocalFilePath = filePath;
            TaskTimeOutSeconds = timeoutSeconds;

            GroupNumber = oneGroupDefectImageNumberList.Count;
            GroupDefectImageNumberlist = oneGroupDefectImageNumberList;            
            // Total shown in the progress text; for a list of {3, 4} it is 7 files across 2
            // groups.
            TotalDefectFiles = oneGroupDefectImageNumberList.Sum();

            LocalTemplateFileStatusSum = new int[GroupNumber];
            Array.Clear(LocalTemplateFileStatusSum, 0, GroupNumber);
        }

        public void StartLoadLocalFile()
        {
            //创建一个UI状态栏，提示当前正在加载数据
            UpdateLoadLocalStatus = new iDetector.UpdateStatusProgress(DetInstance.Shell.ParentUI, "Load local file", 100, TaskTimeOutSeconds * 1000);
            UpdateLoadLocalStatus.RunTask();
            UpdateLoadLocalStatus.SetStatus("Start load local template file");

            ThreadStart threadStart = delegate()
            {       
                // Running index across all groups; for the list {3, 4}, group 0 uses files 0 to 2
                // and group 1 uses files 3 to 6.
                int TotalIndex = 0;
                for (int groupIndex = 0; groupIndex < GroupNumber; groupIndex++)
                {                    
                    for (int imageIndex = 0; imageIndex < GroupDefectImageNumberlist[groupIndex]; imageIndex++)
                    {
                        bool bRetStat = LoadTemporaryDefectFile(TotalIndex);
                        TotalIndex++;
                        // Dispatcher.Invoke blocks the worker until the UI thread has run the
                        // update, so the TotalIndex it reads is the value just incremented, shown
                        // counting from 1.
                        DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateLoadProgress(bRetStat, TotalIndex);
                        }));                 

                        // Adds one per success to the group's count, which
                        // CheckLocalFileCompleteness later reads on the UI thread.
                        LocalTemplateFileStatusSum[groupIndex] += bRetStat?1:0;
                    }

                    // Waits 50 ms, then reports the finished group synchronously on the UI thread;
                    // because the worker waits inside Invoke, groupIndex still holds this group's
                    // value when the delegate reads it.
                    Thread.Sleep(50);
                    // 一组均载完
                    DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
                    {
                         //全部装载完
                        if (groupIndex == GroupNumber - 1)
                        {
                             // The progress window is stopped before the final notification, so
                             // the handler runs with it already closed.
                             StopLoadLocalFile();

                            GroupLoadFinished(true, groupIndex, CheckLocalFileCompleteness(groupIndex));
                            return;
                         }  
                        GroupLoadFinished(false, groupIndex, CheckLocalFileCompleteness(groupIndex));
                     }));
               }        
                return ;
            };
            //工作任务
            new Thread(threadStart).Start();
        }

        public void UpdateLoadProgress(bool prevStatus, int curIndex)
        {
            string msg = "Load local file:" + curIndex.ToString() + "/" + TotalDefectFiles.ToString();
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

        public void StopLoadLocalFile()
        {
            UpdateLoadLocalStatus.StopTask();
        }

        /// <summary>
        /// 检查当前组的文件是否读完
        /// </summary>
        /// <param name="groupIndex"></param>
        public LoadLocalFileStatus CheckLocalFileCompleteness(int groupIndex)
        {
            // Zero successes gives None, a success count equal to the group's configured size
            // gives Ok, and anything else gives Incomplete; a group of 4 with 3 successes is
            // Incomplete, and a group configured with 0 files reports None.
            if (LocalTemplateFileStatusSum[groupIndex] == 0)
            {
                return LoadLocalFileStatus.None;
            }
            else if (LocalTemplateFileStatusSum[groupIndex] == GroupDefectImageNumberlist[groupIndex])
            {
                return LoadLocalFileStatus.Ok;
            }
            return LoadLocalFileStatus.Incomplete;
        }

        private bool LoadTemporaryDefectFile(int fileIndex)
        {
            // Indexes at or beyond the detector's defect frame total are never sent to the
            // detector and count as failures.
            if (fileIndex >= DetInstance.Detector.Prop_Attr_DefectTotalFrames)
            {
                return false;
            }

            // The lock on this instance stops concurrent callers on the same loader from issuing
            // detector Invoke calls at the same time; a return code of 0 is treated as success.
            lock (this)
            {
                int ret = DetInstance.Detector.Invoke((int)AttrID.FPD_ATTR_ID_LOAD_TEMPORARY_DEFECT_FILE,
                    new object[] { LocalFilePath, fileIndex });

                bool bRetStat = (0 == ret) ? true : false;
                return bRetStat;
            }

        }

        protected int[] LocalTemplateFileStatusSum;
        private UpdateStatusProgress UpdateLoadLocalStatus;

        private List<int> GroupDefectImageNumberlist;
        private int GroupNumber;
        private int TotalDefectFiles;
        private DetectorInfo DetInstance;
        private int TaskTimeOutSeconds;

        private string LocalFilePath;
    }
}
