/*
 * Builds a detector work directory from a product template folder and reports it as a new bind
 * record. The constructor fills the product list from the template subfolders and preselects the
 * caller's product. The OK handler then derives the directory name, creates or reuses the
 * directory, copies the template into it, writes the serial number into config.ini, raises
 * AddBindItem and closes with DialogResult true.
 */
using System;
using System.Linq;
using System.Windows;

namespace iDetector
{
    public delegate void AddBindItemHandler(DetectorBind item);

    /// <summary>
    /// Makes a work directory "&lt;parent&gt;\&lt;product&gt;_&lt;SN&gt;" from the product's folder in
    /// work_dir_templates, writes the SN into its config.ini and hands the new bind record on.
    /// </summary>
    public partial class AddWorkDirWnd : Window
    {
        private const string TemplatesDir = ".\\work_dir_templates\\";

        public event AddBindItemHandler AddBindItem;

        public AddWorkDirWnd(int productNo, string productType, string parentDir, string serialNo)
        {
            InitializeComponent();
            _comboProduct.ItemsSource = Utility.QuerySubFolders(TemplatesDir);
            // A nonzero productNo wins and gives its enum name without the "Enm_Prd_" prefix; with
            // zero, productType is used as given.
            string product = productNo != 0 ? ((Enm_ProdType)productNo).ToString().Replace("Enm_Prd_", "") : productType;
            // The name is matched against the folder names without regard to case; with no match
            // nothing is selected, and OK then refuses to go on.
            _comboProduct.SelectedItem = Utility.QuerySubFolders(TemplatesDir)
                .FirstOrDefault(item => item.Equals(product, StringComparison.OrdinalIgnoreCase));
            _txtSN.Text = serialNo;
            _txtParentDir.Text = parentDir;
        }

        private void _btnOK_Click(object sender, RoutedEventArgs e)
        {
            string productDir = _comboProduct.SelectedItem as string;
            if (productDir == null)
            {
                MessageBox.Show(this, "Please select a product!");
                return;
            }
            // Example: product "Foo", SN " 123 " and parent "D:\Work" give dirname "Foo_123" and
            // workDir "D:\Work\Foo_123".
            string dirname = string.Format("{0}_{1}", productDir, _txtSN.Text.Trim());
            string workDir = string.Format("{0}\\{1}", _txtParentDir.Text.Trim(), dirname);
            // An existing directory is reused and the template files are copied into it as well.
            if (!Utility.IsDirectoryExisted(workDir) && !Utility.CreateDirectory(workDir))
            {
                MessageBox.Show(this, "Create directory failed: " + workDir);
                return;
            }
            Utility.CopyFolders(TemplatesDir + productDir, workDir);
            IniParser.WritePrivateProfileString("System", "Cfg_SN", _txtSN.Text.Trim(), workDir + "\\config.ini");

            // Subscribers get the record while the dialog is still open; setting DialogResult
            // below closes a window shown with ShowDialog.
            if (AddBindItem != null)
            {
                AddBindItem(new DetectorBind
                {
                    strSN = _txtSN.Text.Trim(),
                    strBindName = dirname,
                    strLocalIP = "",
                    strProductType = productDir,
                    strWorkDir = workDir
                });
            }
            DialogResult = true;
        }
    }
}
