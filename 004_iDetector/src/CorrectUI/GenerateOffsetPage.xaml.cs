/*
 * Page that generates offset correction data through GenerateOffsetPageVM. A skip flag, true by
 * default, can be changed with EnableSkip and is passed to the view model when Loaded starts
 * offset generation. Finished reports the view model's completion flag, and visibility changes add
 * or remove the view model's callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GenerateOffsetPage : Page
    {
        private GenerateOffsetPageVM OffsetGeneratePageVM;

        /// <summary>
        /// Read only in Onload, so EnableSkip affects generation only if it is called before the
        /// page loads.
        /// </summary>
        private bool bEnableSkip;

        public bool Finished
        {
            get
            {
                // Passes through the view model's flag; the page keeps no completion state of its
                // own.
                return OffsetGeneratePageVM.FinishedFlag;
            }
        }

        public GenerateOffsetPage(DetectorInfo instance)
        {
            InitializeComponent();

            OffsetGeneratePageVM = new GenerateOffsetPageVM(instance);
            this.DataContext = OffsetGeneratePageVM;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += Onload;

            bEnableSkip = true;
        }

        public void EnableSkip(bool bEnable)
        {
            bEnableSkip = bEnable;
        }

        void Onload(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // Offset generation starts only when a navigation service exists, and it receives
                // the skip flag as it stands at load time.
                OffsetGeneratePageVM.StartGenerateOffset(this.NavigationService, bEnableSkip);
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    OffsetGeneratePageVM.AddCallbackHandler();
                }
            }
            else
            {
                OffsetGeneratePageVM.RemoveCallbackHandler();
            }
        }
    }
}
