/*
 * A label-and-value row: the label given to the constructor is shown in xDispName and kept as
 * ElementName, and the value goes into xTxtValue.
 */
using System.Windows;
using System.Windows.Controls;


namespace DebugPlugIn
{
    /// <summary>
    /// ReadTextBlock.xaml 的交互逻辑
    /// </summary>
    public partial class ReadTextBlock : UserControl
    {
        string elementName;
        public string ElementName
        {
            get
            {
                return elementName;
            }
        }

        /// <summary>
        /// Write-only, so the text shown cannot be read back through this property.
        /// </summary>
        public string ElementValue
        {
            set
            {
                xTxtValue.Text = value;
            }
        }


        public ReadTextBlock(string strLabel)
        {
            InitializeComponent();
            xDispName.Content = strLabel;
            elementName = strLabel;
        }


        /// <summary>
        /// Same as the one-argument constructor, then fills the value through ElementValue.
        /// </summary>
        public ReadTextBlock(string strLabel, string value)
        {
            InitializeComponent();
            xDispName.Content = strLabel;
            elementName = strLabel;
            this.ElementValue = value;
        }
    }
}
