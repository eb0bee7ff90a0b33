using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Modal progress window shown while the detector runs a correction-file task (download,
    /// HW pre-offset, TFT template). It shows the detector's current task; the page that opened it
    /// closes it with OnClose when the task's result event arrives.
    /// </summary>
    public partial class DownloadCorrProgressWnd : Window
    {
        public DownloadCorrProgressWnd(Detector instance, string title)
        {
            InitializeComponent();
            Title = title;
            DataContext = instance;
            Owner = Application.Current.MainWindow;
        }

        public void OnClose()
        {
            Dispatcher.Invoke(() =>
            {
                // IsVisible, not IsLoaded: a result event can arrive before Loaded has fired
                if (IsVisible)
                {
                    Close();
                }
            });
        }
    }

    /// <summary>Progress of generating the HW pre-offset.</summary>
    public class GenHWOffsetProgressWnd : DownloadCorrProgressWnd
    {
        public GenHWOffsetProgressWnd(Detector instance, string title) : base(instance, title)
        {
        }
    }

    /// <summary>Progress of generating the HW TFT template.</summary>
    public class GenHWTFTTemplateProgressWnd : DownloadCorrProgressWnd
    {
        public GenHWTFTTemplateProgressWnd(Detector instance, string title) : base(instance, title)
        {
        }
    }
}
