/*
 * Provides the offset template page and a subclass that builds a defect template from the same
 * dark images. The constructor calls the virtual Initialize, which creates the view model, makes
 * it the DataContext and subscribes to visibility, so the view model's callbacks are attached only
 * while the page is shown. Button clicks go through the virtual Btn_StartCreate and Btn_Cancel,
 * letting the subclass route them to its own view model while sharing the XAML. Starting an offset
 * template is refused for one product when it is in Manual or AEC exposure mode.
 */
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;
using iDetector;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateOffsetPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExOffsetPage : UserControl
    {
        protected DetectorInfo Instance;
        GenerateExOffsetPageVM offsetExGenPageVM;
        /// <summary>
        /// Passed to the view model when generation starts; both Initialize versions set it to
        /// true.
        /// </summary>
        protected bool bEnableSkip;
        public GenerateExOffsetPage(DetectorInfo instance)
        {
            InitializeComponent();
            // Initialize is virtual, so a subclass override runs here, before the subclass
            // constructor body.
            Initialize(instance);
        }
        protected virtual void Initialize(DetectorInfo instance)
        {
            Instance = instance;
            offsetExGenPageVM = new GenerateExOffsetPageVM(Instance);
            this.DataContext = offsetExGenPageVM;
            // Callbacks are attached on show and detached on hide.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            bEnableSkip = true;
        }
        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                offsetExGenPageVM.AddCallbackHandler();
            }
            else
            {
                offsetExGenPageVM.RemoveCallbackHandler();
            }
        }
        protected virtual void Btn_StartCreate()
        {
            // A rejected check has already shown its message, so this just returns.
            if (!CanCreateTemplate())
            {
                return;
            }

            offsetExGenPageVM.StartGenerateOffset(bEnableSkip);
        }

        void btnStartCreate_Click(object sender, RoutedEventArgs e)
        {
            Btn_StartCreate();
        }
        protected virtual void Btn_Cancel()
        {
            offsetExGenPageVM.CancelGenerateOffset();
        }
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Btn_Cancel();
        }

        private bool CanCreateTemplate()
        {
            bool canCreate = true;

            // The raw product number is cast to Enm_ProdType for the comparison.
            Enm_ProdType prodType = (Enm_ProdType)this.Instance.Detector.Prop_Attr_UROM_ProductNo;

            // Only this product is checked; every other product may always create a template.
            if ( prodType == Enm_ProdType.Prod_SCN1717A)
            {
                int offset_expMode = this.Instance.Detector.Prop_Attr_UROM_ExpMode;

                // AEC or Manual exposure blocks creation; any other mode passes.
                if (offset_expMode == (int)Enm_UROMExpMode.Exp_AEC || offset_expMode == (int)Enm_UROMExpMode.Exp_Manual)
                {
                    MessageBox.Show("Correction template cann't be created in the Manual/AEC exposure mode!");
                    canCreate = false;
                }
            }

            return canCreate;
        }

        /// <summary>
        /// 外部调用取消
        /// </summary>
        public void DoCancel()
        {
            offsetExGenPageVM.DoCancel();
        }

        /// <summary>
        /// 查询是否被外部取消
        /// </summary>
        /// <returns></returns>
        public bool GetCancelStatus()
        {
            return offsetExGenPageVM.GetCancelStatus();
        }

        /// <summary>
        /// 设置取消状态
        /// </summary>
        /// <param name="bValue">取消状态，true:已经取消</param>
        public void SetCancelStatus(bool bValue)
        {
            offsetExGenPageVM.SetCancelStatus(bValue);
        }
        public void Clear()
        {
            // Only the visibility handler and the view model's resources are released.
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            offsetExGenPageVM.Release();
            System.GC.Collect();
        }
    }

    /// <summary>
    /// 600p中用于生成坏点模板的界面，其和暗场的功能是一样的
    /// 唯一不同的是： 暗场模板功能时先要去掉坏点影响、再生成暗场
    /// 坏点模板生成时： 用同一套暗场图片去生成坏点
    /// </summary>
    public class GenerateDefectByDarkImagePage : GenerateExOffsetPage
    {
        /// <summary>
        /// Takes the place of the base view model for everything this page does.
        /// </summary>
        private GenerateDefectByDarkImagePageVM _generateDefectByDarkImagePageVM;

        public GenerateDefectByDarkImagePage(DetectorInfo instance)
            : base(instance)
        {
            InitializeComponent();
            // Reuses the base XAML, renaming the start button and showing the expected-frames
            // field.
            this.btnStartCreate.Content = "Start create defect template file";
            this.xExpectFrames.Visibility = Visibility.Visible;
        }

        protected override void Initialize(DetectorInfo instance)
        {
            // Replaces the base setup: the base view model is not created, and binding and
            // visibility handling use the defect view model.
            this.Instance = instance;
            _generateDefectByDarkImagePageVM = new GenerateDefectByDarkImagePageVM(Instance);
            this.DataContext = _generateDefectByDarkImagePageVM;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            bEnableSkip = true;
        }

        protected override void Btn_StartCreate()
        {
            // The modal reminder must be dismissed before generation starts; unlike the base, no
            // product or exposure-mode check is made.
            MessageBox.Show("Please make sure X-ray had been turned off.");

            this._generateDefectByDarkImagePageVM.StartGeneration(bEnableSkip);
        }

        protected override void Btn_Cancel()
        {
            // Cancel goes to the defect view model, not the offset one.
            this._generateDefectByDarkImagePageVM.CancelGeneration();
        }

        public void DoCancel()
        {
            this._generateDefectByDarkImagePageVM.DoCancel();
        }

        public bool GetCancelStatus()
        {
            return this._generateDefectByDarkImagePageVM.GetCancelStatus();
        }

        public void SetCancelStatus(bool bValue)
        {
            this._generateDefectByDarkImagePageVM.SetCancelStatus(bValue);
        }

        public void Clear()
        {
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            // Releases the defect view model after the visibility handler is removed.
            this._generateDefectByDarkImagePageVM.Release();
            System.GC.Collect();
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same show/hide pattern as the base, applied to the defect view model.
            if ((bool)e.NewValue)
            {
                this._generateDefectByDarkImagePageVM.AddCallbackHandler();
            }
            else
            {
                this._generateDefectByDarkImagePageVM.RemoveCallbackHandler();
            }
        }
    }
}
