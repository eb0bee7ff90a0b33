/*
 * Confirmation dialog for downloading correction files to the detector. The mode name, index and
 * description come from the first DownloadInfo, so the list needs at least one entry. Every
 * entry's full path is listed, each followed by a separator line. On Download, the trimmed
 * description and the chosen index are stored in public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using iDetector.CorrectExUI;


namespace iDetector
{
    /// <summary>
    /// DownloadToFpdWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadToFpdWnd : Window
    {
        public int nIndex;
        public string strDesc;

        public DownloadToFpdWnd(List<DownloadInfo> info)
        {
            this.InitializeComponent();
            this.Initialize(info);
        }

        private void Initialize(List<DownloadInfo> info)
        {
            ShowInTaskbar = false;
            this.Owner = System.Windows.Application.Current.MainWindow;
            
            _labModeName.Text = info[0].modeName;
            // With an index count of 0, the only choice shown is 0.
            if (info[0].indexCount == 0)
            {
                _combIndex.Items.Add(0);
                _combIndex.SelectedIndex = 0;
            }
            else
            {
                for (int i = 1; i <= info[0].indexCount; i++)
                {
                    _combIndex.Items.Add(i);
                }
                // The combo lists 1 to indexCount, so the 1-based index maps to position index-1;
                // for example, index 3 selects position 2.
                _combIndex.SelectedIndex = info[0].index - 1;
                if (info[0].FixedIndex)
                {
                    _combIndex.IsEnabled = false;
                }
            }

            _txtDesc.Text = info[0].desc;
            string strFullPath = "";
            for (int i = 0; i < info.Count(); i++)
            {
                strFullPath += ((info[i].fullPath)+"\n");
                strFullPath += "--------------------------------------------------\n";
            }
            _txtFullPath.Text = strFullPath;
        }

        private void btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            strDesc = _txtDesc.Text.Trim();
            // Converts back to 1-based: position 2 gives 3. In the indexCount-0 case, position 0
            // gives 1, not the 0 that is displayed.
            nIndex = _combIndex.SelectedIndex + 1;
            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }

}
