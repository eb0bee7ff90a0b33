using System.Threading;

namespace iDetector
{
    /// <summary>
    /// Runs a detector command and waits for its result. The caller's SDK callback hands every
    /// event to NotifyEvent; the task-succeed (4) or task-failed (5) event of the command ends the wait.
    /// </summary>
    public static class ExtendDetector
    {
        private static AutoResetEvent _taskDone = new AutoResetEvent(false);
        private static int _waitCmdId = -1;
        private static int _taskResult;

        /// <summary>
        /// Returns the command's result: NO_ERROR or the failed task's error code, or
        /// ERROR_TASK_PENDING when no result came within nTimeout ms.
        /// </summary>
        public static int SyncInvoke(Detector det, int nCmdId, int nTimeout, params object[] args)
        {
            _taskDone.Reset();
            _waitCmdId = nCmdId;
            int nResult = det.Invoke(nCmdId, args);
            if (nResult == (int)ErrorCode.ERROR_TASK_PENDING && _taskDone.WaitOne(nTimeout))
            {
                nResult = _taskResult;
            }
            _waitCmdId = -1;
            return nResult;
        }

        public static void NotifyEvent(int nEventID, int nParam1, int nParam2)
        {
            if (nParam1 != _waitCmdId || (nEventID != 4 && nEventID != 5))
            {
                return;
            }
            _taskResult = nEventID == 4 ? (int)ErrorCode.NO_ERROR : nParam2;
            _taskDone.Set();
        }
    }
}
