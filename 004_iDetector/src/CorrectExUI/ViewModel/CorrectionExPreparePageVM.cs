using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// View model of the prepare page: the exposure table image and the shooting conditions shown
    /// before the template window is opened (as the earlier wizard's prepare page).
    /// </summary>
    public class CorrectionExPreparePageVM : NotifyObject
    {
        private Detector Instance;

        private ImageSource exposeTableImg;
        public ImageSource ExposeTableImg
        {
            get { return exposeTableImg; }
            set { exposeTableImg = value; NotifyPropertyChanged("ExposeTableImg"); }
        }

        public ObservableCollection<string> ShootConditions { get; private set; }

        public CorrectionExPreparePageVM(Detector instance)
        {
            Instance = instance;
            ShootConditions = new ObservableCollection<string>();
        }

        /// <summary>
        /// Loads the work dir's Others\ExposeTable.jpg (else the bundled image) and the conditions
        /// of [CreateTemplateCondition] condition1.. (else the four default ones).
        /// </summary>
        public void InitializeGui()
        {
            string graphicFileName = Instance.Prop_Attr_WorkDir + "\\Others\\ExposeTable.jpg";
            ExposeTableImg = Utility.IsFileExisted(graphicFileName)
                ? (new BitmapImage(new Uri(graphicFileName, UriKind.Absolute))).Clone()
                : new BitmapImage(new Uri("/Images/ExposeTable.jpg", UriKind.Relative));

            string cfg = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            ShootConditions.Clear();
            if (IniParser.IsSectionExisted("CreateTemplateCondition", cfg))
            {
                for (int i = 1; ; i++)
                {
                    string condition = IniParser.GetPrivateProfileString("CreateTemplateCondition", string.Format("condition{0}", i), "", cfg);
                    if (string.IsNullOrEmpty(condition))
                    {
                        break;
                    }
                    ShootConditions.Add(i + "." + condition);
                }
                return;
            }
            for (int i = 1; i <= 4; i++)
            {
                ShootConditions.Add(StringResource.FindString("Condition" + i));
            }
        }
    }
}
