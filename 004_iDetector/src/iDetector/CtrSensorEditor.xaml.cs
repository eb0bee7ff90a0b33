/*
 * A row for one sensor value: a label, a text box, and Get and Set buttons. A button click raises
 * ReadHandler or WriteHandler with the control itself. The subscriber then takes ReadCmd or
 * WriteCmd and Value from it and writes a result back through StrValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    public delegate void SensorEventHandler(CtrSensorEditor sender);
    /// <summary>
    /// Interaction logic for CtrSensorEditor.xaml
    /// </summary>
    public partial class CtrSensorEditor : UserControl
    {
        private SensorEventHandler ReadHandlerEvent;
        private SensorEventHandler WriteHandlerEvent;
        /// <summary>
        /// Custom accessors keep the delegates private; a click invokes them only when at least one
        /// handler is attached.
        /// </summary>
        public event SensorEventHandler ReadHandler
        {
            add { ReadHandlerEvent += value; }
            remove { ReadHandlerEvent -= value; }
        }
        public event SensorEventHandler WriteHandler
        {
            add { WriteHandlerEvent += value; }
            remove { WriteHandlerEvent -= value; }
        }
        public int ReadCmd, WriteCmd;

        /// <summary>
        /// Empty or non-integer text reads as 0, because TryParse leaves value at 0 when it fails.
        /// </summary>
        public int Value
        {
            get
            {
                if (_txtValue.Text.Length == 0)
                {
                    return 0;
                }

                int value = 0;

                if (!Int32.TryParse(_txtValue.Text, out value))
                {
                    return value;
                }
                return value;
            }
        }

        public String StrValue
        {
            set
            {
                _txtValue.Text = value;
            }
        }

        public CtrSensorEditor(string dispname, SensorType type, int readCmd,int writeCmd = 0)
        {
            InitializeComponent();

            // ReadOnly hides Set and keeps the text box's initial read-only state; ReadInput lets
            // the user type but still hides Set; any other type allows both typing and writing.
            if (type == SensorType.ReadOnly)
            {
                _btnSet.Visibility = Visibility.Hidden;
            }
            else if (SensorType.ReadInput == type)
            {
                _btnSet.Visibility = Visibility.Hidden;
                _txtValue.IsReadOnly = false;
            }
            else
            {
                _txtValue.IsReadOnly = false;
            }

            _dispName.Content = dispname;
            this.ReadCmd = readCmd;

            // writeCmd defaults to 0 for editors that never write.
            this.WriteCmd = writeCmd;
        }

        private void _btnGet_Click(object sender, RoutedEventArgs e)
        {
            if (ReadHandlerEvent != null)
            {
                ReadHandlerEvent(this);
            }
        }

        private void _btnSet_Click(object sender, RoutedEventArgs e)
        {
            if (WriteHandlerEvent != null)
            {
                WriteHandlerEvent(this);
            }
        }
    }
}
