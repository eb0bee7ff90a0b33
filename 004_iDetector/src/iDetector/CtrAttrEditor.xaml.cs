/*
 * Shows one detector attribute as a row: a label, the value read back from a read attribute, the
 * current value of a write attribute, and an editor (text box, check box or enum combo) whose
 * value the Set button writes through SdkInterface.SetAttr. Values come from the detector's
 * AttrChangingMonitor. On the first Loaded the control subscribes to AttrValChangedEvent, resolves
 * the unit and enum lists, fills the combo and shows both values; each later notification
 * refreshes the matching side. SetCtrlStyle should run before Loaded, because the check-box mode
 * it sets decides where integers are displayed. After every refresh or edit, the editor background
 * turns yellow when its value differs from the read value, and OnClose removes the subscription.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace iDetector
{
    public partial class CtrAttrEditor : UserControl
    {
        public delegate void AttrValChangedDelegate(int nAttrID);

        /// <summary>
        /// Raised when the pointer enters the label, carrying the write attribute ID when it is
        /// positive and the read ID otherwise.
        /// </summary>
        public event Action<int> MouseEnterEvent;

        /// <summary>
        /// An ID of zero or less switches that side off: OnLoaded, UpdateAttrVal and Accept all
        /// skip IDs that are not above zero.
        /// </summary>
        public CtrAttrEditor(string strLabel, int nReadAttrID, int nWriteAttrID, Detector objDetector)
        {
            InitializeComponent();
            // Returning here leaves the IDs and detector unset and Loaded unhooked, so the
            // designer shows only the bare XAML.
            if (DesignerProperties.GetIsInDesignMode(this))  //如果是在设计器编辑
                return;  //这里防止在设计器中看到的界面太乱

            _bIsLoaded = false;
            _bCheckBoxForIntType = false;

            _dispName.Text = strLabel;
            _nReadAttrID = nReadAttrID;
            _nWriteAttrID = nWriteAttrID;
            _objDetector = objDetector;
            // The combo's starting background is kept so CheckRWValueConfilct can restore it once
            // a conflict clears.
            ComboxColor = _comboEdit.Background;

            // Reading from the detector is deferred to Loaded; OnLoaded guards with _bIsLoaded
            // because WPF raises Loaded again whenever the control is re-added to the visual tree.
            Loaded += OnLoaded;

            _dispName.MouseEnter += OnMouseEnter;


            IsCapsLock = false;

            // The input method is switched off for the edit box, so typed input arrives as plain
            // keyboard characters.
            InputMethod.SetIsInputMethodEnabled(_txtEdit, false);
            InputMethod.SetPreferredImeState(_txtEdit, InputMethodState.Off);
        }

        public int ReadAttrID
        {
            get
            {
                return _nReadAttrID;
            }
        }

        public int WriteAttrID
        {
            get
            {
                return _nWriteAttrID;
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (MouseEnterEvent != null)
            {
                MouseEnterEvent(WriteAttrID > 0 ? WriteAttrID : ReadAttrID);
            }
        }

        public void SetCtrlStyle(AttrEditorStyle style)
        {
            // Widths come straight from the style; a width of 0 collapses that column.
            _colDisplayName.Width = new System.Windows.GridLength(style.nLabelColWidth);
            _colReadVal.Width = new System.Windows.GridLength(style.nReadColWidth);
            _colWriteVal.Width = new System.Windows.GridLength(style.nWriteColWidth);
            _colEdit.Width = new System.Windows.GridLength(style.nEditorColWidth);
            _colSetButton.Width = new System.Windows.GridLength(style.nBtnColWidth);
            // The check-box choice the caller gives in the style is taken here.
            _bCheckBoxForIntType = style.bCheckBoxForIntType;

            // In check-box mode the three text boxes and the combo are collapsed, but OnLoaded can
            // still make the combo visible again if the write attribute turns out to be an enum.
            if (_bCheckBoxForIntType)
            {
                _checkEdit.Visibility = Visibility.Visible;
                _checkRead.Visibility = Visibility.Visible;
                _checkWrite.Visibility = Visibility.Visible;

                _txtEdit.Visibility = Visibility.Collapsed;
                _txtRead.Visibility = Visibility.Collapsed;
                _txtWrite.Visibility = Visibility.Collapsed;
                _comboEdit.Visibility = Visibility.Collapsed;
            }

            // A write column width of zero also hides the Set button.
            if (style.nWriteColWidth == 0)
            {
                _btnSet.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks up the monitored item for an ID, returning null when the monitor has none. With
        /// bSearchAttrCfgFile, an integer item that has enum entries configured for the detector's
        /// product number is marked as an enum by setting bIsEnum to 1 on the returned item.
        /// </summary>
        private AttrMonitorItem FindDetectorAttrItem(int nAttrID, bool bSearchAttrCfgFile = false)
        {
            AttrMonitorItem item = _objDetector.AttrChangingMonitor.FindItem(nAttrID);
            if (bSearchAttrCfgFile && item != null && item.info.nDataType == TELMENIA_VAR_TYPE.eIntType)
            {
                if (AttrVisibilityManager.EnumAttrViewManager.GetEnumItems(_objDetector.Prop_Attr_UROM_ProductNo, nAttrID) != null)
                {
                    item.info.bIsEnum = 1;
                }
            }

            return item;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can repeat, so the subscription and the combo fill must run once only;
            // otherwise OnAttrValChanged would be attached twice.
            if (_bIsLoaded)
                return;
            _bIsLoaded = true;

            _objDetector.AttrChangingMonitor.AttrValChangedEvent += OnAttrValChanged;

            string strUnit = "";
            if (_nReadAttrID > 0)
            {
                AttrMonitorItem item = FindDetectorAttrItem(_nReadAttrID, true);
                if (item != null)
                {
                    // The read attribute's unit comes first; the write attribute's unit is used
                    // only when the read one has none.
                    strUnit = item.info.strUnit;
                    if (item.info.bIsEnum == 1)
                    {
                        _enumItemsRead = InitEnumAttrListHook(item);
                    }
                }
            }

            if (_nWriteAttrID > 0)
            {
                AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, true);
                if (item != null)
                {
                    if (strUnit.Length == 0)
                        strUnit = item.info.strUnit;
                    if (item.info.bIsEnum == 1)
                    {
                        _enumItemsWrite = InitEnumAttrListHook(item);

                        // The combo is rebuilt from the enum list. The entry whose value equals
                        // the current write value is selected; if none matches, selectedItem stays
                        // null, the combo shows no selection and GetEditVal rejects it with "no
                        // value selected".
                        _comboEdit.Items.Clear();
                        EnumDisplayItem selectedItem = null;
                        EnumDisplayItem newItem;
                        foreach (EnumItem enumItem in _enumItemsWrite)
                        {
                            newItem = new EnumDisplayItem();
                            newItem.Val = enumItem.nVal;
                            newItem.Label = enumItem.strName;
                            _comboEdit.Items.Add(newItem);
                            if (item.var.val.nVal == enumItem.nVal)
                            {
                                selectedItem = newItem;
                            }
                        }
                        _comboEdit.SelectedItem = selectedItem;

                        // An enum write attribute always edits through the combo, overriding the
                        // check-box mode from SetCtrlStyle.
                        _txtEdit.Visibility = Visibility.Collapsed;
                        _checkEdit.Visibility = Visibility.Collapsed;
                        _comboEdit.Visibility = Visibility.Visible;
                    }
                }
            }

            if (strUnit.Length > 0)
            {
                // For example, a label "Gain" with unit "dB" becomes "Gain (dB)".
                _dispName.Text += " (" + strUnit + ")";
            }

            // The read side is shown first, then the write side; each call also re-runs the
            // conflict check.
            UpdateAttrVal(_nReadAttrID);
            UpdateAttrVal(_nWriteAttrID);
            // The editor starts from the current write value, in both text and check-box form.
            _txtEdit.Text = _txtWrite.Text;
            _checkEdit.IsChecked = _checkWrite.IsChecked;
        }

        /// <summary>
        /// Returns the enum entries for an item, preferring the per-product configuration and
        /// otherwise asking the SDK for the list named by strEnumTypeName.
        /// </summary>
        private EnumItem[] InitEnumAttrListHook(AttrMonitorItem item)
        {
            // The configuration is keyed by attribute ID, so the item is mapped back to its ID:
            // the read ID when the item is the same object the read lookup returns, otherwise the
            // write ID.
            int nAttrID = (_nReadAttrID > 0 && ReferenceEquals(item, FindDetectorAttrItem(_nReadAttrID))) ? _nReadAttrID : _nWriteAttrID;
            EnumItem[] enumItems = AttrVisibilityManager.EnumAttrViewManager.GetEnumItems(_objDetector.Prop_Attr_UROM_ProductNo, nAttrID);
            if (enumItems != null)
            {
                return enumItems;
            }

            // The SDK list is fetched in two steps: first the count, then the entries into an
            // unmanaged buffer of count times the struct size. For example, 3 entries of size S
            // need 3*S bytes. A count of 0 gives an empty array and an empty combo.
            int totalItemsCount = 0;
            SdkInterface.GetEnumItemsCount(item.info.strEnumTypeName, ref totalItemsCount);

            enumItems = new EnumItem[totalItemsCount];
            IntPtr paramPtr = Marshal.AllocHGlobal(totalItemsCount * Marshal.SizeOf(typeof(EnumItem)));
            SdkInterface.GetEnumItemList(item.info.strEnumTypeName, paramPtr, totalItemsCount);
            SdkParamConvertor<EnumItem>.IntPtrToStructArray(paramPtr, ref enumItems);
            // The buffer is freed right after conversion, so only the managed array is kept.
            Marshal.FreeHGlobal(paramPtr);

            return enumItems;
        }
        /// <summary>
        /// Call this when the row is discarded; until then the monitor's event holds a reference to
        /// this control and keeps calling UpdateAttrVal on it.
        /// </summary>
        public void OnClose()
        {
            if (_objDetector != null)
            {
                _objDetector.AttrChangingMonitor.AttrValChangedEvent -= OnAttrValChanged;
            }
        }

        private void UpdateAttrVal(int nAttrID)
        {
            // The monitor event can report other attributes, so only this row's positive IDs pass.
            if (nAttrID <= 0 || (nAttrID != _nReadAttrID && nAttrID != _nWriteAttrID))
            {
                return;
            }

            AttrMonitorItem item = FindDetectorAttrItem(nAttrID, true);
            if (item == null)
            {
                return;
            }

            // The branch order matters: string, float, enum, check box, then plain int. An enum
            // integer therefore shows its name even in check-box mode, and check-box mode affects
            // only non-enum values.
            if (nAttrID == _nReadAttrID)
            {
                if (item.var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                    _txtRead.Text = item.var.val.strVal;
                }
                else if (item.var.vt == TELMENIA_VAR_TYPE.eFloatType)
                {
                    // For example, 12.3456 is shown as "12.35".
                    _txtRead.Text = item.var.val.fVal.ToString("F2");  //可以控制显示的小数位数
                }
                else if (item.info.bIsEnum == 1)
                {
                    // The raw number is shown first and replaced by the entry name when one
                    // matches. For example, with entries 0 "Off" and 2 "On", value 2 shows "On"
                    // and value 5 stays "5".
                    _txtRead.Text = "" + item.var.val.nVal;
                    foreach (EnumItem ei in _enumItemsRead)
                    {
                        if (ei.nVal == item.var.val.nVal)
                        {
                            _txtRead.Text = ei.strName;
                            break;
                        }
                    }
                }
                else if (_bCheckBoxForIntType)
                {
                    _checkRead.IsChecked = item.var.val.nVal == 0 ? false : true;
                }
                else if (item.var.vt == TELMENIA_VAR_TYPE.eIntType)
                {
                    _txtRead.Text = item.var.val.nVal.ToString();
                }
            }
            else if (nAttrID == _nWriteAttrID)
            {
                if (item.var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                    _txtWrite.Text = item.var.val.strVal;
                }
                else if (item.var.vt == TELMENIA_VAR_TYPE.eFloatType)
                {
                    _txtWrite.Text = item.var.val.fVal.ToString("F2");  //可以控制显示的小数位数
                }
                else if (item.info.bIsEnum == 1)
                {
                    // Unlike the read side, the write list is checked for null before it is
                    // scanned.
                    _txtWrite.Text = "" + item.var.val.nVal;
                    if (_enumItemsWrite != null)
                    {
                        foreach (EnumItem ei in _enumItemsWrite)
                        {
                            if (ei.nVal == item.var.val.nVal)
                            {
                                _txtWrite.Text = ei.strName;
                                break;
                            }
                        }
                    }
                }
                else if (_bCheckBoxForIntType)
                {
                    _checkWrite.IsChecked = item.var.val.nVal == 0 ? false : true;
                }
                else if (item.var.vt == TELMENIA_VAR_TYPE.eIntType)
                {
                    _txtWrite.Text = item.var.val.nVal.ToString();
                }
            }

            // Each display refresh can change what the editor is compared against, so the
            // highlight is recomputed here.
            CheckRWValueConfilct();
        }

        /// <summary>
        /// Resets the editor to the detector's current write value. The write display is refreshed
        /// first so the copy is current. String, float and plain int values copy the displayed
        /// text, enums select by value, and check-box mode copies the check state.
        /// </summary>
        public void RefillEditValue()
        {
            if (_nWriteAttrID <= 0)
            {
                return;
            }

            UpdateAttrVal(_nWriteAttrID);

            AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, true);
            if (item == null)
            {
                return;
            }

            if (item.var.vt == TELMENIA_VAR_TYPE.eStringType)
            {
                _txtEdit.Text = _txtWrite.Text;
            }
            else if (item.var.vt == TELMENIA_VAR_TYPE.eFloatType)
            {
                _txtEdit.Text = _txtWrite.Text;
            }
            else if (item.info.bIsEnum == 1)
            {
                // The selection goes through SelectedValue here, while OnLoaded sets SelectedItem
                // directly.
                _comboEdit.SelectedValue = item.var.val.nVal;
            }
            else if (_bCheckBoxForIntType)
            {
                _checkEdit.IsChecked = _checkWrite.IsChecked;
            }
            else if (item.var.vt == TELMENIA_VAR_TYPE.eIntType)
            {
                _txtEdit.Text = _txtWrite.Text;
            }
        }

        /// <summary>
        /// Puts a caller-given integer into the editor without touching the detector. Check-box
        /// mode ignores newValue and copies the write check state, and string or float attributes
        /// leave the editor unchanged.
        /// </summary>
        public void RefillEditValue(int newValue)
        {
            AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, true);
            if (item == null)
            {
                return;
            }
            if (item.info.bIsEnum == 1)
            {
                _comboEdit.SelectedValue = newValue;
            }
            else if (_bCheckBoxForIntType)
            {
                _checkEdit.IsChecked = _checkWrite.IsChecked;
            }
            else if (item.var.vt == TELMENIA_VAR_TYPE.eIntType)
            {
                _txtEdit.Text = newValue.ToString();
            }

        }

        /// <summary>
        /// Builds a variant from the editor for the caller without sending it. It matches
        /// GetEditVal except that empty text is allowed for write IDs 3562 and 3537.
        /// </summary>
        public bool GetEditVar(ref TelmeNiaVariant var)
        {
            AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, true);
            if (item == null)
            {
                return false;
            }

            // The empty test reads _txtEdit even when the combo or check box is the visible
            // editor; OnLoaded fills that text from the write display.
            if (_txtEdit.Text.Length == 0 && _nWriteAttrID != 3562 && _nWriteAttrID != 3537)
            {
                MessageBox.Show(item.info.strDisplayName + ": Value cannot be empty!");
                return false;
            }

            // The type comes from the monitored item rather than from the editor, and the branches
            // follow the same order as UpdateAttrVal, so the enum branch wins over check-box mode.
            var.vt = item.var.vt;
            if (var.vt == TELMENIA_VAR_TYPE.eStringType)
            {
                var.val.strVal = _txtEdit.Text;
            }
            else if (var.vt == TELMENIA_VAR_TYPE.eFloatType)
            {
                if (!float.TryParse(_txtEdit.Text, out var.val.fVal))
                {
                    MessageBox.Show(item.info.strDisplayName + ": incorrect format! Please input a float.");
                    return false;
                }
            }
            else if (item.info.bIsEnum == 1)
            {
                if (-1 == _comboEdit.SelectedIndex)
                {
                    MessageBox.Show(item.info.strDisplayName + ": no value selected!");
                    return false;
                }
                var.val.nVal = (int)_comboEdit.SelectedValue;
            }
            else if (_bCheckBoxForIntType)
            {
                                var.val.nVal = _checkEdit.IsChecked == true ? 1 : 0;
            }
            else if (var.vt == TELMENIA_VAR_TYPE.eIntType)
            {
                if (!int.TryParse(_txtEdit.Text, out var.val.nVal))
                {
                    MessageBox.Show(item.info.strDisplayName + ": incorrect format! Please input a Integer.");
                    return false;
                }
            }

            // Any failure returns false after a message box, and var may already be partly filled.
            if (!Valify(ref var, ref item.info))
                return false;

            return true;
        }

        /// <summary>
        /// The path used by Accept. It shows a message for each failure: empty text, unparsable
        /// float or integer, no enum selection, or a failed Valify check.
        /// </summary>
        private bool GetEditVal(ref TelmeNiaVariant var)
        {
            AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, true);
            if (item == null)
            {
                return false;
            }

            if (_txtEdit.Text.Length == 0)
            {
                MessageBox.Show(item.info.strDisplayName + ": Value cannot be empty!");
                return false;
            }

            var.vt = item.var.vt;
            if (var.vt == TELMENIA_VAR_TYPE.eStringType)
            {
                var.val.strVal = _txtEdit.Text;
            }
            else if (var.vt == TELMENIA_VAR_TYPE.eFloatType)
            {
                if (!float.TryParse(_txtEdit.Text, out var.val.fVal))
                {
                    MessageBox.Show(item.info.strDisplayName + ": incorrect format! Please input a float.");
                    return false;
                }
            }
            else if (item.info.bIsEnum == 1)
            {
                if (-1 == _comboEdit.SelectedIndex)
                {
                    MessageBox.Show(item.info.strDisplayName + ": no value selected!");
                    return false;
                }
                var.val.nVal = (int)_comboEdit.SelectedValue;
            }
            else if (_bCheckBoxForIntType)
            {
                var.val.nVal = _checkEdit.IsChecked == true ? 1 : 0;
            }
            else if (var.vt == TELMENIA_VAR_TYPE.eIntType)
            {
                if (!int.TryParse(_txtEdit.Text, out var.val.nVal))
                {
                    MessageBox.Show(item.info.strDisplayName + ": incorrect format! Please input a Integer.");
                    return false;
                }
            }

            if (!Valify(ref var, ref item.info))
                return false;

            return true;
        }

        /// <summary>
        /// Checks a parsed value against the item's validator and shows a warning on failure. Any
        /// validator or value type without a rule below returns true.
        /// </summary>
        private bool Valify(ref TelmeNiaVariant var, ref AttrInfo info)
        {
            PARAM_VALIDATOR nVal = info.eValidator;
            if (PARAM_VALIDATOR.eNone == nVal)
            {
                return true;
            }
            else if (PARAM_VALIDATOR.eRangeVal == nVal)
            {
                if (var.vt == TELMENIA_VAR_TYPE.eIntType)
                {
                    // Integer bounds are rounded from the float limits. For example, fMinValue 0.4
                    // and fMaxValue 99.6 give [0, 100], so 100 passes; Math.Round rounds halves to
                    // even, so 2.5 becomes 2.
                    int nMin = (int)System.Math.Round(info.fMinValue, 0);
                    int nMax = (int)System.Math.Round(info.fMaxValue, 0);
                    if (var.val.nVal > nMax || var.val.nVal < nMin)
                    {
                        string strCaption = string.Format("Value of '{0}' should be in the range[{1}, {2}]", _dispName.Text, nMin, nMax);
                        MessageBox.Show(strCaption, "iDetector", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                else if (var.vt == TELMENIA_VAR_TYPE.eFloatType)
                {
                    float fMin = info.fMinValue;
                    float fMax = info.fMaxValue;
                    // Float bounds are inclusive and are compared without rounding.
                    if (var.val.fVal > fMax || var.val.fVal < fMin)
                    {
                        string strCaption = string.Format("Value of '{0}' should be in the range[{1}, {2}]", _dispName.Text, fMin, fMax);
                        MessageBox.Show(strCaption, "iDetector", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            else if (PARAM_VALIDATOR.eFailPath == nVal)
            {
                if (var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                    // A path is rejected if it contains any of * , ; ? < > | or a double quote
                    // anywhere.
                    Regex regex = new Regex("[\\*,;\\?<>|\"]");
                    if (regex.IsMatch(var.val.strVal))
                    {
                        string strCaption = string.Format("Value of '{0} : {1}' is not a valid file path", _dispName.Text, var.val.strVal);
                        MessageBox.Show(strCaption, "iDetector", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            else if (PARAM_VALIDATOR.eIPAddress == nVal)
            {
                if (var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                    // Requires exactly four dot-separated parts, each 0 to 255, with nothing
                    // before or after; a part of 256 or a fifth part makes it fail.
                    Regex regex2 = new Regex("^((\\d{1,2}|1\\d{2}|2[0-4]\\d|25[0-5])\\.){3}(\\d{1,2}|1\\d{2}|2[0-4]\\d|25[0-5])$");
                    if (!regex2.IsMatch(var.val.strVal))
                    {
                        string strCaption = String.Format("Value of '{0} : {1}' is not a valid IP address", _dispName.Text, var.val.strVal);
                        MessageBox.Show(strCaption, "iDetector", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            else if (PARAM_VALIDATOR.eMACAddress == nVal)
            {
                if (var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                }
            }
            else if (PARAM_VALIDATOR.eIntList == nVal)
            {
                if (var.vt == TELMENIA_VAR_TYPE.eStringType)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the edited value to the detector. A row without a write ID counts as accepted. It
        /// returns false, after showing the reason, when the input fails parsing or validation or
        /// when the SDK returns an error.
        /// </summary>
        public bool Accept()
        {
            if (_nWriteAttrID <= 0)
                return true;

            TelmeNiaVariant var = new TelmeNiaVariant();
            if (GetEditVal(ref var))
            {
                int nRet = SdkInterface.SetAttr(_objDetector.ID, _nWriteAttrID, ref var);
                if (nRet != (int)TELMENIA_ERR.TELMENIA_NO_ERROR)
                {
                    ErrorInfo errInfo = new ErrorInfo();
                    // The SDK error code is translated into a description for the message.
                    SdkInterface.GetErrInfo(nRet, ref errInfo);
                    // This lookup is used only for the display name, so the enum search is
                    // skipped.
                    AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, false);
                    MessageBox.Show(item.info.strDisplayName + " Set Failed! Err = " + errInfo.strDescription);
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private void OnAttrValChanged(int nAttrID, string strAttrName)
        {
            // The handler's signature matches AttrValChangedEvent; only the ID is used.
            UpdateAttrVal(nAttrID);
        }

        private void _btnSet_Click(object sender, RoutedEventArgs e)
        {
            // The result is dropped because Accept has already shown any failure in a message box.
            Accept();
        }

        private void OnEditValueChanged(object sender, TextChangedEventArgs e)
        {
            // Replacing Text puts the caret at the start, so it is moved back to the end. The
            // nested TextChanged raised by the assignment finds the text already upper case, so it
            // stops there.
            if (IsCapsLock)
            {
                TextBox txt = (TextBox)e.Source;
                txt.Text = txt.Text.ToUpper();
                txt.Select(txt.Text.Length, 0);
            }

            CheckRWValueConfilct();
        }
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckRWValueConfilct();
        }
        /// <summary>
        /// Marks the editor yellow when its value differs from the read display, or from the write
        /// display when there is no read attribute (ID 0). It does nothing in check-box mode, where
        /// neither the text box nor the combo is visible.
        /// </summary>
        private void CheckRWValueConfilct()
        {
            if (_objDetector == null)
                return;
            if (_txtEdit.Visibility != Visibility.Visible && _comboEdit.Visibility != Visibility.Visible)
            {
                return;
            }

            AttrMonitorItem item = FindDetectorAttrItem(_nWriteAttrID, false);
            if (item == null)
            {
                return;
            }

            bool bConfilct = false;
            Control ctrlEdit = _txtEdit;
            Brush normalColor = TextColor;
            TextBox textRead = _txtRead;
            if (_nReadAttrID == 0)
                textRead = _txtWrite;

            if (_comboEdit.Visibility == Visibility.Visible)
            {
                // The combo compares its selected label with the read text, which holds the enum
                // name when one was found. A read text showing a raw number such as "5" therefore
                // always counts as a conflict.
                if (_comboEdit.SelectedItem is EnumDisplayItem)
                    bConfilct = !textRead.Text.Equals((_comboEdit.SelectedItem as EnumDisplayItem).Label);
                ctrlEdit = _comboEdit;
                normalColor = ComboxColor;
            }
            else if (item != null && TELMENIA_VAR_TYPE.eFloatType == item.var.vt)
            {
                float fWrite = 0;
                float fRead = 0;
                if (Single.TryParse(_txtEdit.Text, out fWrite))
                {
                    Single.TryParse(textRead.Text, out fRead);

                    if (0 != fWrite.CompareTo(fRead))
                    {
                        bConfilct = true;
                    }
                }
                else
                {
                    bConfilct = true;
                }
            }
            else if (item != null && TELMENIA_VAR_TYPE.eIntType == item.var.vt)
            {
                // Integers compare as numbers, so "007" against "7" is no conflict.
                int nWrite = 0;
                int nRead = 0;
                if (Int32.TryParse(_txtEdit.Text, out nWrite))
                {
                    Int32.TryParse(textRead.Text, out nRead);
                    if (0 != nWrite.CompareTo(nRead))
                    {
                        bConfilct = true;
                    }
                }
                else
                {
                    bConfilct = true;
                }
            }
            else
            {
                // Strings must match exactly, including case.
                bConfilct = !_txtEdit.Text.Equals(textRead.Text);
            }

            if (bConfilct)
            {
                ctrlEdit.Background = RWValueConflictColor;
            }
            else
            {
                ctrlEdit.Background = normalColor;
            }
        }
        /// <summary>
        /// The background shown while the edit value and the read value differ.
        /// </summary>
        private readonly Brush RWValueConflictColor = System.Windows.Media.Brushes.Yellow;
        /// <summary>
        /// Captured in the constructor from the combo's own background.
        /// </summary>
        private readonly Brush ComboxColor;
        /// <summary>
        /// Set on the first Loaded so later Loaded events do nothing.
        /// </summary>
        private bool _bIsLoaded;
        /// <summary>
        /// Set only by SetCtrlStyle; it decides whether non-enum integers use the check boxes.
        /// </summary>
        private bool _bCheckBoxForIntType;

        private int _nReadAttrID;
        private int _nWriteAttrID;
        private Detector _objDetector;
        /// <summary>
        /// Filled in OnLoaded, and only for enum attributes; they stay null otherwise.
        /// </summary>
        private EnumItem[] _enumItemsRead;
        private EnumItem[] _enumItemsWrite;

        /// <summary>
        /// The background restored on the text editor when there is no conflict.
        /// </summary>
        private readonly System.Windows.Media.Brush TextColor = System.Windows.Media.Brushes.White;

        /// <summary>
        /// Measures the width of the text at the given size and font family, using invariant
        /// culture and left-to-right flow. Trailing spaces count, so "A " is wider than "A". It
        /// does not depend on any instance.
        /// </summary>
        public static double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            var formattedText = new FormattedText(
                text,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily),
                fontSize,
                System.Windows.Media.Brushes.Black);

            return formattedText.WidthIncludingTrailingWhitespace;
        }

        #region IsCapsLock
        /// <summary>
        /// When true, OnEditValueChanged forces each edit to upper case; the constructor starts it
        /// at false.
        /// </summary>
        public bool IsCapsLock { get; set; }
        #endregion
    }
}
