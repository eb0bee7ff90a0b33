/*
 * Keeps an editable table of digital gain entries and saves it to DigitalGainMap.dat in the folder
 * given to the constructor. Each entry is keyed by a binning and PGA pair and holds an origin and
 * a destination sensitivity. The constructor builds the commands and option lists, then loads the
 * file at once. The file is a 4-byte item count followed by that many marshalled stDigitalGainItem
 * structs. Reading replaces the list, writing overwrites the whole file, and adding updates the
 * entry that already has the selected binning and PGA pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Collections.ObjectModel;

using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using iDetector;

namespace CorrectUI.ViewModel
{
    class DigitalGainVM:NotifyObject
    {
        public DelegateCommand AddItem { get; set; }
        public DelegateCommand RemoveItem { get; set; }
        public DelegateCommand WriteToFile { get; set; }
        public DelegateCommand ReadFromFile { get; set; }

      

        public ObservableCollection <DigitalGainItem> DigitalGainMapList { get; set; }

        /// <summary>
        /// Public backing field; assigning it directly skips the SelectedItem change notification.
        /// </summary>
        public DigitalGainItem selectedItem_;
        public DigitalGainItem SelectedItem
        {
            get
            {
                return selectedItem_;
            }
            set
            {
                selectedItem_ = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        public ObservableCollection<EnumDisplayItem> PGAList { get; set; }

        private int selBinningValue;
        private int selPGAValue;
        private float newOriginSensitivity_;
        private float newDestSensitivity_;
        private string filepath_;

        private int Authority_;

        public int SelBinningValue
        {
            get
            {
                return selBinningValue;
            }
            set
            {
                selBinningValue = value;
                NotifyPropertyChanged("SelBinningValue");
            }
        }
        public ObservableCollection<EnumDisplayItem> BinningList { get; set; }
        public int SelPGAValue
        {
            get
            {
                return selPGAValue;
            }
            set
            {
                selPGAValue = value;
                NotifyPropertyChanged("SelPGAValue");
            }
        }

        public float NewOriginSensitivity
        {
            get
            {
                return newOriginSensitivity_;
            }
            set
            {
                newOriginSensitivity_ = value;
                NotifyPropertyChanged("NewOriginSensitivity");
            }
        }
        public float NewDestSensitivity
        {
            get
            {
                return newDestSensitivity_;
            }
            set
            {
                newDestSensitivity_ = value;
                NotifyPropertyChanged("NewDestSensitivity");
            }
        }
        /// <summary>
        /// Always true, so every entry created by reading or adding has origin sensitivity enabled.
        /// </summary>
        private bool EnableOriginSensitivity_ => true;
        /// <summary>
        /// productNo is cast to Enm_ProdType to choose which binning options are offered.
        /// </summary>
        public DigitalGainVM(int productNo,string path, int nAuthority)
        {
            Authority_ = nAuthority;
            DigitalGainMapList = new ObservableCollection<DigitalGainItem>();
            ReadFromFile = new DelegateCommand(OnReadFromFile);
            WriteToFile = new DelegateCommand(onWriteToFile);
            AddItem = new DelegateCommand(OnAddItem);
            RemoveItem = new DelegateCommand(onRemoveItem);
            //直接从C++中导出来的枚举信息，对应的是枚举，对应的字符串。比如:Enm_Binning2x2->“2x2"
            //此类数据一般会传给C++ DLL中使用。
            PGAList = SDKEnumCollector.LoadParam("Enm_PGA");
            //Binning和Zoom中枚举对应的是数值 ，如二级放大：1->"1x" ,2->"2x"。
            //此类数据用于界面显示
            BinningList = BinningZoomInfo.LoadBinning((Enm_ProdType)productNo);

            // filepath_ must be set before the initial load, because OnReadFromFile ignores its
            // argument and reads only this field.
            filepath_ = Path.Combine(path, "DigitalGainMap.dat");
            OnReadFromFile(filepath_);
        }
        private void OnReadFromFile(object obj)
        {
            // When the file is missing, the method returns before clearing, so the current entries
            // stay.
            if (!Utility.IsFileExisted(filepath_))
                return;
            DigitalGainMapList.Clear();
            using (var fs = new FileStream(filepath_, FileMode.Open, FileAccess.Read))
            {
                byte[] intArry = new byte[4];
                fs.Read(intArry, 0, intArry.Length);
                // The count prefix uses the machine's byte order, matching BitConverter.GetBytes
                // in onWriteToFile. With a count of 3 and a struct size of S, the next read asks
                // for 3*S bytes.
                var count = BitConverter.ToInt32(intArry, 0);
                var ItemSize = Marshal.SizeOf(typeof(stDigitalGainItem));
                var buffer = new byte[ItemSize * count];
                fs.Read(buffer, 0, buffer.Length);
                stDigitalGainItem[] itemArray = SdkParamConvertor<stDigitalGainItem>.BytesToStruct(buffer);
                // Reaching this return leaves the list empty, because it was cleared before the
                // file was opened.
                if (itemArray == null)
                {
                    return;
                }

                foreach (stDigitalGainItem item in itemArray)
                {
                    DigitalGainMapList.Add(new DigitalGainItem()
                    {
                        BinningValue = item.Binning,
                        PGAValue = item.PGA,
                        OriginSensitivity = item.OriginalSensitivity,
                        DestSensitivity = item.DestSensitivity,
                        EnableOriginSensitivity = EnableOriginSensitivity_
                    });
                }
              
            }

        }

        private void onWriteToFile(object obj)
        {
            // FileMode.Create truncates the file before the emptiness check, so saving an empty
            // list leaves a zero-length file.
            using (var fs = new FileStream(filepath_, FileMode.Create, FileAccess.Write))
            {
                if (DigitalGainMapList.Count == 0 )
                    return;
                // The struct constructor takes PGA first, then binning, then origin and
                // destination sensitivity; the argument order must match that signature.
                stDigitalGainItem[] items = DigitalGainMapList.Select(item => new stDigitalGainItem(item.PGAValue, item.BinningValue, item.OriginSensitivity, item.DestSensitivity)).ToArray();
                var itmeSize = Marshal.SizeOf(typeof(stDigitalGainItem));
                var itemCount = DigitalGainMapList.Count;

                // Writes the item count as a 4-byte prefix, which OnReadFromFile reads back to
                // size its buffer.
                var byteCount = BitConverter.GetBytes(DigitalGainMapList.Count);

                byte[] bytes = SdkParamConvertor<stDigitalGainItem>.StructToBytes(items);

                fs.Write(byteCount, 0, byteCount.Length);
                fs.Write(bytes, 0, bytes.Length);
            }
        }
        private void OnAddItem(object obj)
        {
            // Looks for an entry with the same binning and PGA pair. For example, with binning 2
            // and PGA 1 selected and such an entry present, that entry is updated instead of a
            // duplicate being added.
            DigitalGainItem item = DigitalGainMapList.Where(t => t.BinningValue == SelBinningValue && t.PGAValue == SelPGAValue).FirstOrDefault();
            if (item == null)
            {
                DigitalGainMapList.Add(new DigitalGainItem()
                {
                    BinningValue = SelBinningValue,
                    PGAValue = SelPGAValue,
                    OriginSensitivity = NewOriginSensitivity,
                    DestSensitivity = NewDestSensitivity,
                    EnableOriginSensitivity = EnableOriginSensitivity_
                });
            }
            else
            {
                {
                    // Only the sensitivities change; the binning and PGA key of the existing entry
                    // stays the same.
                    item.OriginSensitivity = NewOriginSensitivity;
                    item.DestSensitivity = NewDestSensitivity;
                }
            }
        }
        private void onRemoveItem(object obj)
        {
            // With nothing selected, the command does nothing.
            if (SelectedItem == null)
            {
                return;
            }
            DigitalGainMapList.Remove(SelectedItem);

        }


    }
}
