/*
 * Builds the preparation page's state: an exposure-table picture and a list of shooting
 * conditions, shown as wrapped bold text blocks. The constructor sets the picture first. It takes
 * the detector work directory's copy if that file exists, or else a packaged relative image. It
 * then fills ShootConditions from the detector's configuration file, or from four string resources
 * when that file has no matching section. ExposeTableImg raises change notification so a bound
 * view picks up whichever picture was chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CorrectUI;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Text block for one condition line, styled once here so every entry in ShootConditions looks
    /// the same.
    /// </summary>
    class ConditionText : System.Windows.Controls.TextBlock
    {
        public ConditionText(string str)
        {
            this.TextWrapping = System.Windows.TextWrapping.Wrap;
            this.Margin = new System.Windows.Thickness(5);
            this.FontSize = 16;
            this.FontWeight = System.Windows.FontWeights.Bold;
            this.Text = str;
        }
    }
    class CorrectionPreparePageVM : iDetector.NotifyObject
    {
        /// <summary>
        /// Supplies the detector whose work directory locates both the demo graphic and the
        /// configuration file.
        /// </summary>
        private DetectorInfo Instance;
        private ImageSource exposeTableImg;
        public ImageSource ExposeTableImg
        {
            get
            {
                return exposeTableImg;
            }
            set
            {
                exposeTableImg = value;
                NotifyPropertyChanged("ExposeTableImg");
            }
        }

        public DelegateCommand StartCorrection
        {
            get;
            set;
        }
        public ObservableCollection<Object> ShootConditions
        {
            get;
            set;
        }
        public CorrectionPreparePageVM(DetectorInfo instance)
        {
            StartCorrection = new DelegateCommand(OnStartCorrection);

            Instance = instance;
            // A false result covers both a missing detector and a missing file; in either case the
            // relative packaged image is used instead.
            if (false == LoadDemoExposeGraphic())
            {
                ExposeTableImg = new BitmapImage(new Uri("/Images/ExposeTable.jpg", UriKind.Relative));
            }
            LoadShootConditions();
        }

        public NavigationService NavigationService
        {
            get;
            set;
        }

        public bool LoadDemoExposeGraphic()
        {
            if (null == Instance.Detector)
            {
                return false;
            }
            // The path is built by plain concatenation, so the work directory value must already
            // end in a form that joins with this backslash-prefixed suffix.
            string graphicFileName = Instance.Detector.Prop_Attr_WorkDir + "\\Others\\ExposeTable.jpg";
            if (iDetector.Utility.IsFileExisted(graphicFileName))
            {   
                ExposeTableImg = (new BitmapImage(new Uri(graphicFileName, UriKind.Absolute))).Clone();
                return true;              
            }

            return false;
        }

        private void OnStartCorrection(object obj)
        {

        }

        private void LoadShootConditions()
        {
            // The configuration file name is appended directly to the work directory, with no
            // separator added here.
            string defectConfig = Instance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            ShootConditions = new ObservableCollection<object>();

            // Counter used both as the key suffix (condition1, condition2, ...) and as the visible
            // number prefix of each entry.
            int str = 1;
            if (iDetector.IniParser.IsSectionExisted("CreateTemplateCondition", defectConfig))
            {
                // Keys are read in sequence until the first empty value, so a gap stops the list:
                // with condition1 and condition3 set, only "1." appears.
                while (true)
                {
                    string condition = iDetector.IniParser.GetPrivateProfileString("CreateTemplateCondition", string.Format("condition{0}", str), "", defectConfig);
                    if (string.IsNullOrEmpty(condition))
                    {
                        break;
                    }
                    // For example, key condition2 with value "No object" becomes the entry "2.No
                    // object".
                    ShootConditions.Add(new ConditionText(str.ToString() + "." + condition));
                    str++;
                }
                // Once the section exists, the resource defaults are skipped even when condition1
                // is empty, which leaves the list empty.
                return;
            }

            // Fallback used only when the configuration file has no CreateTemplateCondition
            // section.
            ShootConditions.Add(new ConditionText(StringResource.FindString("Condition1")));
            ShootConditions.Add(new ConditionText(StringResource.FindString("Condition2")));
            ShootConditions.Add(new ConditionText(StringResource.FindString("Condition3")));
            ShootConditions.Add(new ConditionText(StringResource.FindString("Condition4")));


        }
    }
}
