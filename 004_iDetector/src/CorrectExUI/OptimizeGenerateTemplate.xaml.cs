using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CorrectExUI.ViewModel;
using CorrectUI.Common;
using CorrectUI.Utillties;
using CorrectUI.Work;
using DataModel.Entity;
using FpdCoreDataModel.DataType;
using iDetector.BaseClass;
using iDetector.Messages;
using iDetector.Tasks.Work;
using Compressor.Common.Utillties;
using CorrectUI.Controls;
using DataModel.Service;
using iDetector.ServiceTools.Properties;
using DbLinq.Data.Linq;
using DataModel.Utilities;
using Compressor.Common;
using CorrectUI;

namespace CorrectExUI
{
    /// <summary>
    /// OptimizeGenerateTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class OptimizeGenerateTemplate : UserControl
    {
        /// <summary>
        /// The constructor only builds the visual tree.
        /// </summary>
        public OptimizeGenerateTemplate()
        {
            // InitializeComponent loads the XAML and assigns the named elements such as btnStart
            // and xImageView, so any code touching those fields must run after this call.
            InitializeComponent();
        }

    }
}
