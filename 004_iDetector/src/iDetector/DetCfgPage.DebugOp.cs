using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    partial class DetCfgPage
    {
        
    }
}
