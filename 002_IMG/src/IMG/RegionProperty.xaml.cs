/*
 * A WPF user control that shows region properties: SetSource gives its XAML bindings a data
 * context, and SetImageParamSource binds the image width and height labels to a FullRegionPresent.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using iDetector;

namespace IMG
{
    /// <summary>
    /// RegionProperty.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RegionProperty : UserControl
    {
        public RegionProperty()
        {
            InitializeComponent();
        }

        public void SetSource( object srcObj )
        {
            this.DataContext = srcObj;
        }

        public void SetImageParamSource( FullRegionPresent obj )
        {
            // The explicit Source keeps these two labels tied to obj, whatever DataContext
            // SetSource sets for the rest of the control.
            ImageWidth.SetBinding( Label.ContentProperty, new Binding( "ImgWidth" ) { Source = obj } );
            ImageHeight.SetBinding( Label.ContentProperty, new Binding( "ImgHeight" ) { Source = obj } );
        }
    }
}
