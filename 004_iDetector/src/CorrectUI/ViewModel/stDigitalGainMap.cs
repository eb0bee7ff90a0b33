/*
 * Pairs a count of valid entries with an array of digital gain items.
 */
using System;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Fields stay in declared order with no padding between them.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct stDigitalGainMap
    {
        public Int32 Count;         //有效表项的数量
        public stDigitalGainItem[] Items;
    }
}
