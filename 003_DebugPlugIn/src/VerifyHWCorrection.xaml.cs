/*
 * Runs a hardware-correction check as a chain of detector commands driven by SDK callbacks. The
 * button subscribes to the detector's callback, starts acquisition and stops it 3000 ms later;
 * after that, each completion status arriving in OnSdkCallback schedules the next step. The order
 * is StartAcq, StopAcq, UploadRaw, an upload of uploadRaw.raw, then an upload of uploadOffset.off,
 * after which the callback is unsubscribed and the work directory is shown. Delayed steps go
 * through DelayTimer and then Dispatcher.BeginInvoke, so the next Invoke runs on the control's UI
 * thread. UploadFileType is the only state shared between steps and tells which upload just
 * finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PlugInInterface;
using iDetector;

namespace DebugPlugIn
{
    /// <summary>
    /// Interaction logic for VerifyHWCorrection.xaml
    /// </summary>
    public partial class VerifyHWCorrection : UserControl, IPlugIn
    {
        /// <summary>
        /// Set by InitDetectorInstance. While it is null, the button only shows a message.
        /// </summary>
        private Detector DetInstance;
        /// <summary>
        /// Holds 0 while the raw file uploads and 1 for the offset file. The WS_Upload status
        /// branch reads it to decide whether to start the offset upload or end the chain.
        /// </summary>
        private int UploadFileType;

        public VerifyHWCorrection()
        {
            InitializeComponent();
        }

        ~VerifyHWCorrection()
        {
            if (DetInstance != null)
            {
                DetInstance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
            }
        }

        public object LoadComponent()
        {
            return this;
        }

        /// <summary>
        /// Stores the detector only when obj is a Detector; any other object leaves DetInstance
        /// unchanged.
        /// </summary>
        public bool InitDetectorInstance(object obj)
        {
            if (obj is Detector)
            {
                DetInstance = obj as Detector;
            }
            return false;
        }

        /// <summary>
        /// Receives every event of the subscribed detector, but only DETECTOR_WORKSTATUS and
        /// DETECTOR_REJECTWORK act. nParam1 holds the work status the event refers to, and on a
        /// reject nParam2 holds the error code.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID,
            int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            switch (nEventID)
            {
                case (int)Enm_Callback_ID.DETECTOR_WORKSTATUS:
                    {
                        switch (nParam1)
                        {
                            case (int)Enm_WorkStatus.WS_StartAcq:
                            case (int)Enm_WorkStatus.WS_OffsetAcq:
                                {
                                    break;
                                }
                            case (int)Enm_WorkStatus.WS_StopAcq:
                                {
                                    // Once the stop has finished, the raw image is requested with
                                    // WS_UploadRaw after 200 ms. For example, StartAcq runs at 0
                                    // ms, StopAcq at 3000 ms, then UploadRaw about 200 ms after
                                    // the StopAcq status arrives.
                                    new DelayTimer(200, delegate()
                                    {
                                        this.Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            sender.Invoke((int)Enm_WorkStatus.WS_UploadRaw);
                                        }));
                                    }).Start();
                                    break;
                                }

                            case (int)Enm_WorkStatus.WS_UploadRaw:
                            case (int)Enm_WorkStatus.WS_UploadOffset:
                                {
                                    new DelayTimer(100, delegate()
                                    {
                                        this.Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            // Set before the call so the later WS_Upload status is
                                            // taken as the raw-file upload finishing.
                                            UploadFileType = 0;
                                            int nRst = sender.Invoke((int)Enm_WorkStatus.WS_Upload, UploadFileType, 1, sender.Prop_Attr_WorkDir + @"uploadRaw.raw");
                                            // Err_WaitACK counts as success here; the outcome then
                                            // arrives later as a WS_Upload status or a
                                            // DETECTOR_REJECTWORK event.
                                            if (nRst != (int)Enm_ErrorCode.Err_OK
                                                && nRst != (int)Enm_ErrorCode.Err_WaitACK)
                                            {
                                                MessageBox.Show("UploadRaw failed! Err = " + ErrorHelper.GetErrorDesp(nRst));
                                            }
                                        }));
                                    }).Start();
                                    break;
                                }
                            case (int)Enm_WorkStatus.WS_Upload:
                                {
                                    // The second upload is done. Unsubscribing here ends the
                                    // chain, so later status events from this detector no longer
                                    // reach this panel.
                                    if (1 == UploadFileType)
                                    {
                                        DetInstance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
                                        MessageBox.Show(string.Format("Files location: {0}", sender.Prop_Attr_WorkDir));
                                    }
                                    else
                                    {
                                        new DelayTimer(100, delegate()
                                        {
                                            this.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                // Switched to 1 before the offset upload so that its
                                                // completion ends the chain instead of starting the
                                                // offset upload again.
                                                UploadFileType = 1;
                                                int nRst = sender.Invoke((int)Enm_WorkStatus.WS_Upload, UploadFileType, 1, sender.Prop_Attr_WorkDir + @"uploadOffset.off");
                                                if (nRst != (int)Enm_ErrorCode.Err_OK
                                                    && nRst != (int)Enm_ErrorCode.Err_WaitACK)
                                                {
                                                    MessageBox.Show("UploadOffset failed! Err = " + ErrorHelper.GetErrorDesp(nRst));
                                                }
                                            }));
                                        }).Start();
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        break;
                    }
                // In C#, a default label placed among the cases does not affect matching;
                // REJECTWORK and REQACK are still chosen by their values.
                case (int)Enm_Callback_ID.DETECTOR_ADVANCEERR:
                default:
                    {
                        break;
                    }

                case (int)Enm_Callback_ID.DETECTOR_REJECTWORK:
                    {
                        // Unsubscribes before checking which command was rejected, so any reject
                        // ends the chain, even for statuses that show no message.
                        DetInstance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
                        switch (nParam1)
                        {
                            case (int)Enm_WorkStatus.WS_StopAcq:
                                {
                                    MessageBox.Show("StopAcq Failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                                    break;
                                }
                            case (int)Enm_WorkStatus.WS_Upload:
                                {
                                    MessageBox.Show("Upload Failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                                    break;
                                }
                        }
                        break;
                    }
                case (int)Enm_Callback_ID.DETECTOR_REQACK:
                    {
                        break;
                    }
            }
        }
        private void Button_VerifyAcq(object sender, RoutedEventArgs e)
        {
            if (null == DetInstance)
            {
                MessageBox.Show("Detector instance is null!");
                return;
            }
            // Every press adds a subscription. It is removed only at the end of the upload chain
            // or on a reject, or when the start fails.
            DetInstance.SubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
            int nRst = DetInstance.Invoke((int)Enm_WorkStatus.WS_StartAcq);
            // Err_WaitACK means the start was accepted and completes later; only then is StopAcq
            // scheduled 3000 ms on.
            if ((int)Enm_ErrorCode.Err_WaitACK == nRst)
            {
                new DelayTimer(3000, () =>
                {
                    // The return value of StopAcq is not checked here. A rejected stop reaches the
                    // DETECTOR_REJECTWORK branch, and a completed one reaches the WS_StopAcq
                    // status.
                    DetInstance.Invoke((int)Enm_WorkStatus.WS_StopAcq);
                }).Start();
            }
            else if (nRst != (int)Enm_ErrorCode.Err_OK)
            {
                // Any other code ends the attempt: the subscription just added is removed before
                // the error is shown.
                DetInstance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
                MessageBox.Show("StartAcq Failed! Err = " + ErrorHelper.GetErrorDesp(nRst));
            }
        }
    }
}
