/*
 * Defines a three-state status for loading a local file, with named values starting at 1 rather
 * than 0.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CorrectUI.ViewModel
{
    public enum LoadLocalFileStatus
    {
        None = 1,
        Incomplete = 2,
        Ok = 3,
    }
}
