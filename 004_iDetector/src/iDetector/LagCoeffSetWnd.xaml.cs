/*
 * Keeps an editable list of lag/ghost map items bound to the list view and exchanges it with the
 * detector through two Invoke commands of two native parameters each. Read passes a count blob and
 * a buffer sized for the whole table, then decodes that many fixed-size items; Write sends the
 * item count as a value and packs the items back to back into one blob. The native buffers are
 * allocated before each call and freed after it on both outcomes.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Lag and ghost correction coefficients per PGA / binning / time gap (LagGhostMapItem rows),
    /// read from and written to the detector as one blob of 84-byte items.
    /// </summary>
    public partial class LagCoeffSetWnd : Window
    {
        // The detector keeps a fixed table of this many items.
        private const int MaxItems = 100;
        private Detector _det;
        private ObservableCollection<LagGhostMapItem> _items = new ObservableCollection<LagGhostMapItem>();

        public LagCoeffSetWnd(Detector instance)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            _det = instance;
            xLagList.ItemsSource = _items;
        }

        private void OnClickAdd(object sender, RoutedEventArgs e)
        {
            // The new item is compared with each existing one using ==; on a match the message is
            // shown and nothing is added.
            LagGhostMapItem item = new LagGhostMapItem();
            foreach (LagGhostMapItem other in _items)
            {
                if (other == item)
                {
                    MessageBox.Show("An item with the same PGA, binning and time gap exists.");
                    return;
                }
            }
            _items.Add(item);
        }

        private void OnClickDelete(object sender, RoutedEventArgs e)
        {
            LagGhostMapItem item = xLagList.SelectedItem as LagGhostMapItem;
            if (item != null)
                _items.Remove(item);
        }

        private void OnClickRead(object sender, RoutedEventArgs e)
        {
            int nItemSize = LagGhostMapItem.GetArrayLength();
            TelmeNiaCmdParam[] paras = new TelmeNiaCmdParam[2];
            paras[0].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            paras[0].blc.uBytes = sizeof(int);
            paras[0].blc.pData = Marshal.AllocHGlobal(sizeof(int));
            // The count slot is zeroed, so a reply that does not fill it reads as zero items.
            Marshal.WriteInt32(paras[0].blc.pData, 0);
            paras[1].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            // The reply buffer covers all MaxItems entries, whatever count the detector reports.
            paras[1].blc.uBytes = (uint)(nItemSize * MaxItems);
            paras[1].blc.pData = Marshal.AllocHGlobal((int)paras[1].blc.uBytes);

            int nRet = _det.Invoke((int)BoardCmdDefine.Ipc_ReadLagGhostMap, paras, paras.Length);
            if (nRet != (int)TELMENIA_STATUS.TELMENIA_STATUS_SUCCESS)
            {
                xResult.Content = "Read failed";
                MessageBox.Show("Read lag/ghost coefficients failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
            }
            else
            {
                // The first blob holds the number of valid items in the second.
                int nCount = Math.Min(Marshal.ReadInt32(paras[0].blc.pData), MaxItems);
                // The count was clamped to MaxItems above, so a reported 120 reads only 100 items
                // and each slice at i * nItemSize stays inside this copy.
                byte[] data = new byte[nItemSize * MaxItems];
                Marshal.Copy(paras[1].blc.pData, data, 0, data.Length);
                // The list is replaced only after a successful read; a failed read keeps the
                // current items.
                _items.Clear();
                for (int i = 0; i < nCount; i++)
                {
                    byte[] buffer = new byte[nItemSize];
                    Array.Copy(data, i * nItemSize, buffer, 0, nItemSize);
                    LagGhostMapItem item = new LagGhostMapItem();
                    item.Load(buffer);
                    _items.Add(item);
                }
                xResult.Content = "Read succeed";
            }
            Marshal.FreeHGlobal(paras[0].blc.pData);
            Marshal.FreeHGlobal(paras[1].blc.pData);
        }

        private void OnClickWrite(object sender, RoutedEventArgs e)
        {
            int nItemSize = LagGhostMapItem.GetArrayLength();
            TelmeNiaCmdParam[] paras = new TelmeNiaCmdParam[2];
            paras[0].pt = TELMENIA_PARAM_TYPE.Ipt_Value;
            paras[0].var.vt = TELMENIA_VAR_TYPE.Ivt_Int32;
            // Unlike Read, the count goes as an Int32 value parameter instead of a blob.
            paras[0].var.val.nVal = _items.Count;
            paras[1].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            paras[1].blc.uBytes = (uint)(nItemSize * _items.Count);
            // With no items uBytes is 0, yet one byte is still allocated so pData is a real
            // pointer to free; the loop then copies nothing.
            paras[1].blc.pData = Marshal.AllocHGlobal(Math.Max(1, (int)paras[1].blc.uBytes));
            for (int i = 0; i < _items.Count; i++)
            {
                byte[] buffer = _items[i].ToArray();
                // Exactly nItemSize bytes of each item are copied, so item i fills the slot
                // starting at byte i * nItemSize.
                Marshal.Copy(buffer, 0, paras[1].blc.pData + i * nItemSize, nItemSize);
            }

            int nRet = _det.Invoke((int)BoardCmdDefine.Ipc_WriteLagGhostMap, paras, paras.Length);
            if (nRet != (int)TELMENIA_STATUS.TELMENIA_STATUS_SUCCESS)
            {
                xResult.Content = "Write failed";
                MessageBox.Show("Write lag/ghost coefficients failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
            }
            else
            {
                xResult.Content = "Write succeed";
            }
            // Only the blob was allocated here; the count went by value.
            Marshal.FreeHGlobal(paras[1].blc.pData);
        }
    }
}
