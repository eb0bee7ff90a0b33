/*
 * Defines a three-state status for loading a local file, with named values starting at 1 rather
 * than 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace iDetector.CorrectExUI.ViewModel
{
    public enum LoadLocalFileStatusEx
    {
        None = 1,
        Incomplete = 2,
        Ok = 3,
    }
}
