using System;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// Puts the SDK's callback events, as text, at the top of a message combo box.
    /// </summary>
    public class GenerateEventMsg
    {
        private readonly ComboBox _comboMsg;

        /// <summary>When set, each callback event is also written to the log.</summary>
        public bool EnableLogCallbackEvent { get; set; }

        public GenerateEventMsg(ComboBox comboMsg)
        {
            _comboMsg = comboMsg;
        }

        public void AddSdkInfo(string info)
        {
            _comboMsg.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss ") + info);
            _comboMsg.SelectedIndex = 0;
        }

        public void AddSdkInfo(int detectorID, Enm_EventLevel level, int nEventID, int nParam1, int nParam2, string strMsg)
        {
            string eventName;
            if (!SdkInterface.EventTable.TryGetValue(nEventID, out eventName))
            {
                eventName = SdkInterface.EventTable[0];
            }
            string info = string.Format("Det[{0}] {1} Event[{2}]:{3} Param1={4} Param2={5} {6}",
                detectorID, level, nEventID, eventName, nParam1, nParam2, strMsg);
            if (EnableLogCallbackEvent)
            {
                Log.Instance().Write(info);
            }
            AddSdkInfo(info);
        }
    }
}
