/*
 * A WPF control that edits one configuration parameter: a label, a read text holding the value
 * last loaded from the device, and an edit text box or combo box for the new value. The
 * constructor fixes the editor kind and the read-only flag, and for enum kinds InitEnumList then
 * fills the two combo boxes. SetText and SetSelectIndex load values, and their Clear counterparts
 * reset them. GetValue or GetDefaultValue later pack the edited or the stored value into a
 * TelmeNiaVariant whose type tag follows the editor kind, and unparsable numbers come back as
 * zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// 参数配置控件编辑类型
    /// </summary>
   public enum Enm_EditorType
    {
        /// <summary>
        /// Kinds of value an editor holds; EDIT_ENM is reported as an integer index, so GetValue
        /// gives it the VT_INT tag just like EDIT_INT.
        /// </summary>
        EDIT_ENM=0,
        EDIT_INT = 1,
        EDIT_FLT=2,
        EDIT_STR = 3
    };

    /// <summary>
    /// Interaction logic for CtrCfgEditor.xaml
    /// </summary>
    public partial class CtrCfgEditor : UserControl
    {
        /// <summary>
        /// Only a starting value: the constructor always replaces it with the kind passed in, and
        /// GetValue and GetDefaultValue switch on it.
        /// </summary>
        Enm_EditorType EditType = Enm_EditorType.EDIT_INT;
        /// <summary>
        /// When set, GetValue reads the read text instead of the edit box, because the edit box is
        /// then disabled and collapsed.
        /// </summary>
        bool ReadOnlyFlag = false;
        /// <summary>
        /// 构造函数初始化编辑控件
        /// </summary>
        /// <param name="strLabel">显示标题</param>
        /// <param name="type">控件类型</param>
        /// <param name="bReadOnly">是否为只读类型(优先级高于类型枚举)</param>
        public CtrCfgEditor(string strLabel,Enm_EditorType type, bool bReadOnly = false)
        {
            InitializeComponent();
            this.EditType = type;
            _dispName.Text = strLabel;
            this.ReadOnlyFlag = bReadOnly;
            // Read-only wins over the kind: the edit text box is hidden whatever EditType is,
            // which leaves only the read text on screen.
            if (bReadOnly)
            {
                _txtEdit.IsEnabled = false;
                _txtEdit.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Fills both combo boxes with the same labels in the same order, so an index means the
        /// same entry in each and SetSelectIndex can copy an index across. Only the edit combo is
        /// made visible, and its selection is reset to the first entry. Types other than the two
        /// handled leave both combos as they were.
        /// </summary>
        public void InitEnumList( Enm_SupportEnmType type)
        {
            switch (type)
            {
                case Enm_SupportEnmType.Enm_TriggerVoltage:
                    this._comboEdit.Items.Clear();
                    this._comboEdit.Visibility = Visibility.Visible;
                    this._comboRead.Items.Clear();
                    // Twenty entries, index 0 to 19, labelled Level 1 to Level 20; the stored
                    // index is one less than the level number, e.g. index 4 is Level 5.
                    for (int i = 0; i < 20; ++i)
                    {
                        _comboEdit.Items.Add("Level " + (i + 1).ToString());
                        _comboRead.Items.Add("Level " + (i + 1).ToString());
                    }
                    _comboEdit.SelectedIndex = 0;
                    break;
                case Enm_SupportEnmType.Enm_TriggerSingal:
                    {
                        _comboEdit.Items.Clear(); _comboRead.Items.Clear();
                        this._comboEdit.Visibility = Visibility.Visible;
                        // Index 0 means low and index 1 means high, which is the number the caller
                        // gets back from the combo's SelectedIndex.
                        this._comboEdit.Items.Add("SignalLevel_Low");
                        this._comboEdit.Items.Add("SignalLevel_High");
                        _comboRead.Items.Add("SignalLevel_Low");
                        _comboRead.Items.Add("SignalLevel_High");

                    }
                    _comboEdit.SelectedIndex = 0;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取当前值
        /// </summary>
        /// <param name="var">返回数据</param>
        public void GetValue(ref TelmeNiaVariant var)
        {
            // The editor kind picks both the variant tag and the parser; a kind with no case
            // leaves var unchanged.
            switch (EditType)
            {
                case Enm_EditorType.EDIT_INT:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_INT;
                        if (ReadOnlyFlag)
                        {
                            if (!Int32.TryParse(_txtRead.Text, out var.val.nVal))
                            {
                                var.val.nVal = 0;
                            }
                        }
                        else
                        {
                            // Text that is empty or not an integer, e.g. "12a" or "3000000000",
                            // yields 0 rather than an error.
                            if (!Int32.TryParse(_txtEdit.Text, out var.val.nVal))
                            {
                                var.val.nVal = 0;
                            }
                        }
                    }
                    break;
                case Enm_EditorType.EDIT_FLT:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_FLOAT;
                        if (ReadOnlyFlag)
                        {
                            // float.TryParse follows the current culture, so whether "1,5" or
                            // "1.5" parses depends on the machine's settings; text that fails
                            // gives 0.0.
                            if (!float.TryParse(_txtRead.Text, out var.val.fVal))
                            {
                                var.val.fVal = 0.0f;
                            }
                        }
                        else
                        {
                            if (!float.TryParse(_txtEdit.Text, out var.val.fVal))
                            {
                                var.val.fVal = 0.0f;
                            }
                        }
                    }
                    break;
                case Enm_EditorType.EDIT_STR:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_STRING;
                        if (ReadOnlyFlag)
                        {
                            var.val.strVal = _txtRead.Text;
                        }
                        else
                        {
                            var.val.strVal = _txtEdit.Text;
                        }
                    }
                    break;
                case Enm_EditorType.EDIT_ENM:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_INT;
                        if (ReadOnlyFlag)
                        {
                            // Maps the shown label back to a value by matching labels; if several
                            // items match, the last one wins, and if none does, nVal keeps
                            // whatever the caller passed in.
                            foreach (EnumDisplayItem item in _comboEdit.Items)
                            {
                                if (item.Label == _txtRead.Text)
                                {
                                    var.val.nVal = item.Val;
                                }
                            }
                        }
                        else
                        {
                            // The selected position is the value, so the list order must match the
                            // device's numbering; WPF gives -1 when nothing is selected.
                            var.val.nVal = _comboEdit.SelectedIndex;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取设备保存的当前参数
        /// </summary>
        /// <param name="var">返回数据</param>
        public void GetDefaultValue(ref TelmeNiaVariant var)
        {
            // Unlike GetValue, always reads the read text, i.e. the value loaded from the device,
            // and ignores the read-only flag and any pending edit.
            switch (EditType)
            {
                case Enm_EditorType.EDIT_INT:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_INT;
                        if (!Int32.TryParse(_txtRead.Text, out var.val.nVal))
                        {
                            var.val.nVal = 0;
                        }
                    }
                    break;
                case Enm_EditorType.EDIT_FLT:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_FLOAT;
                        if (!float.TryParse(_txtRead.Text, out var.val.fVal))
                        {
                            // This clears nVal rather than fVal; what the caller then sees in fVal
                            // depends on how TelmeNiaVariant lays out its value fields.
                            var.val.nVal = 0;
                        }
                    }
                    break;
                case Enm_EditorType.EDIT_STR:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_STRING;
                        var.val.strVal = _txtRead.Text;
                    }
                    break;
                case Enm_EditorType.EDIT_ENM:
                    {
                        var.vt = TELMENIA_VAR_TYPE.VT_INT;
                        foreach (EnumDisplayItem item in _comboEdit.Items)
                        {
                            if (item.Label == _txtRead.Text)
                            {
                                var.val.nVal = item.Val;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 设置当前已知参数值
        /// 如果bUptEdit = true,将同时修改编辑值
        /// </summary>
        /// <param name="strVal"></param>
        public void SetText(string strVal,bool bUptEdit = true)
        {
            // With bUptEdit false, the read text changes but a value the user is typing stays in
            // the edit box.
            _txtRead.Text = strVal;
            if (bUptEdit)
                _txtEdit.Text = strVal;
        }
        /// <summary>
        /// 清空只读值
        /// </summary>
       public void ClearText()
        {
            // Clears both boxes; an integer or float editor then reads back 0, since empty text
            // fails to parse.
            _txtRead.Text = "";
            _txtEdit.Text = "";
        }
        public void SetSelectIndex(int nIndex)
        {
            // Sets both combos to the same index; _txtRead then takes the read combo's displayed
            // label, which the enum paths of GetValue and GetDefaultValue match against item
            // labels.
            _comboEdit.SelectedIndex = nIndex;
            _comboRead.SelectedIndex = nIndex;
            _txtRead.Text = _comboRead.Text;
        }
        public void ClearIndex()
        {
            _comboEdit.SelectedIndex = 0;
            _comboRead.SelectedIndex = 0;
            // Unlike SetSelectIndex, the read text becomes the digit "0" rather than a label.
            _txtRead.Text = "0";
        }

        private void OnEditValueChanged(object sender, TextChangedEventArgs e)
        {
          
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
