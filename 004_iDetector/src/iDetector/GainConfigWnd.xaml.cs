/*
 * Edits the factory gain points of one work dir. The constructor reads KV1, KV2 and so on until it
 * finds an empty value, joins them with commas into the KV box, and reads Gray. Save checks every
 * entry before it writes anything. It then writes the points in order, removes keys past the new
 * count, writes Gray and sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Factory-mode gain points of a work dir: the KV of each point and the expected gray, kept in
    /// the [Gain_Factory] section of iDetectorConfig.ini, where gain generation reads them in
    /// factory mode.
    /// </summary>
    public partial class GainConfigWnd : Window
    {
        private const string SectionName = "Gain_Factory";
        private readonly string _configFile;

        public GainConfigWnd(string workDir, int productNo)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            Title = string.Format("Gain Config - Product {0}", productNo);
            // The work dir is joined directly to the file name, so it must end with a separator.
            // For example, "C:\det\" gives "C:\det\iDetectorConfig.ini".
            _configFile = workDir + "iDetectorConfig.ini";

            List<string> kvs = new List<string>();
            // Numbering starts at 1 and stops at the first empty key. With only KV1 and KV3 set,
            // just KV1 is shown.
            for (int i = 1; ; i++)
            {
                string kv = IniParser.GetPrivateProfileString(SectionName, "KV" + i, "", _configFile);
                if (kv.Length == 0)
                    break;
                kvs.Add(kv);
            }
            xKVList.Text = string.Join(",", kvs);
            xGray.Text = IniParser.GetPrivateProfileString(SectionName, "Gray", "", _configFile);
        }

        private void OnClickSave(object sender, RoutedEventArgs e)
        {
            // Empty pieces are dropped, so "70,,90," gives two points. A piece such as " 90" is
            // trimmed before parsing and writing.
            string[] kvs = xKVList.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int nVal;
            foreach (string kv in kvs)
            {
                if (!int.TryParse(kv.Trim(), out nVal) || nVal <= 0)
                {
                    MessageBox.Show(string.Format("Invalid KV: {0}", kv));
                    return;
                }
            }
            if (!int.TryParse(xGray.Text.Trim(), out nVal) || nVal <= 0)
            {
                MessageBox.Show(string.Format("Invalid gray: {0}", xGray.Text));
                return;
            }
            for (int i = 0; i < kvs.Length; i++)
                IniParser.WritePrivateProfileString(SectionName, "KV" + (i + 1), kvs[i].Trim(), _configFile);
            // Points past the new count are removed.
            for (int i = kvs.Length + 1; IniParser.GetPrivateProfileString(SectionName, "KV" + i, "", _configFile).Length > 0; i++)
                IniParser.WritePrivateProfileString(SectionName, "KV" + i, null, _configFile);
            // nVal holds the gray here, because the gray parse was the last one to write it.
            IniParser.WritePrivateProfileString(SectionName, "Gray", nVal.ToString(), _configFile);
            DialogResult = true;
        }
    }
}
