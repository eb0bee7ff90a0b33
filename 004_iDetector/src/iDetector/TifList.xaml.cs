using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// Element in Tag List for DataView
    /// </summary>
    public partial class TifList : UserControl
    {
        /// <summary>
        /// Tif Tag name
        /// </summary>
        private Label TifName;
        /// <summary>
        /// Tif Tag value
        /// </summary>
        private Label TifValue;
        /// <summary>
        /// UI control
        /// </summary>
        private Grid Framework;
        /// <summary>
        /// Tif Tag Id
        /// </summary>
        public Enm_ImageTag Id;
        /// <summary>
        /// Tif tag value
        /// </summary>
        public string Value
        {
            // This throws if Content has been set to null; a null value passed to the constructor
            // or setter leaves Content null.
            get { return TifValue.Content.ToString(); }
            set
            {
                TifValue.Content = value;
            }
        }
        /// <summary>
        /// Construction Func.
        /// </summary>
        /// <param name="id">Tag Id</param>
        /// <param name="name">Tag Name</param>
        /// <param name="value">Tag Value</param>
        public TifList(Enm_ImageTag id, string name,string value="")
        {
            InitializeComponent();
            // A two-column grid holds the tag name in column 0 and its value in column 1, and each
            // label is fixed at 100 x 30.
            Framework = new Grid();
            Framework.ColumnDefinitions.Add(new ColumnDefinition());
            Framework.ColumnDefinitions.Add(new ColumnDefinition());
            TifName = new Label() { Width = 100,Height = 30 };
            TifValue = new Label() { Width = 100, Height = 30 };

            Framework.Children.Add(TifName);
            Grid.SetColumn(TifName, 0);
            Framework.Children.Add(TifValue);
            Grid.SetColumn(TifValue, 1);
            // AddChild makes the grid the single content of this control, so it can run only once
            // per instance.
            this.AddChild(Framework);

            TifName.Content = name;
            TifValue.Content = value;
            Id = id;
        }
    }
}
