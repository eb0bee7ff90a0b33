/*
 * Backs the history image list. Four commands send query, upload-range, stop-upload and clear
 * requests through an SDK proxy, and results come back later through OnSdkCallback, which the view
 * attaches only while it is visible. The callback moves to the UI thread, rebuilds LocalImageList
 * from the query XML, marks each image's upload result, and re-queries after a clear succeeds.
 * ImageItem raises change notifications, so upload status changes appear in the list without
 * rebuilding it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace iDetector
{
    #region Class ImageItem

    /// <summary>
    /// listview的item
    /// </summary>
    public class ImageItem : NotifyObject
    {
        private string _Index;

        public string Index
        {
            get { return this._Index; }
            set
            {
                this._Index = value;
                this.NotifyPropertyChanged("Index");
            }
        }

        private string _ImageID;

        public string ImageID
        {
            get { return this._ImageID; }
            set
            {
                this._ImageID = value;
                this.NotifyPropertyChanged("ImageID");
            }
        }

        private string _FileName;

        public string FileName
        {
            get { return this._FileName; }
            set
            {
                this._FileName = value;
                this.NotifyPropertyChanged("FileName");
            }
        }

        private string _CreateTime;

        public string CreateTime
        {
            get { return this._CreateTime; }
            set
            {
                this._CreateTime = value;
                this.NotifyPropertyChanged("CreateTime");
            }
        }

        private string _DelayTime;

        public string DelayTime
        {
            get { return this._DelayTime; }
            set
            {
                this._DelayTime = value;
                this.NotifyPropertyChanged("DelayTime");
            }
        }

        private string _ImageAttr;

        public string ImageAttr
        {
            get { return this._ImageAttr; }
            set
            {
                this._ImageAttr = value;
                this.NotifyPropertyChanged("ImageAttr");
            }
        }

        /// <summary>
        /// Not filled from the query XML; OnSdkCallback sets it to "success" or "failed" when an
        /// upload result arrives, and it stays empty until then.
        /// </summary>
        private string _UploadStatus;

        public string UploadStatus
        {
            get { return this._UploadStatus; }
            set
            {
                this._UploadStatus = value;
                this.NotifyPropertyChanged("UploadStatus");
            }
        }

        private string _PID;

        public string PID
        {
            get { return this._PID; }
            set
            {
                this._PID = value;
                this.NotifyPropertyChanged("PID");
            }
        }

        private string _PNAME;

        public string PNAME
        {
            get { return this._PNAME; }
            set
            {
                this._PNAME = value;
                this.NotifyPropertyChanged("PNAME");
            }
        }
    }

    #endregion Class ImageItem

    #region Class LocalImagesVM

    /// <summary>
    /// 本地历史图像界面ViewModel
    /// </summary>
    internal class LocalImagesVM : NotifyObject
    {
        #region public member

        /// <summary>
        /// 查询历史图像
        /// </summary>
        public DelegateCommand QueryImages { get; set; }

        /// <summary>
        /// 上传图像
        /// </summary>
        public DelegateCommand UploadImages { get; set; }

        /// <summary>
        /// 停止上传
        /// </summary>
        public DelegateCommand StopUpload { get; set; }

        /// <summary>
        /// 清除本地历史图像
        /// </summary>
        public DelegateCommand ClearImages { get; set; }

        /// <summary>
        /// Cleared and refilled on every query result, and changed only inside the dispatcher call
        /// in OnSdkCallback.
        /// </summary>
        public ObservableCollection<ImageItem> LocalImageList { get; set; }
        
        #endregion public member

        #region private member

        /// <summary>
        /// Command ids passed to the proxy; the clear id is also compared against nParam1 in the
        /// send-success callback.
        /// </summary>
        private const int SDK_CMD_QUERY_IMGLIST = 2026;
        private const int SDK_CMD_UPLOAD_IMGRANGE = 2028;
        private const int SDK_CMD_STOP_UPLOAD_IMGRANGE = 2029;
        private const int SDK_CMD_CLEAR_IMGRECORD = 2040;

        /// <summary>
        /// Event ids compared against nEventID in OnSdkCallback.
        /// </summary>
        private const int SDK_CALLBACK_SENDCMD_SUCCESS = 4;
        private const int SDK_CALLBACK_SENDCMD_FAILED = 5;
        private const int SDK_CALLBACK_UPLOAD_ONE_IMG = 9;
        private const int SDK_CALLBACK_QUERY_IMGLIST = 14;

        private FrameworkElement UIUser { get; set; }

        private Detector Instance { get; set; }
        private SDKInvokeProxy sdkInvokeProxy { get; set; }

        #endregion private member

        #region construct

        public LocalImagesVM(FrameworkElement uiUser, Detector detector)
        {
            this.Instance = detector;
            this.UIUser = uiUser;

            this.QueryImages = new DelegateCommand(this.OnQueryImages);
            this.UploadImages = new DelegateCommand(this.OnUploadImages);
            this.StopUpload = new DelegateCommand(this.OnStopUpload);
            this.ClearImages = new DelegateCommand(this.OnClearImages);
            // Every command goes through this proxy, built from the detector and a Shell around
            // the application's main window.
            this.sdkInvokeProxy = new SDKInvokeProxy(this.Instance,new Shell(Application.Current.MainWindow));
            this.LocalImageList = new ObservableCollection<ImageItem>();
        }

        #endregion construct

        #region public function

        /// <summary>
        /// Pair with UnRegisterCallback: each += adds another subscription, so two calls without an
        /// unregister would handle every event twice.
        /// </summary>
        public void RegisterCallback()
        {
            this.Instance.SdkCallbackEvent += this.OnSdkCallback;
        }

        public void UnRegisterCallback()
        {
            this.Instance.SdkCallbackEvent -= this.OnSdkCallback;
        }

        #endregion public function

        #region UI响应处理

        /// <summary>
        /// 查询历史图像列表
        /// </summary>
        /// <param name="obj"></param>
        private void OnQueryImages(object obj)
        {
            // The list does not come back from this call; it arrives later as a
            // SDK_CALLBACK_QUERY_IMGLIST event.
            this.sdkInvokeProxy.Invoke(SDK_CMD_QUERY_IMGLIST, new object[] { });
        }

        /// <summary>
        /// 上传图像
        /// </summary>
        /// <param name="obj"></param>
        private void OnUploadImages(object obj)
        {
            UploadImageRangeWnd uploadRange = new UploadImageRangeWnd();
            // The command is sent only when the dialog is confirmed, with its start and end
            // indices as the two arguments.
            if (uploadRange.OnShowDialog())
            {
                this.sdkInvokeProxy.Invoke(SDK_CMD_UPLOAD_IMGRANGE, new object[] { uploadRange.StartIndex, uploadRange.EndIndex });
            }
        }

        /// <summary>
        /// 停止上传图像
        /// </summary>
        /// <param name="obj"></param>
        private void OnStopUpload(object obj)
        {
            this.sdkInvokeProxy.Invoke(SDK_CMD_STOP_UPLOAD_IMGRANGE, new object[] { });
        }

        private void OnClearImages(object obj)
        {
            // When the SDK reports this command as sent, OnSdkCallback issues a new query so the
            // list reflects the cleared records.
            this.sdkInvokeProxy.Invoke(SDK_CMD_CLEAR_IMGRECORD, new object[] { });
        }

        /// <summary>
        /// 解析SDK返回的XML图像列表
        /// </summary>
        /// <param name="xmlData"></param>
        private void UpdateImageList(string xmlData)
        {
            // A null result is logged and the current list is left unchanged.
            if (xmlData == null)
            {
                Log.Instance().Write("UpdateImageList data is null!");
                return;
            }

            XmlParser xmlParser = new XmlParser();
            xmlParser.LoadXml(xmlData);

            List<string> indexList = xmlParser.GetNodes("HistoricalImageList/item/index");
            List<string> idList = xmlParser.GetNodes("HistoricalImageList/item/ImageID");
            List<string> fileNameList = xmlParser.GetNodes("HistoricalImageList/item/fileName");
            List<string> timeList = xmlParser.GetNodes("HistoricalImageList/item/fileTime");
            List<string> delayTimeList = xmlParser.GetNodes("HistoricalImageList/item/delayTime");
            List<string> attrList = xmlParser.GetNodes("HistoricalImageList/item/imageAttr");
            List<string> pidList = xmlParser.GetNodes("HistoricalImageList/item/PID");
            List<string> pnameList = xmlParser.GetNodes("HistoricalImageList/item/PNAME");
            // The row count is the smallest count among index, fileName, fileTime, delayTime and
            // imageAttr. ImageID, PID and PNAME are optional and become "" when their lists are
            // shorter. For example, 5 indexes and 4 file names give 4 rows, and with 2 PIDs, rows
            // 2 and 3 get an empty PID. Values are paired by position only.
            int listCount = Math.Min(Math.Min(indexList.Count, fileNameList.Count), Math.Min(timeList.Count, delayTimeList.Count));
            listCount = Math.Min(listCount, attrList.Count);

            // Clearing before the refill means the list shows only the latest query.
            this.LocalImageList.Clear();
            for (int i = 0; i < listCount; ++i)
            {
                // ImageAttr is parsed as a decimal Int32 and shown as eight lowercase hex digits:
                // "255" becomes "0x000000ff" and "-1" becomes "0xffffffff". Text that is not
                // numeric throws a FormatException here.
                this.LocalImageList.Add(new ImageItem()
                {
                    Index = indexList[i],
                    ImageID = i < idList.Count? idList[i]:"",
                    FileName = fileNameList[i],
                    CreateTime = timeList[i],
                    DelayTime = delayTimeList[i],
                    ImageAttr = string.Format("0x{0}", Convert.ToInt32(attrList[i]).ToString("x8")),
                    PID = i < pidList.Count ? pidList[i] : "",
                    PNAME = i < pnameList.Count ? pnameList[i] : ""
                });
            }
        }

        #endregion UI响应处理

        #region SDK个回调

        /// <summary>
        /// SDK回调处理
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, String strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // Dispatcher.Invoke runs the handler synchronously on the UI thread, so the collection
            // and bound items are changed only there, and the caller waits until handling
            // finishes.
            this.UIUser.Dispatcher.Invoke(new Action(delegate
            {
                switch (nEventID)
                {
                    case SDK_CALLBACK_QUERY_IMGLIST:
                        // Reads a null-terminated string starting at pParam; the length argument
                        // is not consulted.
                        string strXml = Marshal.PtrToStringAuto(pParam);
                        this.UpdateImageList(strXml);
                        break;

                    case SDK_CALLBACK_UPLOAD_ONE_IMG:
                        // nParam1 carries the image index and nParam2 the result, where 0 means
                        // success.
                        Log.Instance().Write("HistoryImage[{0}] result:{1}", nParam1, nParam2);
                        foreach (var imgItem in this.LocalImageList)
                        {
                            // The loop has no break, so every row whose Index matches is updated.
                            // An Index that is not numeric throws here.
                            if (Convert.ToInt32(imgItem.Index) == nParam1)
                            {
                                imgItem.UploadStatus = nParam2 == 0 ? "success" : "failed";
                            }
                        }
                        break;
                    case SDK_CALLBACK_SENDCMD_SUCCESS:
                        // Only a successful clear triggers a follow-up query; success for other
                        // commands is ignored.
                        if (SDK_CMD_CLEAR_IMGRECORD == nParam1)
                        {
                            this.sdkInvokeProxy.Invoke(SDK_CMD_QUERY_IMGLIST, new object[] { });
                        }
                        break;
                    // Failed sends produce no UI change.
                    case SDK_CALLBACK_SENDCMD_FAILED:
                        break;
                    default:
                        break;
                }
            }));
        }

        #endregion SDK个回调
    }

    #endregion Class LocalImagesVM
}
