/*
 * Wraps one detector of the SDK, named by its ID, for the UI: commands, abort, image pull and
 * monitoring switches, and attribute reads and writes all call SdkInterface with that ID.
 * Attribute properties query the SDK on every read and keep no cache. A static map, built by
 * reflection from the Prop_ property names, lets NotifyAttrChanged turn an attribute ID into
 * PropertyChanged events for data bindings. SDK callbacks reach subscribers through
 * RaiseSdkCallbackEvent, and BatterStatusConverter turns a charging status into a battery icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace iDetector
{
    /// <summary>
    /// Groups a detector with its shell and the SDKInvokeProxy built from both; because this is a
    /// struct, each copy still points at the same three objects.
    /// </summary>
    public struct DetectorInfo
    {
        public SDKInvokeProxy InvokeProxy;
        public Detector Detector;
        public Shell Shell;

        public DetectorInfo(Detector instance, Shell shell)
        {
            this.Detector = instance;
            this.Shell = shell;
            // The proxy is made from the detector and shell just stored, so a DetectorInfo built
            // by this constructor starts with a proxy for exactly this pair.
            InvokeProxy = new SDKInvokeProxy(this.Detector, shell);
        }
    }

    /// <summary>
    /// One detector instance of the SDK (see FpdMgr.Create). Commands and attributes go to the SDK
    /// by the detector ID; every Prop_X property reads (or writes) the SDK attribute Enm_AttrId.X.
    /// PropertyChanged is raised for a property when AttrChangingMonitor sees its attribute change.
    /// </summary>
    public class Detector : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// SDK events of this detector, raised on the SDK's thread (see FpdMgr).
        /// </summary>
        public event SdkCallbackEventHandler SdkCallbackEvent;

        // Attribute ID -> names of the Prop_ properties that show it (property name = "Prop_" + member name).
        private static readonly Dictionary<int, List<string>> _propNames = new Dictionary<int, List<string>>();

        /// <summary>
        /// Runs once, before the first Detector is used. For each public property whose name starts
        /// with Prop_, the rest of the name is parsed as an Enm_AttrId name, e.g. Prop_Attr_Width
        /// gives Attr_Width. A property whose remainder names no member is left out and never gets
        /// change notifications. A list per ID lets several properties share one attribute.
        /// </summary>
        static Detector()
        {
            foreach (PropertyInfo prop in typeof(Detector).GetProperties())
            {
                Enm_AttrId id;
                if (prop.Name.StartsWith("Prop_") && Enum.TryParse(prop.Name.Substring(5), out id))
                {
                    if (!_propNames.ContainsKey((int)id))
                    {
                        _propNames[(int)id] = new List<string>();
                    }
                    _propNames[(int)id].Add(prop.Name);
                }
            }
        }

        public Detector(int nDetectorID)
        {
            ID = nDetectorID;
            // The monitor is given this instance at construction, after ID is set, so it exists
            // for the detector's whole life.
            AttrChangingMonitor = new AttrChangingMonitor(this);
        }

        /// <summary>
        /// Set only in the constructor; every SDK call in this class passes it to name the
        /// detector.
        /// </summary>
        public int ID { get; private set; }

        public AttrChangingMonitor AttrChangingMonitor { get; private set; }

        /// <summary>
        /// Link state last seen by the main window's monitor.
        /// </summary>
        public Enm_ConnectionState ConnectState { get; set; }

        private string _task = "";
        /// <summary>
        /// Text of the task the pages run, shown in the status bar.
        /// </summary>
        public string TASK
        {
            get { return _task; }
            // Raises PropertyChanged on every assignment, even when the text is unchanged.
            set
            {
                _task = value;
                NotifyPropertyChanged("TASK");
            }
        }

        #region Commands
        /// <summary>
        /// Packs the arguments as SDKInvokeProxy does: string to String, float or double to F4,
        /// anything else (int, enum, bool) to I4.
        /// </summary>
        public int Invoke(int nCmdId, params object[] ParamList)
        {
            // Builds one SDK parameter per argument, with pt left Unknown. Example: Invoke(cmd,
            // "a.bin", 2.5, true) gives a String "a.bin", an F4 2.5f and an I4 1. A double is
            // narrowed to float and may lose precision. A null argument falls to the integer
            // branch and becomes 0. A value outside the int range, such as a large long, makes
            // Convert.ToInt32 throw OverflowException.
            TelmeNiaCmdParam[] CmdParam = new TelmeNiaCmdParam[ParamList.Length];
            for (int i = 0; i < ParamList.Length; i++)
            {
                CmdParam[i].pt = TELMENIA_PARAM_TYPE.Unknown;
                CmdParam[i].var = new TelmeNiaVariant();
                if (ParamList[i] is string)
                {
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.String;
                    CmdParam[i].var.val.strVal = (string)ParamList[i];
                }
                else if (ParamList[i] is float || ParamList[i] is double)
                {
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.F4;
                    CmdParam[i].var.val.fVal = Convert.ToSingle(ParamList[i]);
                }
                else
                {
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.I4;
                    CmdParam[i].var.val.nVal = Convert.ToInt32(ParamList[i]);
                }
            }
            return Invoke(nCmdId, CmdParam, CmdParam.Length);
        }

        /// <summary>
        /// The low-level form: the caller fills the parameters and the count, and the SDK's return
        /// code is passed back unchanged.
        /// </summary>
        public int Invoke(int nCmdId, TelmeNiaCmdParam[] aParas, int nParCount)
        {
            return SdkInterface.Invoke(ID, nCmdId, aParas, nParCount);
        }

        /// <summary>
        /// Sends a request to the control box behind the detector: the request code and the
        /// buffer of nLen bytes go as the command's two parameters.
        /// </summary>
        public int Request(int nCmdId, Enm_IDCRequest eRequest, int nLen, IntPtr pBuffer)
        {
            // The first parameter is a plain Int32 value holding the request code. The second is a
            // blob whose byte count and data pointer come straight from nLen and pBuffer, e.g.
            // nLen 64 gives uBytes 64.
            TelmeNiaCmdParam[] CmdParam = new TelmeNiaCmdParam[2];
            CmdParam[0].pt = TELMENIA_PARAM_TYPE.Ipt_Value;
            CmdParam[0].var.vt = TELMENIA_VAR_TYPE.Ivt_Int32;
            CmdParam[0].var.val.nVal = (int)eRequest;
            CmdParam[1].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            CmdParam[1].blc.uBytes = (uint)nLen;
            CmdParam[1].blc.pData = pBuffer;
            return Invoke(nCmdId, CmdParam, CmdParam.Length);
        }

        public int Abort()
        {
            // Returns the SDK's code for the abort request.
            return SdkInterface.Abort(ID);
        }

        public void EnablePullImage()
        {
            // The second argument is a 1/0 switch: 1 here turns image pulling on, and
            // DisablePullImage sends 0 to turn it off.
            SdkInterface.EnablePullImage(ID, 1);
        }

        public void DisablePullImage()
        {
            SdkInterface.EnablePullImage(ID, 0);
        }

        public void StartMonitorImage()
        {
            // Same 1/0 switch for image monitoring: 1 starts it, and StopmonitorImage sends 0.
            SdkInterface.MonitorImage(ID, 1);
        }

        public void StopmonitorImage()
        {
            SdkInterface.MonitorImage(ID, 0);
        }

        public int GetAuthority()
        {
            // Not tied to this detector's ID; returns 0 if the SDK leaves the value untouched, and
            // the SDK's return code is not consulted.
            int nAuthority = 0;
            SdkInterface.GetAuthority(ref nAuthority);
            return nAuthority;
        }
        #endregion

        #region Callback
        /// <summary>
        /// A handler subscribed again is still called once per event.
        /// </summary>
        public void SubscribeCBEvent(SdkCallbackEventHandler handler)
        {
            // Removing a handler that is not attached does nothing, so this remove-then-add pair
            // works for a first subscription and a repeated one alike.
            SdkCallbackEvent -= handler;
            SdkCallbackEvent += handler;
        }

        public void UnSubscribeCBEvent(SdkCallbackEventHandler handler)
        {
            SdkCallbackEvent -= handler;
        }

        internal void RaiseSdkCallbackEvent(int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // Copying the delegate first means that an unsubscribe on another thread, between the
            // null check and the call, cannot leave a null to invoke; handlers run on the calling
            // thread.
            SdkCallbackEventHandler handler = SdkCallbackEvent;
            if (handler != null)
            {
                handler(this, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, pParam);
            }
        }
        #endregion

        #region Attributes
        public int GetAttr(int nAttrID, out TelmeNiaVariant var)
        {
            // var is reset before the call so that no value from the caller survives; the SDK's
            // return code is returned, and var holds what the SDK wrote.
            var = new TelmeNiaVariant();
            return SdkInterface.GetAttr(ID, nAttrID, ref var);
        }

        public string GetAttrStrInfo(int nAttrID)
        {
            TelmeNiaVariant var;
            // The return code is ignored, and strVal is returned whatever vt the SDK set.
            GetAttr(nAttrID, out var);
            return var.val.strVal;
        }

        private int GetInt(Enm_AttrId id)
        {
            TelmeNiaVariant var;
            GetAttr((int)id, out var);
            // An F4 attribute is truncated toward zero, e.g. 2.7 becomes 2 and -2.7 becomes -2;
            // any other tag is taken from nVal.
            return var.vt == TELMENIA_VAR_TYPE.F4 ? (int)var.val.fVal : var.val.nVal;
        }

        private float GetFloat(Enm_AttrId id)
        {
            TelmeNiaVariant var;
            GetAttr((int)id, out var);
            // The mirror of GetInt: an I4 value such as 3 becomes 3.0f, and any other tag is read
            // as fVal.
            return var.vt == TELMENIA_VAR_TYPE.I4 ? var.val.nVal : var.val.fVal;
        }

        private string GetStr(Enm_AttrId id)
        {
            return GetAttrStrInfo((int)id);
        }

        private void SetInt(Enm_AttrId id, int value)
        {
            // Writes straight to the SDK. The return code is dropped and no PropertyChanged is
            // raised here, so bound views update only when NotifyAttrChanged runs for this ID.
            SdkInterface.SetAttr(ID, (int)id, value);
        }

        private void NotifyPropertyChanged(string strName)
        {
            // Same local copy as in RaiseSdkCallbackEvent, so a handler removed on another thread
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for every property that shows the attribute.
        /// </summary>
        internal void NotifyAttrChanged(int nAttrID)
        {
            List<string> names;
            // IDs with no Prop_ property raise nothing; otherwise each listed name gets its own
            // PropertyChanged event, in list order.
            if (_propNames.TryGetValue(nAttrID, out names))
            {
                names.ForEach(NotifyPropertyChanged);
            }
        }

        /// <summary>
        /// Refreshes the monitored value of the attribute and raises PropertyChanged for strName
        /// even when the value did not change.
        /// </summary>
        public void ForceUpdatePropertyChanged(string strName, int nAttrID)
        {
            AttrChangingMonitor.Refresh(nAttrID, false);
            // strName is raised as given, so it need not be one of the names the map holds for
            // nAttrID.
            NotifyPropertyChanged(strName);
        }
        #endregion

        #region Derived values
        /// <summary>
        /// Subset folder of the calibration files: the current subset, else the default one, else "Default".
        /// </summary>
        public string GetCurSubsetFolderName()
        {
            // Example: a current subset of "" and a default subset of "Sub1" give "Sub1"; both
            // null or empty give "Default".
            string subset = Prop_Attr_CurrentSubset;
            if (string.IsNullOrEmpty(subset))
            {
                subset = Prop_Cfg_DefaultSubset;
            }
            return string.IsNullOrEmpty(subset) ? "Default" : subset;
        }

        public string ConvertPGAToString()
        {
            // Decimal text of the PGA attribute, e.g. 6 gives "6".
            return Prop_Attr_UROM_PGA.ToString();
        }

        public int DTDI_PreviewMode()
        {
            return Prop_Attr_UROM_PreviewImgMode_W;
        }

        public bool DTDI_IsPreviewMode()
        {
            // Only a mode value of exactly 1 counts as preview; 0, 2 or any other value does not.
            return 1 == DTDI_PreviewMode();
        }

        // ImageEnergyType is a bit mask: bit n set means energy n+1 is acquired.
        public int GetEnergyNumber()
        {
            int nType = Prop_Attr_UROM_ImageEnergyType;
            int nCount = 0;
            // Counts the set bits by clearing the lowest one on each pass, so the loop runs once
            // per set bit. Example: 5 (binary 101) becomes 4, then 0, giving 2 energies; 0 gives
            // 0.
            for (; nType != 0; nType &= nType - 1)
            {
                nCount++;
            }
            return nCount;
        }

        public bool IsSupportMultiEnergy()
        {
            AttrInfo info = new AttrInfo();
            // Support is judged only by whether GetAttrInfo for the energy-type attribute returns
            // NO_ERROR for this detector; the returned info itself is not read.
            return SdkInterface.GetAttrInfo(ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType, ref info) == (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// nEnergyIndex is the energy of a frame (1-based); the last one is the highest bit set.
        /// </summary>
        public bool IsLastFrameOfMultiEnergy(int nEnergyIndex)
        {
            // True once no bits remain above the given energy. Example with mask 3 (energies 1 and
            // 2): index 1 gives 3>>1 = 1, so not last; index 2 gives 3>>2 = 0, so last.
            return (Prop_Attr_UROM_ImageEnergyType >> nEnergyIndex) == 0;
        }
        #endregion

        #region Attribute properties
        /// <summary>
        /// Each getter makes a fresh SDK query. The property name must stay "Prop_" plus the exact
        /// Enm_AttrId member name, or the static constructor will not map it and bindings will miss
        /// its change notices. Properties with a setter write an int through SetInt.
        /// </summary>
        public int Prop_Attr_AcqParam_Binning_W { get => GetInt(Enm_AttrId.Attr_AcqParam_Binning_W); set => SetInt(Enm_AttrId.Attr_AcqParam_Binning_W, value); }
        public int Prop_Attr_AcqParam_CofPGA_W { get => GetInt(Enm_AttrId.Attr_AcqParam_CofPGA_W); set => SetInt(Enm_AttrId.Attr_AcqParam_CofPGA_W, value); }
        public int Prop_Attr_AcqParam_FluroSync_W { get => GetInt(Enm_AttrId.Attr_AcqParam_FluroSync_W); set => SetInt(Enm_AttrId.Attr_AcqParam_FluroSync_W, value); }
        public int Prop_Attr_AcqParam_HWCorrectionEnable_W { get => GetInt(Enm_AttrId.Attr_AcqParam_HWCorrectionEnable_W); set => SetInt(Enm_AttrId.Attr_AcqParam_HWCorrectionEnable_W, value); }
        public int Prop_Attr_AcqParam_HWPreoffsetAcqNumber_W { get => GetInt(Enm_AttrId.Attr_AcqParam_HWPreoffsetAcqNumber_W); set => SetInt(Enm_AttrId.Attr_AcqParam_HWPreoffsetAcqNumber_W, value); }
        public int Prop_Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W { get => GetInt(Enm_AttrId.Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W); set => SetInt(Enm_AttrId.Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W, value); }
        public int Prop_Attr_AcqParam_IntegrationMethod_W { get => GetInt(Enm_AttrId.Attr_AcqParam_IntegrationMethod_W); set => SetInt(Enm_AttrId.Attr_AcqParam_IntegrationMethod_W, value); }
        public int Prop_Attr_AcqParam_Mode_W { get => GetInt(Enm_AttrId.Attr_AcqParam_Mode_W); set => SetInt(Enm_AttrId.Attr_AcqParam_Mode_W, value); }
        public int Prop_Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W { get => GetInt(Enm_AttrId.Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W); set => SetInt(Enm_AttrId.Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W, value); }
        public int Prop_Attr_AcqParam_OffsetType_W { get => GetInt(Enm_AttrId.Attr_AcqParam_OffsetType_W); set => SetInt(Enm_AttrId.Attr_AcqParam_OffsetType_W, value); }
        public int Prop_Attr_AcqParam_PGA_W { get => GetInt(Enm_AttrId.Attr_AcqParam_PGA_W); set => SetInt(Enm_AttrId.Attr_AcqParam_PGA_W, value); }
        public int Prop_Attr_AcqParam_ROIColEndPos_W { get => GetInt(Enm_AttrId.Attr_AcqParam_ROIColEndPos_W); set => SetInt(Enm_AttrId.Attr_AcqParam_ROIColEndPos_W, value); }
        public int Prop_Attr_AcqParam_ROIColStartPos_W { get => GetInt(Enm_AttrId.Attr_AcqParam_ROIColStartPos_W); set => SetInt(Enm_AttrId.Attr_AcqParam_ROIColStartPos_W, value); }
        public int Prop_Attr_AcqParam_ROIRowEndPos_W { get => GetInt(Enm_AttrId.Attr_AcqParam_ROIRowEndPos_W); set => SetInt(Enm_AttrId.Attr_AcqParam_ROIRowEndPos_W, value); }
        public int Prop_Attr_AcqParam_ROIRowStartPos_W { get => GetInt(Enm_AttrId.Attr_AcqParam_ROIRowStartPos_W); set => SetInt(Enm_AttrId.Attr_AcqParam_ROIRowStartPos_W, value); }
        public int Prop_Attr_AcqParam_SequenceIntervalTime_HighPrecision_W { get => GetInt(Enm_AttrId.Attr_AcqParam_SequenceIntervalTime_HighPrecision_W); set => SetInt(Enm_AttrId.Attr_AcqParam_SequenceIntervalTime_HighPrecision_W, value); }
        public int Prop_Attr_AcqParam_SetDelayTime_W { get => GetInt(Enm_AttrId.Attr_AcqParam_SetDelayTime_W); set => SetInt(Enm_AttrId.Attr_AcqParam_SetDelayTime_W, value); }
        public int Prop_Attr_AcqParam_Zoom_W { get => GetInt(Enm_AttrId.Attr_AcqParam_Zoom_W); set => SetInt(Enm_AttrId.Attr_AcqParam_Zoom_W, value); }
        /// <summary>
        /// From here, most properties have only a getter, so they can be shown but not written
        /// through this class.
        /// </summary>
        public int Prop_Attr_Authority => GetInt(Enm_AttrId.Attr_Authority);
        public int Prop_Attr_Battery_2nd_ChargingStatus => GetInt(Enm_AttrId.Attr_Battery_2nd_ChargingStatus);
        public int Prop_Attr_Battery_2nd_Exist => GetInt(Enm_AttrId.Attr_Battery_2nd_Exist);
        public int Prop_Attr_Battery_2nd_Remaining => GetInt(Enm_AttrId.Attr_Battery_2nd_Remaining);
        public int Prop_Attr_Battery_ChargingStatus => GetInt(Enm_AttrId.Attr_Battery_ChargingStatus);
        public int Prop_Attr_Battery_Exist => GetInt(Enm_AttrId.Attr_Battery_Exist);
        public int Prop_Attr_Battery_ExternalPower => GetInt(Enm_AttrId.Attr_Battery_ExternalPower);
        public int Prop_Attr_Battery_Remaining => GetInt(Enm_AttrId.Attr_Battery_Remaining);
        public int Prop_Attr_ConnState => GetInt(Enm_AttrId.Attr_ConnState);
        public int Prop_Attr_CurrentCorrectOption => GetInt(Enm_AttrId.Attr_CurrentCorrectOption);
        /// <summary>
        /// String attributes use GetStr, so they return strVal without checking the variant's tag.
        /// </summary>
        public string Prop_Attr_CurrentSubset => GetStr(Enm_AttrId.Attr_CurrentSubset);
        public int Prop_Attr_CurrentTask => GetInt(Enm_AttrId.Attr_CurrentTask);
        public int Prop_Attr_CurrentTransaction => GetInt(Enm_AttrId.Attr_CurrentTransaction);
        public int Prop_Attr_DefectTotalFrames => GetInt(Enm_AttrId.Attr_DefectTotalFrames);
        public int Prop_Attr_DefectValidFrames => GetInt(Enm_AttrId.Attr_DefectValidFrames);
        public int Prop_Attr_DefectValidityState => GetInt(Enm_AttrId.Attr_DefectValidityState);
        public int Prop_Attr_FROM_BinningMode => GetInt(Enm_AttrId.Attr_FROM_BinningMode);
        public int Prop_Attr_FROM_ExpWindowTime_W => GetInt(Enm_AttrId.Attr_FROM_ExpWindowTime_W);
        public int Prop_Attr_FROM_InnerSubFlow_W => GetInt(Enm_AttrId.Attr_FROM_InnerSubFlow_W);
        public int Prop_Attr_FROM_PrepCapMode_W => GetInt(Enm_AttrId.Attr_FROM_PrepCapMode_W);
        public int Prop_Attr_FROM_ProductNo => GetInt(Enm_AttrId.Attr_FROM_ProductNo);
        public string Prop_Attr_FROM_SerialNo_W => GetStr(Enm_AttrId.Attr_FROM_SerialNo_W);
        public int Prop_Attr_FROM_SetDelayTime_W => GetInt(Enm_AttrId.Attr_FROM_SetDelayTime_W);
        public int Prop_Attr_FROM_TriggerMode_W => GetInt(Enm_AttrId.Attr_FROM_TriggerMode_W);
        /// <summary>
        /// Float attributes go through GetFloat, which also accepts an I4 value from the SDK.
        /// </summary>
        public float Prop_Attr_FWUpdateProgress => GetFloat(Enm_AttrId.Attr_FWUpdateProgress);
        public int Prop_Attr_FsmState => GetInt(Enm_AttrId.Attr_FsmState);
        public int Prop_Attr_GainTotalFrames => GetInt(Enm_AttrId.Attr_GainTotalFrames);
        public int Prop_Attr_GainValidFrames => GetInt(Enm_AttrId.Attr_GainValidFrames);
        public int Prop_Attr_GainValidityState => GetInt(Enm_AttrId.Attr_GainValidityState);
        public int Prop_Attr_HallSensorValue => GetInt(Enm_AttrId.Attr_HallSensorValue);
        public int Prop_Attr_Height => GetInt(Enm_AttrId.Attr_Height);
        public int Prop_Attr_HwTmpl_MultiEnergy_Offset_ElapsedHours => GetInt(Enm_AttrId.Attr_HwTmpl_MultiEnergy_Offset_ElapsedHours);
        public int Prop_Attr_HwTmpl_MultiEnergy_Offset_Exist => GetInt(Enm_AttrId.Attr_HwTmpl_MultiEnergy_Offset_Exist);
        public int Prop_Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime => GetInt(Enm_AttrId.Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime);
        public int Prop_Attr_IDC_State => GetInt(Enm_AttrId.Attr_IDC_State);
        public int Prop_Attr_ImageTransProgress => GetInt(Enm_AttrId.Attr_ImageTransProgress);
        public int Prop_Attr_LagTotalFrames => GetInt(Enm_AttrId.Attr_LagTotalFrames);
        public int Prop_Attr_LagValidFrames => GetInt(Enm_AttrId.Attr_LagValidFrames);
        public int Prop_Attr_MultiGainPointNumber => GetInt(Enm_AttrId.Attr_MultiGainPointNumber);
        public int Prop_Attr_NetworkInterface => GetInt(Enm_AttrId.Attr_NetworkInterface);
        public int Prop_Attr_Network_LAN_DHCPEnable => GetInt(Enm_AttrId.Attr_Network_LAN_DHCPEnable);
        public string Prop_Attr_Network_LAN_IP_Addr => GetStr(Enm_AttrId.Attr_Network_LAN_IP_Addr);
        public int Prop_Attr_Network_WLAN_DHCPEnable => GetInt(Enm_AttrId.Attr_Network_WLAN_DHCPEnable);
        public string Prop_Attr_Network_WLAN_IP_Addr => GetStr(Enm_AttrId.Attr_Network_WLAN_IP_Addr);
        public int Prop_Attr_OffsetTotalFrames => GetInt(Enm_AttrId.Attr_OffsetTotalFrames);
        public int Prop_Attr_OffsetValidityState => GetInt(Enm_AttrId.Attr_OffsetValidityState);
        public int Prop_Attr_Prod_DriveMode => GetInt(Enm_AttrId.Attr_Prod_DriveMode);
        public int Prop_Attr_Prod_DummyBottom => GetInt(Enm_AttrId.Attr_Prod_DummyBottom);
        public int Prop_Attr_Prod_DummyLeft => GetInt(Enm_AttrId.Attr_Prod_DummyLeft);
        public int Prop_Attr_Prod_DummyRight => GetInt(Enm_AttrId.Attr_Prod_DummyRight);
        public int Prop_Attr_Prod_DummyTop => GetInt(Enm_AttrId.Attr_Prod_DummyTop);
        public int Prop_Attr_Prod_FullHeight => GetInt(Enm_AttrId.Attr_Prod_FullHeight);
        public int Prop_Attr_Prod_FullWidth => GetInt(Enm_AttrId.Attr_Prod_FullWidth);
        public int Prop_Attr_Prod_PhysicalAfeChSize => GetInt(Enm_AttrId.Attr_Prod_PhysicalAfeChSize);
        public int Prop_Attr_Prod_PhysicalGateBottomEdgeSize => GetInt(Enm_AttrId.Attr_Prod_PhysicalGateBottomEdgeSize);
        public int Prop_Attr_Prod_PhysicalGateSize => GetInt(Enm_AttrId.Attr_Prod_PhysicalGateSize);
        public int Prop_Attr_Prod_PhysicalGateTopEdgeSize => GetInt(Enm_AttrId.Attr_Prod_PhysicalGateTopEdgeSize);
        public int Prop_Attr_Prod_PhysicalPixelSize => GetInt(Enm_AttrId.Attr_Prod_PhysicalPixelSize);
        public float Prop_Attr_RdResult_Humidity => GetFloat(Enm_AttrId.Attr_RdResult_Humidity);
        public float Prop_Attr_RdResult_RiskA_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskA_Shock_Threshold);
        public float Prop_Attr_RdResult_RiskB2A_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskB2A_Shock_Threshold);
        public float Prop_Attr_RdResult_RiskB_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskB_Shock_Threshold);
        public float Prop_Attr_RdResult_RiskC2B_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskC2B_Shock_Threshold);
        public float Prop_Attr_RdResult_RiskC_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskC_Shock_Threshold);
        public float Prop_Attr_RdResult_RiskD2C_Shock_Threshold => GetFloat(Enm_AttrId.Attr_RdResult_RiskD2C_Shock_Threshold);
        public float Prop_Attr_RdResult_T1 => GetFloat(Enm_AttrId.Attr_RdResult_T1);
        public float Prop_Attr_RdResult_T2 => GetFloat(Enm_AttrId.Attr_RdResult_T2);
        public int Prop_Attr_State => GetInt(Enm_AttrId.Attr_State);
        public float Prop_Attr_TransactionProgress => GetFloat(Enm_AttrId.Attr_TransactionProgress);
        public string Prop_Attr_UROM_ArmVersion => GetStr(Enm_AttrId.Attr_UROM_ArmVersion);
        public int Prop_Attr_UROM_BinningMode => GetInt(Enm_AttrId.Attr_UROM_BinningMode);
        public int Prop_Attr_UROM_BinningMode_W => GetInt(Enm_AttrId.Attr_UROM_BinningMode_W);
        public int Prop_Attr_UROM_CofPGA => GetInt(Enm_AttrId.Attr_UROM_CofPGA);
        public int Prop_Attr_UROM_DigitalBinning => GetInt(Enm_AttrId.Attr_UROM_DigitalBinning);
        public string Prop_Attr_UROM_DongleVersion => GetStr(Enm_AttrId.Attr_UROM_DongleVersion);
        public int Prop_Attr_UROM_DynaOffsetEnable_W => GetInt(Enm_AttrId.Attr_UROM_DynaOffsetEnable_W);
        public int Prop_Attr_UROM_DynamicFlag => GetInt(Enm_AttrId.Attr_UROM_DynamicFlag);
        public int Prop_Attr_UROM_ExpMode => GetInt(Enm_AttrId.Attr_UROM_ExpMode);
        public int Prop_Attr_UROM_ExpMode_W => GetInt(Enm_AttrId.Attr_UROM_ExpMode_W);
        public int Prop_Attr_UROM_ExpWindowTime => GetInt(Enm_AttrId.Attr_UROM_ExpWindowTime);
        public int Prop_Attr_UROM_ExpWindowTime_W => GetInt(Enm_AttrId.Attr_UROM_ExpWindowTime_W);
        public int Prop_Attr_UROM_FactoryMapMethod => GetInt(Enm_AttrId.Attr_UROM_FactoryMapMethod);
        public int Prop_Attr_UROM_FluroSync => GetInt(Enm_AttrId.Attr_UROM_FluroSync);
        public int Prop_Attr_UROM_FreesyncSubFlow => GetInt(Enm_AttrId.Attr_UROM_FreesyncSubFlow);
        public int Prop_Attr_UROM_HWOffsetType => GetInt(Enm_AttrId.Attr_UROM_HWOffsetType);
        public int Prop_Attr_UROM_HWOffsetType_W => GetInt(Enm_AttrId.Attr_UROM_HWOffsetType_W);
        public int Prop_Attr_UROM_ImageEnergyType => GetInt(Enm_AttrId.Attr_UROM_ImageEnergyType);
        /// <summary>
        /// One of the few UROM attributes with a setter; the multi-energy helpers read the non-W
        /// ImageEnergyType just above, not this one.
        /// </summary>
        public int Prop_Attr_UROM_ImageEnergyType_W { get => GetInt(Enm_AttrId.Attr_UROM_ImageEnergyType_W); set => SetInt(Enm_AttrId.Attr_UROM_ImageEnergyType_W, value); }
        public int Prop_Attr_UROM_InnerSubFlow => GetInt(Enm_AttrId.Attr_UROM_InnerSubFlow);
        public int Prop_Attr_UROM_InnerSubFlow_W => GetInt(Enm_AttrId.Attr_UROM_InnerSubFlow_W);
        public int Prop_Attr_UROM_IntegrateTime => GetInt(Enm_AttrId.Attr_UROM_IntegrateTime);
        public int Prop_Attr_UROM_IntegrationMethod => GetInt(Enm_AttrId.Attr_UROM_IntegrationMethod);
        public string Prop_Attr_UROM_KernelVersion => GetStr(Enm_AttrId.Attr_UROM_KernelVersion);
        public string Prop_Attr_UROM_MainVersion => GetStr(Enm_AttrId.Attr_UROM_MainVersion);
        public string Prop_Attr_UROM_McuVersion => GetStr(Enm_AttrId.Attr_UROM_McuVersion);
        public int Prop_Attr_UROM_PGA => GetInt(Enm_AttrId.Attr_UROM_PGA);
        public int Prop_Attr_UROM_PGA_W => GetInt(Enm_AttrId.Attr_UROM_PGA_W);
        public int Prop_Attr_UROM_PrepCapMode => GetInt(Enm_AttrId.Attr_UROM_PrepCapMode);
        public int Prop_Attr_UROM_PrepCapMode_W => GetInt(Enm_AttrId.Attr_UROM_PrepCapMode_W);
        public int Prop_Attr_UROM_PreviewImgMode_W => GetInt(Enm_AttrId.Attr_UROM_PreviewImgMode_W);
        public string Prop_Attr_UROM_ProductConfigCode => GetStr(Enm_AttrId.Attr_UROM_ProductConfigCode);
        public int Prop_Attr_UROM_ProductNo => GetInt(Enm_AttrId.Attr_UROM_ProductNo);
        public int Prop_Attr_UROM_ROIColEndPos => GetInt(Enm_AttrId.Attr_UROM_ROIColEndPos);
        public int Prop_Attr_UROM_ROIColStartPos => GetInt(Enm_AttrId.Attr_UROM_ROIColStartPos);
        public int Prop_Attr_UROM_ROIRowEndPos => GetInt(Enm_AttrId.Attr_UROM_ROIRowEndPos);
        public int Prop_Attr_UROM_ROIRowStartPos => GetInt(Enm_AttrId.Attr_UROM_ROIRowStartPos);
        public string Prop_Attr_UROM_ReadVersion => GetStr(Enm_AttrId.Attr_UROM_ReadVersion);
        public int Prop_Attr_UROM_SequenceIntervalTime => GetInt(Enm_AttrId.Attr_UROM_SequenceIntervalTime);
        public int Prop_Attr_UROM_SequenceIntervalTime_HighPrecision => GetInt(Enm_AttrId.Attr_UROM_SequenceIntervalTime_HighPrecision);
        public int Prop_Attr_UROM_SequenceIntervalTime_W => GetInt(Enm_AttrId.Attr_UROM_SequenceIntervalTime_W);
        public string Prop_Attr_UROM_SerialNo => GetStr(Enm_AttrId.Attr_UROM_SerialNo);
        public int Prop_Attr_UROM_SetDelayTime => GetInt(Enm_AttrId.Attr_UROM_SetDelayTime);
        public int Prop_Attr_UROM_SetDelayTime_W => GetInt(Enm_AttrId.Attr_UROM_SetDelayTime_W);
        public string Prop_Attr_UROM_ShockMcuVersion => GetStr(Enm_AttrId.Attr_UROM_ShockMcuVersion);
        public int Prop_Attr_UROM_SubProductNo => GetInt(Enm_AttrId.Attr_UROM_SubProductNo);
        public float Prop_Attr_UROM_SyncExpTime => GetFloat(Enm_AttrId.Attr_UROM_SyncExpTime);
        public int Prop_Attr_UROM_SyncInClearFlow => GetInt(Enm_AttrId.Attr_UROM_SyncInClearFlow);
        public int Prop_Attr_UROM_TDIScanDirection => GetInt(Enm_AttrId.Attr_UROM_TDIScanDirection);
        public int Prop_Attr_UROM_TriggerMode => GetInt(Enm_AttrId.Attr_UROM_TriggerMode);
        public int Prop_Attr_UROM_TriggerMode_W => GetInt(Enm_AttrId.Attr_UROM_TriggerMode_W);
        public int Prop_Attr_UROM_XCombWiseType => GetInt(Enm_AttrId.Attr_UROM_XCombWiseType);
        public int Prop_Attr_UROM_YCombWiseType => GetInt(Enm_AttrId.Attr_UROM_YCombWiseType);
        public int Prop_Attr_UROM_ZoomMode => GetInt(Enm_AttrId.Attr_UROM_ZoomMode);
        public int Prop_Attr_Width => GetInt(Enm_AttrId.Attr_Width);
        public string Prop_Attr_WifiStatu_LinkedAP => GetStr(Enm_AttrId.Attr_WifiStatu_LinkedAP);
        public int Prop_Attr_WifiStatu_WorkingBand => GetInt(Enm_AttrId.Attr_WifiStatu_WorkingBand);
        public int Prop_Attr_WifiStatu_WorkingLinkQuality => GetInt(Enm_AttrId.Attr_WifiStatu_WorkingLinkQuality);
        public int Prop_Attr_WifiStatu_WorkingSignalIntensity => GetInt(Enm_AttrId.Attr_WifiStatu_WorkingSignalIntensity);
        public int Prop_Attr_WifiStatu_WorkingTxPower => GetInt(Enm_AttrId.Attr_WifiStatu_WorkingTxPower);
        public int Prop_Attr_Wifi_AP_5GTransmitPower => GetInt(Enm_AttrId.Attr_Wifi_AP_5GTransmitPower);
        public int Prop_Attr_Wifi_AP_5GTransmitPower_W => GetInt(Enm_AttrId.Attr_Wifi_AP_5GTransmitPower_W);
        public int Prop_Attr_Wifi_AP_ApModeEn => GetInt(Enm_AttrId.Attr_Wifi_AP_ApModeEn);
        public int Prop_Attr_Wifi_AP_BandWidthSel => GetInt(Enm_AttrId.Attr_Wifi_AP_BandWidthSel);
        public int Prop_Attr_Wifi_AP_ChannelSel => GetInt(Enm_AttrId.Attr_Wifi_AP_ChannelSel);
        public int Prop_Attr_Wifi_AP_CountryCode => GetInt(Enm_AttrId.Attr_Wifi_AP_CountryCode);
        public string Prop_Attr_Wifi_AP_CountryCode_ByLetter => GetStr(Enm_AttrId.Attr_Wifi_AP_CountryCode_ByLetter);
        public int Prop_Attr_Wifi_AP_DhcpServerEn => GetInt(Enm_AttrId.Attr_Wifi_AP_DhcpServerEn);
        public int Prop_Attr_Wifi_AP_FrequencySel => GetInt(Enm_AttrId.Attr_Wifi_AP_FrequencySel);
        public string Prop_Attr_Wifi_AP_Key => GetStr(Enm_AttrId.Attr_Wifi_AP_Key);
        public string Prop_Attr_Wifi_AP_SSID => GetStr(Enm_AttrId.Attr_Wifi_AP_SSID);
        public int Prop_Attr_Wifi_AP_SecuritySel => GetInt(Enm_AttrId.Attr_Wifi_AP_SecuritySel);
        public int Prop_Attr_Wifi_Client_CurrentSel => GetInt(Enm_AttrId.Attr_Wifi_Client_CurrentSel);
        public int Prop_Attr_Wifi_Client_CurrentSel_W => GetInt(Enm_AttrId.Attr_Wifi_Client_CurrentSel_W);
        public int Prop_Attr_Wifi_Client_ListNum => GetInt(Enm_AttrId.Attr_Wifi_Client_ListNum);
        public int Prop_Attr_Wifi_Enable => GetInt(Enm_AttrId.Attr_Wifi_Enable);
        public int Prop_Attr_Wifi_EnableDelayTime => GetInt(Enm_AttrId.Attr_Wifi_EnableDelayTime);
        public string Prop_Attr_WorkDir => GetStr(Enm_AttrId.Attr_WorkDir);
        /// <summary>
        /// Prop_Cfg_ properties map to Enm_AttrId members that start with Cfg_ rather than Attr_,
        /// by the same name rule.
        /// </summary>
        public int Prop_Cfg_Calib_FactoryInSubset => GetInt(Enm_AttrId.Cfg_Calib_FactoryInSubset);
        public int Prop_Cfg_Calib_GainPoints_FactoryMode => GetInt(Enm_AttrId.Cfg_Calib_GainPoints_FactoryMode);
        public int Prop_Cfg_Calib_GainPoints_FactoryMode_I => GetInt(Enm_AttrId.Cfg_Calib_GainPoints_FactoryMode_I);
        public int Prop_Cfg_Calib_GenGainWithCompatibleMode => GetInt(Enm_AttrId.Cfg_Calib_GenGainWithCompatibleMode);
        public int Prop_Cfg_CalibrationFlow => GetInt(Enm_AttrId.Cfg_CalibrationFlow);
        /// <summary>
        /// Writable, like Cfg_FwUpgradeMethod below; the other Cfg_ properties are read-only here.
        /// </summary>
        public int Prop_Cfg_ClearAcqParam_DelayTime { get => GetInt(Enm_AttrId.Cfg_ClearAcqParam_DelayTime); set => SetInt(Enm_AttrId.Cfg_ClearAcqParam_DelayTime, value); }
        public string Prop_Cfg_DefaultSubset => GetStr(Enm_AttrId.Cfg_DefaultSubset);
        public float Prop_Cfg_FWUpdTimeOut => GetFloat(Enm_AttrId.Cfg_FWUpdTimeOut);
        public int Prop_Cfg_FwUpgradeMethod { get => GetInt(Enm_AttrId.Cfg_FwUpgradeMethod); set => SetInt(Enm_AttrId.Cfg_FwUpgradeMethod, value); }
        public int Prop_Cfg_LogLevel => GetInt(Enm_AttrId.Cfg_LogLevel);
        public int Prop_Cfg_MultiEnergy_Process => GetInt(Enm_AttrId.Cfg_MultiEnergy_Process);
        public int Prop_Cfg_MultiGainEnable => GetInt(Enm_AttrId.Cfg_MultiGainEnable);
        public int Prop_Cfg_ProductNo => GetInt(Enm_AttrId.Cfg_ProductNo);
        public int Prop_Cfg_ResetTimeout => GetInt(Enm_AttrId.Cfg_ResetTimeout);
        public int Prop_Cfg_RetransferImageEnable => GetInt(Enm_AttrId.Cfg_RetransferImageEnable);
        public int Prop_Cfg_SkipFirmwareCheck => GetInt(Enm_AttrId.Cfg_SkipFirmwareCheck);
        #endregion
    }

    #region 值转换：描述：转换电池图标
    /// <summary>
    /// Maps an integer charging status to an icon for a binding: null gives no image, 0 gives the
    /// plain battery picture, and any other number gives the charging one.
    /// </summary>
    public class BatterStatusConverter : IValueConverter
    {
        /// <summary>
        /// Both images are created once per converter instance from relative resource paths and are
        /// reused for every conversion.
        /// </summary>
        ImageSource[] _ImgSource = { new BitmapImage(new Uri("/Images/battery.png", UriKind.Relative)),
                                     new BitmapImage(new Uri("/Images/charging.png", UriKind.Relative))};
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // The value must be a boxed int; unboxing any other type, such as a long, throws
            // InvalidCastException.
            if ((int)value == 0)
                return _ImgSource[0];
            else
                return _ImgSource[1];
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No reverse mapping exists; returning null leaves the converter usable only for
            // one-way bindings.
            return null;
        }
    }
    #endregion
}
