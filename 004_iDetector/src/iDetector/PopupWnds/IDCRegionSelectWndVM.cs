/*
 * A view model offers the two threshold kinds, Gray and Dose, as a bindable list and tracks which
 * one is selected, starting with Gray.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace iDetector.PopupWnds
{
    public class IDCRegionSelectWndVM : NotifyObject
    {
        public ObservableCollection<EnumDisplayItem> ThresholdType { get; set; }

        private EnumDisplayItem _CurSelectType;
        public EnumDisplayItem CurSelectType
        {
            get
            {
                return _CurSelectType;
            }
            set
            {
                // Raises a change notice on every assignment, even when the same item is set
                // again.
                _CurSelectType = value;
                NotifyPropertyChanged("CurSelectType");
            }
        }

        public IDCRegionSelectWndVM()
        {
            ThresholdType = new ObservableCollection<EnumDisplayItem>();

            String name1 = "Gray";
            // Val 0 stands for Gray and Val 1 for Dose; list order matches these values.
            EnumDisplayItem di1 = new EnumDisplayItem() { Label = name1, Val = 0 };
            ThresholdType.Add(di1);

            String name2 = "Dose";
            EnumDisplayItem di2 = new EnumDisplayItem() { Label = name2, Val = 1 };
            ThresholdType.Add(di2);


            // Assigned through the property so a bound view gets the initial selection notice.
            CurSelectType = ThresholdType[0];
        }
    }
}
