/*
 * A view model edits a detector's VT table, in which each entry pairs a PGA and a Binning with a
 * VT value and, in the newer layout, a CapSel value. It reads the table from the detector into
 * VTMapList through a command, lets the user add, overwrite or remove entries, and writes the
 * whole list back. Two struct layouts are handled: the version byte in the detector's "VtMap" file
 * picks the layout for reading, and EnableSetCapSel, set by that read, picks the layout for
 * writing. Changing EnergyIndex reloads the table, and changing the selected PGA or Binning
 * refreshes the editor fields from the matching entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
namespace iDetector
{

    /// <summary>
    /// PGA Binning VT映射表对象
    /// </summary>
    public class VTMapItem : NotifyObject
    {
        /// <summary>
        /// The bindable properties below read and write this struct directly, and OnWriteVTMap
        /// copies it as it stands into the outgoing buffer.
        /// </summary>
        public stVTMapItem vtItem;


        public int PGA
        {
            set
            {
                vtItem.PGA = value;
                base.NotifyPropertyChanged("PGA");
            }
            get
            {
                return vtItem.PGA;
            }
        }

        public int Binning
        {
            set
            {
                vtItem.Binning = value;
                base.NotifyPropertyChanged("Binning");
            }
            get
            {
                return vtItem.Binning;
            }
        }

        public float VTValue
        {
            set
            {
                // Stored rounded to two decimals, so 1.236 is kept as 1.24.
                vtItem.VTValue = (float)Math.Round(value, 2);
                base.NotifyPropertyChanged("VTValue");
            }
            get
            {
                return vtItem.VTValue;
            }
        }

        public int CapSelValue
        {
            set
            {
                vtItem.CapSel = value;
                base.NotifyPropertyChanged("CapSelValue");
            }
            get
            {
                return vtItem.CapSel;
            }
        }


        /// <summary>
        /// Kept only on this object, not in the struct, so it is never written to the detector.
        /// </summary>
        public bool CapSelVisible
        {
            set
            {
                _CapSelVisibility = value;
                base.NotifyPropertyChanged("CapSelVisible");
            }
            get
            {
                return _CapSelVisibility;
            }
        }

        private bool _CapSelVisibility;
    }


    /// <summary>
    /// The editor fields (SelPGAValue, SelBinningValue, SetVTValue, SetCapSelValue) are separate
    /// from the list; AddVTItem copies them into the list and WriteVTMap sends the list.
    /// </summary>
    class VTConfigVM : NotifyObject
    {
        private Detector DetInstance { get; set; }
        public DelegateCommand AddVTItem { get; set; }
        public DelegateCommand DelVTItem { get; set; }
        public DelegateCommand ReadVTMap { get; set; }
        public DelegateCommand WriteVTMap { get; set; }

        public ObservableCollection<VTMapItem> VTMapList { get; set; }

        private VTMapItem _curVTItem;
        public VTMapItem CurVTItem
        {
            set
            {
                _curVTItem = value;
                NotifyPropertyChanged("CurVTItem");
            }
            get
            {
                return _curVTItem;
            }
        }


        public ObservableCollection<EnumDisplayItem> PGAList { get; set; }


        private int _selBinningValue;
        /// <summary>
        /// Setting this looks up the list entry with the new binning and the current PGA and loads
        /// its values into the editor fields.
        /// </summary>
        public int SelBinningValue
        {
            set
            {
                _selBinningValue = value;
                NotifyPropertyChanged("SelBinningValue");
                UpdateVtValue();
            }
            get
            {
                return _selBinningValue;
            }
        }

        public ObservableCollection<EnumDisplayItem> BinningList { get; set; }


        private int _selPGAValue;
        public int SelPGAValue
        {
            set
            {
                _selPGAValue = value;
                NotifyPropertyChanged("SelPGAValue");
                UpdateVtValue();
            }
            get
            {
                return _selPGAValue;
            }
        }

        private float _setVTValue;
        public float SetVTValue
        {
            set
            {
                _setVTValue = value;
                NotifyPropertyChanged("SetVTValue");
            }
            get
            {
                return _setVTValue;
            }
        }


        private int _setCapSelValue;
        public int SetCapSelValue
        {
            set
            {
                _setCapSelValue = value;
                NotifyPropertyChanged("SetCapSelValue");
            }
            get
            {
                return _setCapSelValue;
            }
        }

        private string _resultLabel;
        public string ResultLabel
        {
            set
            {
                _resultLabel = value;
                NotifyPropertyChanged("ResultLabel");
            }
            get
            {
                return _resultLabel;
            }
        }
        /// <summary>
        /// Selects which table is read and written; it is the first command parameter in both
        /// directions.
        /// </summary>
        private int _energyIndex;

        /// <summary>
        /// Every assignment triggers a full read from the detector, which also discards any changes
        /// not yet written.
        /// </summary>
        public int EnergyIndex
        {
            set
            {
                _energyIndex = value;
                NotifyPropertyChanged("EnergyIndex");
                ReadVTMapList();
            }
            get
            {
                return _energyIndex;
            }
        }

        private bool _EnableSetCapSel;
        /// <summary>
        /// True when the last read found the newer layout. Setting it also switches which list view
        /// is shown.
        /// </summary>
        public bool EnableSetCapSel
        {
            set
            {
                _EnableSetCapSel = value;
                NotifyPropertyChanged("EnableSetCapSel");
                // ListViewVisible and OldListViewVisible share the backing field
                // _OldListViewVisible, so they are always opposite; the two assignments are there
                // to raise a change notice for each of them.
                this.ListViewVisible = value;
                this.OldListViewVisible = !value;
            }
            get
            {
                return _EnableSetCapSel;
            }
        }

        private bool _OldListViewVisible;
        public bool OldListViewVisible
        {
            set
            {
                _OldListViewVisible = value;
                NotifyPropertyChanged("OldListViewVisible");
            }
            get
            {
                return _OldListViewVisible;
            }
        }

        /// <summary>
        /// Has no field of its own and is always the inverse of OldListViewVisible.
        /// </summary>
        public bool ListViewVisible
        {
            set
            {
                _OldListViewVisible = !value;
                NotifyPropertyChanged("ListViewVisible");
            }
            get
            {
                return !_OldListViewVisible;
            }
        }

        /// <summary>
        /// The collections and commands are created before EnergyIndex is set, because that
        /// assignment reads from the detector at once and fills VTMapList.
        /// </summary>
        public VTConfigVM(Detector detector, int defaultTftIndex)
        {
            DetInstance = detector;
            VTMapList = new ObservableCollection<VTMapItem>();

            AddVTItem = new DelegateCommand(OnAddVTItem);
            DelVTItem = new DelegateCommand(OnDelVTItem);
            ReadVTMap = new DelegateCommand(OnReadVTMap);
            WriteVTMap = new DelegateCommand(OnWriteVTMap);

            PGAList = SDKEnumCollector.LoadParam("Enm_PGA");
            BinningList = SDKEnumCollector.LoadParam("Enm_Binning");

            this.EnergyIndex = defaultTftIndex;
        }

        /// <summary>
        /// Takes the first entry whose PGA and Binning match the selection. CapSel is copied only
        /// in the newer layout. With no match the VT field is reset to 0 and the CapSel field keeps
        /// its old value.
        /// </summary>
        private void UpdateVtValue()
        {
            var item = (from VTItem in VTMapList
                        where VTItem.Binning == SelBinningValue
                        && VTItem.PGA == this._selPGAValue
                        select VTItem).FirstOrDefault();
            if (item != null)
            {
                SetVTValue = item.VTValue;

                if (EnableSetCapSel)
                {
                    SetCapSelValue = item.CapSelValue;   
                }
            }
            else
            {
                SetVTValue = 0f;
            }
        }

        /// <summary>
        /// Applies one visibility flag to every entry in the list.
        /// </summary>
        private void UpdateCapSelVisibility(bool bVisible)
        {
            foreach (VTMapItem item in VTMapList)
            {
                item.CapSelVisible = bVisible;
            }
        }

        /// <summary>
        /// Copies the clicked list entry into the editor. Setting PGA then Binning each runs a
        /// lookup, and the last line sets VT again from the clicked entry itself.
        /// </summary>
        public void onLoadCurSelectedItem()
        {
            if (CurVTItem == null)
            {
                return;
            }
            SelPGAValue = CurVTItem.PGA;
            SelBinningValue = CurVTItem.Binning;
            SetVTValue = CurVTItem.VTValue;
        }

        /// <summary>
        /// Sends the whole list in the layout of the last read: the energy index, a 1/0 flag for
        /// the newer layout, and a blob of count × struct size bytes. Three entries give 3 ×
        /// Marshal.SizeOf bytes.
        /// </summary>
        private void OnWriteVTMap(object obj)
        {
            int nStructSize = 0;
            if (this.EnableSetCapSel)
            {
                nStructSize = Marshal.SizeOf(typeof(stVTMapItem));
            }
            else
            {
                nStructSize = Marshal.SizeOf(typeof(stOldVTMapItem));
            }
            TelmeNiaCmdParam[] setparas = new TelmeNiaCmdParam[3];
            setparas[0].pt = TELMENIA_PARAM_TYPE.Ipt_Value;
            setparas[0].var.vt = TELMENIA_VAR_TYPE.Ivt_Int32;
            setparas[0].var.val.nVal = this.EnergyIndex;
            setparas[1].pt = TELMENIA_PARAM_TYPE.Ipt_Value;
            setparas[1].var.vt = TELMENIA_VAR_TYPE.Ivt_Int32;
            setparas[1].var.val.nVal = this.EnableSetCapSel ? 1 : 0;
            setparas[2].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            setparas[2].blc.uBytes = (uint)(nStructSize * this.VTMapList.Count);
            // Unmanaged memory for the blob; it is freed after the call whether the write succeeds
            // or fails.
            setparas[2].blc.pData = Marshal.AllocHGlobal((int)setparas[2].blc.uBytes);
            if (this.EnableSetCapSel)
            {
                stVTMapItem[] arrVTMap = new stVTMapItem[VTMapList.Count];
                for (int i = 0; i < VTMapList.Count; i++)
                {
                    arrVTMap[i] = VTMapList[i].vtItem;
                }
                SdkParamConvertor<stVTMapItem>.StructArrayToIntPtr(arrVTMap, ref setparas[2].blc.pData);
                
            }
            else
            {
                // The older layout has no CapSel, so only Binning, PGA and VT are copied.
                stOldVTMapItem[] arrVTMap = new stOldVTMapItem[VTMapList.Count];
                for (int i = 0; i < VTMapList.Count; i++)
                {
                    arrVTMap[i] = new stOldVTMapItem()
                    {
                        Binning = VTMapList[i].vtItem.Binning,
                        PGA = VTMapList[i].vtItem.PGA,
                        VTValue = VTMapList[i].vtItem.VTValue
                    };
                }
                SdkParamConvertor<stOldVTMapItem>.StructArrayToIntPtr(arrVTMap, ref setparas[2].blc.pData);
            }
            
            int nRet = DetInstance.Invoke((int)BoardCmdDefine.Ipc_WriteVTMap,
                setparas, setparas.Length);
            if (nRet != (Int32)TELMENIA_STATUS.TELMENIA_STATUS_SUCCESS)
            {
                ResultLabel = "Write failed";
                Shell.ShowMessageAutoOwner("Write VTMap failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
            }
            else
            {
                ResultLabel = "Write succeed";
            }
            Marshal.FreeHGlobal(setparas[2].blc.pData);
        }

        private void OnReadVTMap(object obj)
        {
            ReadVTMapList();
        }

        /// <summary>
        /// Asks the detector for up to 100 entries of the energy index into an unmanaged buffer and
        /// rebuilds VTMapList from the entries whose VT value is above 0.001.
        /// </summary>
        private void ReadVTMapList()
        {
            int nRet = 0;
            int nVTArrayCount = 100;

            TelmeNiaCmdParam[] getparas = new TelmeNiaCmdParam[3];
            getparas[0].pt = TELMENIA_PARAM_TYPE.Ipt_Value;
            getparas[0].var.vt = TELMENIA_VAR_TYPE.Ivt_Int32;
            getparas[0].var.val.nVal = this.EnergyIndex;
            getparas[1].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            getparas[1].blc.uBytes = sizeof(UInt32);
            getparas[1].blc.pData = Marshal.AllocHGlobal(sizeof(UInt32));

            // Reads the first 100 bytes of the file and returns the byte at index 98. Any
            // exception, such as a missing file, gives 0, which selects the older layout.
            Func<string, int> getVTMapVersion = filepath =>
            {
                try
                {
                    System.IO.FileStream fs = System.IO.File.Open(filepath, System.IO.FileMode.Open
                         , System.IO.FileAccess.Read);
                    byte[] mapvalue = new byte[100];
                    fs.Read(mapvalue, 0, mapvalue.Length);
                    fs.Close();
                    int nVersion = (int)mapvalue[98];
                    return nVersion;
                }
                catch
                { return 0; }
            };

            int structSize = 0;
            // A version above zero means the newer struct with CapSel; this also decides how the
            // reply is read.
            int version = getVTMapVersion(this.DetInstance.Prop_Attr_WorkDir + "VtMap");
            if (version > 0)
            {
                structSize = Marshal.SizeOf(typeof(stVTMapItem));
            }
            else
            {
                structSize = Marshal.SizeOf(typeof(stOldVTMapItem));
            }

            getparas[2].pt = TELMENIA_PARAM_TYPE.Ipt_Blob;
            // The reply buffer is sized for the fixed capacity of 100 entries of the chosen
            // struct.
            getparas[2].blc.uBytes = (uint)(structSize * nVTArrayCount);
            getparas[2].blc.pData = Marshal.AllocHGlobal((int)getparas[2].blc.uBytes);

            nRet = DetInstance.Invoke((int)BoardCmdDefine.Ipc_ReadVTMap,
                                getparas, getparas.Length);

            // On failure both buffers are freed and the list is left as it was.
            if (nRet != (Int32)TELMENIA_STATUS.TELMENIA_STATUS_SUCCESS)
            {
                ResultLabel = "Read failed";
                Shell.ShowMessageAutoOwner("Read VTMap failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
                Marshal.FreeHGlobal(getparas[1].blc.pData);
                Marshal.FreeHGlobal(getparas[2].blc.pData);
                return;
            }
            ResultLabel = "Read succeed";
            Marshal.ReadInt32(getparas[1].blc.pData);
            // The list is cleared only after a successful read.
            VTMapList.Clear();

            // Setting this also switches the visible list view to match the layout just read.
            this.EnableSetCapSel = version > 0;

            if (this.EnableSetCapSel)
            {
                stVTMapItem[] tmpMap = new stVTMapItem[nVTArrayCount];
                SdkParamConvertor<stVTMapItem>.IntPtrToStructArray(getparas[2].blc.pData, ref tmpMap);
                foreach (stVTMapItem item in tmpMap)
                {
                    //作为VT数组结尾，添加条件 这个数据点vt值>0.001 才添加进ItemSource
                    if (item.VTValue > 0.001)
                    {
                        VTMapList.Add(new VTMapItem()
                        {
                            PGA = item.PGA,
                            Binning = item.Binning,
                            VTValue = item.VTValue,
                            CapSelValue = item.CapSel
                        });
                    }
                }
            }
            else
            {
                stOldVTMapItem[] OldMap = new stOldVTMapItem[nVTArrayCount];
                SdkParamConvertor<stOldVTMapItem>.IntPtrToStructArray(getparas[2].blc.pData, ref OldMap);
                foreach (stOldVTMapItem item in OldMap)
                {
                    //作为VT数组结尾，添加条件 这个数据点vt值>0.001 才添加进ItemSource
                    if (item.VTValue > 0.001)
                    {
                        // Entries of the older layout get CapSel -1, since that layout has no such
                        // field.
                        VTMapList.Add(new VTMapItem()
                        {
                            PGA = item.PGA,
                            Binning = item.Binning,
                            VTValue = item.VTValue,
                            CapSelValue = -1
                        });
                    }
                }
            }

            Marshal.FreeHGlobal(getparas[1].blc.pData);
            Marshal.FreeHGlobal(getparas[2].blc.pData);
            // Refreshes the editor fields from the new list for the PGA and Binning still
            // selected.
            UpdateVtValue();
        }


        /// <summary>
        /// Removes the selected entry from the local list only; the detector is unchanged until
        /// WriteVTMap runs.
        /// </summary>
        private void OnDelVTItem(object obj)
        {
            if (CurVTItem == null)
            {
                return;
            }
            VTMapList.RemoveAt(VTMapList.IndexOf(CurVTItem));
        }

        /// <summary>
        /// Rejects VT values below 0.001. If the selected PGA and Binning already have an entry, it
        /// is updated in place; otherwise a new entry is added. Both stay local until written.
        /// </summary>
        private void OnAddVTItem(object obj)
        {
            if (SetVTValue < 0.001)
            {
                Shell.ShowMessageAutoOwner("VT value cannot be zero!");
                return;
            }
        
            foreach (var vtitem in VTMapList)
            {
                if (vtitem.PGA == SelPGAValue && vtitem.Binning == SelBinningValue)
                {
                    vtitem.VTValue = SetVTValue;
                    vtitem.CapSelValue = SetCapSelValue;
                    return;
                }
            }

            VTMapList.Add(new VTMapItem()
            {
                PGA = SelPGAValue,
                Binning = SelBinningValue,
                VTValue = SetVTValue,
                CapSelValue = SetCapSelValue
            });
        }
    }
}
