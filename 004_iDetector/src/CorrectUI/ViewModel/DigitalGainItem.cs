/*
 * Describes one digital gain entry in two forms. The class is a bindable row for the table view,
 * and each setter raises a change notification. The struct is the packed record stored in the
 * table file. With Pack = 1 the record is four 4-byte fields in declaration order, 16 bytes in
 * all, with no padding.
 */
using System;
using System.Runtime.InteropServices;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// One row of the digital gain table as shown and edited.
    /// </summary>
    public class DigitalGainItem : NotifyObject
    {
        private int binningValue;
        public int BinningValue
        {
            get { return binningValue; }
            // Binning comes before PGA in this row, while the file struct puts PGA first. Match
            // values by name, not by position.
            set { binningValue = value; NotifyPropertyChanged("BinningValue"); }
        }

        private int pgaValue;
        public int PGAValue
        {
            get { return pgaValue; }
            set { pgaValue = value; NotifyPropertyChanged("PGAValue"); }
        }

        private float originSensitivity;
        public float OriginSensitivity
        {
            get { return originSensitivity; }
            set { originSensitivity = value; NotifyPropertyChanged("OriginSensitivity"); }
        }

        private float destSensitivity;
        public float DestSensitivity
        {
            get { return destSensitivity; }
            set { destSensitivity = value; NotifyPropertyChanged("DestSensitivity"); }
        }

        private bool enableOriginSensitivity;
        public bool EnableOriginSensitivity
        {
            get { return enableOriginSensitivity; }
            // Only a flag for the view. Nothing in this class changes OriginSensitivity because of
            // it.
            set { enableOriginSensitivity = value; NotifyPropertyChanged("EnableOriginSensitivity"); }
        }
    }

    /// <summary>
    /// One entry of the digital gain table file, after its Int32 count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDigitalGainItem
    {
        /// <summary>
        /// The field order and types define the on-disk layout. Reordering them, or changing a
        /// type, changes every offset after it.
        /// </summary>
        public Int32 PGA;
        public Int32 Binning;
        public float OriginalSensitivity;
        public float DestSensitivity;

        /// <summary>
        /// The arguments are in the struct's field order, PGA before binning. The row class lists
        /// them the other way round.
        /// </summary>
        public stDigitalGainItem(int pga, int binning, float originalSensitivity, float destSensitivity)
        {
            PGA = pga;
            Binning = binning;
            OriginalSensitivity = originalSensitivity;
            DestSensitivity = destSensitivity;
        }
    }
}
