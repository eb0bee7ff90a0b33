using System.Collections.Generic;
using System.Linq;

namespace iDetector
{
    public delegate void AttrValChangedHandler(int nAttrID, string strAttrName);

    /// <summary>
    /// A monitored attribute: its SDK description and the value last read. Pages share the item,
    /// so a change made to info is seen by every later FindItem.
    /// </summary>
    public class AttrMonitorItem
    {
        public AttrInfo info;
        public TelmeNiaVariant var;
        internal int nRefCount;
    }

    /// <summary>
    /// The attributes a detector's pages watch. Each AddRef of an ID needs a ReleaseRef; the ID is
    /// watched while its count is above zero. Update reads every watched value again and reports
    /// the ones that changed through AttrValChangedEvent and the detector's PropertyChanged.
    /// </summary>
    public class AttrChangingMonitor
    {
        private Detector _det;
        private Dictionary<int, AttrMonitorItem> _items = new Dictionary<int, AttrMonitorItem>();

        public event AttrValChangedHandler AttrValChangedEvent;

        public AttrChangingMonitor(Detector det)
        {
            _det = det;
        }

        public void AddRef(int nAttrID)
        {
            lock (_items)
            {
                AttrMonitorItem item;
                if (!_items.TryGetValue(nAttrID, out item))
                {
                    item = new AttrMonitorItem();
                    SdkInterface.GetAttrInfo(_det.ID, nAttrID, ref item.info);
                    SdkInterface.GetAttr(_det.ID, nAttrID, ref item.var);
                    _items[nAttrID] = item;
                }
                item.nRefCount++;
            }
            // an item released keeps the value last reported: watched again (a page shown again),
            // its rows hear of a change made meanwhile
            Refresh(nAttrID, true);
        }

        public void AddRef(int[] nAttrIDs)
        {
            foreach (int nAttrID in nAttrIDs)
            {
                AddRef(nAttrID);
            }
        }

        public void ReleaseRef(int nAttrID)
        {
            lock (_items)
            {
                AttrMonitorItem item;
                if (_items.TryGetValue(nAttrID, out item) && item.nRefCount > 0)
                {
                    item.nRefCount--;
                }
            }
        }

        public void ReleaseRef(int[] nAttrIDs)
        {
            foreach (int nAttrID in nAttrIDs)
            {
                ReleaseRef(nAttrID);
            }
        }

        /// <summary>
        /// The item of a watched attribute, null when nobody watches it.
        /// </summary>
        public AttrMonitorItem FindItem(int nAttrID)
        {
            lock (_items)
            {
                AttrMonitorItem item;
                _items.TryGetValue(nAttrID, out item);
                return item != null && item.nRefCount > 0 ? item : null;
            }
        }

        /// <summary>
        /// Reads every watched attribute again and reports the ones that changed. DetPage passes
        /// false after a connect or a RAM write: those changes are reported too, or the pages'
        /// rows would keep showing the values from before.
        /// </summary>
        public void Update(bool bAfterTask = false)
        {
            int[] ids;
            lock (_items)
            {
                ids = _items.Keys.ToArray();
            }
            foreach (int nAttrID in ids)
            {
                Refresh(nAttrID, true);
            }
        }

        internal void Refresh(int nAttrID, bool bNotify)
        {
            AttrMonitorItem item = FindItem(nAttrID);
            TelmeNiaVariant var = new TelmeNiaVariant();
            if (item == null || SdkInterface.GetAttr(_det.ID, nAttrID, ref var) != (int)ErrorCode.NO_ERROR)
            {
                return;
            }
            bool bChanged = var.vt != item.var.vt || var.val.nVal != item.var.val.nVal
                || var.val.fVal != item.var.val.fVal || var.val.strVal != item.var.val.strVal;
            item.var = var;
            if (bChanged && bNotify)
            {
                _det.NotifyAttrChanged(nAttrID);
                AttrValChangedHandler handler = AttrValChangedEvent;
                if (handler != null)
                {
                    handler(nAttrID, item.info.strName);
                }
            }
        }
    }
}
