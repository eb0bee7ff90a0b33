using FpdDataModel;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using CtrCommon;
using System.Windows.Media.Media3D;
using TVNDOTNETLib;
using System.Management;
using CAJNotepad.Source;
using System.Windows.Threading;
using Microsoft.Win32;
using DataExchange.TargetPwrSet;
using airCable;
using MCSNamesSPU.Report;
using WIFI_Utility;
namespace iDetector
{
}
