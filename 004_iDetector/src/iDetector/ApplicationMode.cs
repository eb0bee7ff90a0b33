/*
 * Loads a detector's application and acquisition modes from two sources. ApplicationMode reads
 * numbered ini sections for area and linear detectors through shared helpers that turn absent or
 * empty keys into null or 0. Its writers put a mode's changed values back under the same keys the
 * reader took them from. ModeList and ModeListArr wrap modes with a display string for a combo
 * box. AcquisitionMode parses an XML mode list by mapping each child element onto the property of
 * the same name, and AcqModeInfo supplies the acquisition mode choices from the SDK enum
 * collector.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace iDetector
{
    /// <summary>
    /// One application mode of a dynamic detector, as the work dir's ApplicationMode.ini lists it:
    /// sections [ApplicationMode1], [ApplicationMode2], ... each naming its subset folder and the
    /// detector state (PGA, binning, zoom, frequency, ROI, exposure mode) the subset is made for.
    /// Optional keys that are absent clear the matching Existed... flag.
    /// </summary>
    public class ApplicationMode : NotifyObject
    {
        public const string IniFileName = "ApplicationMode.ini";
        /// <summary>
        /// A section name is this prefix followed by the 1-based Index, e.g. "ApplicationMode2" for
        /// Index 2; both parse loops and both writers build the name this way.
        /// </summary>
        public const string SectionPrefix = "ApplicationMode";

        /// <summary>
        /// Set from the section number while parsing, so the writers update the same section the
        /// mode was read from.
        /// </summary>
        public int Index { get; set; }
        public string Subset { get; set; }
        private string _subsetName;
        /// <summary>The shown name, "folder-description"; the folder alone when the ini gives none.</summary>
        public string SubsetName
        {
            get { return string.IsNullOrEmpty(_subsetName) ? Subset : _subsetName; }
            set { _subsetName = value; }
        }

        private string _pga = "";
        /// <summary>PGA as the ini writes it; several PGAs (one per energy) are comma separated.</summary>
        public string PGA
        {
            get { return _pga; }
            // Null is stored as an empty string, so PGAList and the writers never see null.
            set { _pga = value ?? ""; NotifyPropertyChanged("PGA"); }
        }
        /// <summary>
        /// Splits on commas and spaces and drops empty pieces; a piece that is not a number becomes
        /// 0. Example: "3, 5" gives [3, 5] and "3,x" gives [3, 0].
        /// </summary>
        public List<int> PGAList
        {
            get
            {
                return PGA.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => { int v; int.TryParse(s, out v); return v; }).ToList();
            }
        }
        /// <summary>
        /// True when PGA came from FullWell; together with ExistedAnalogGain it picks the key that
        /// the writers update.
        /// </summary>
        public bool PGAAsFull { get; set; }
        public bool ExistedAnalogGain { get; set; }

        private int _binning;
        public int Binning
        {
            get { return _binning; }
            set { _binning = value; NotifyPropertyChanged("Binning"); }
        }
        public int Zoom { get; set; }
        public bool NoZoom { get; set; }

        private double _freq;
        public double Freq
        {
            get { return _freq; }
            set { _freq = value; NotifyPropertyChanged("Freq"); }
        }

        public bool ExistedROIRange { get; set; }
        public string ROIRange { get; set; }
        public bool ExistedExpMode { get; set; }
        public string ExpMode { get; set; }
        public bool ExistedCombwise { get; set; }
        public int CombwiseType { get; set; }
        public bool ExistedDigitalBinning { get; set; }
        public int DigitalBinning { get; set; }

        // linear (TDI) detectors
        private int _integrateTime;
        public int IntegrateTime
        {
            get { return _integrateTime; }
            set { _integrateTime = value; NotifyPropertyChanged("IntegrateTime"); }
        }
        public int ScanDirection { get; set; }
        public int PreviewMode { get; set; }

        private string _activity;
        public string Activity
        {
            get { return _activity; }
            set { _activity = value; NotifyPropertyChanged("Activity"); }
        }
        private string _offsetValidity;
        public string OffsetValidity
        {
            get { return _offsetValidity; }
            set { _offsetValidity = value; NotifyPropertyChanged("OffsetValidity"); }
        }
        private string _gainValidity;
        public string GainValidity
        {
            get { return _gainValidity; }
            set { _gainValidity = value; NotifyPropertyChanged("GainValidity"); }
        }
        private string _defectValidity;
        public string DefectValidity
        {
            get { return _defectValidity; }
            set { _defectValidity = value; NotifyPropertyChanged("DefectValidity"); }
        }

        private static string IniPath(string workDir)
        {
            // A null work dir yields only the file name, which then resolves against the current
            // directory.
            return Path.Combine(workDir ?? "", IniFileName);
        }

        private static string Read(string section, string key, string iniPath)
        {
            // Null is passed as the default and an empty result is mapped to null, so a key that
            // is present but empty counts as absent for every Existed flag and every ?? fallback.
            string value = IniParser.GetPrivateProfileString(section, key, null, iniPath);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static int ReadInt(string section, string key, string iniPath)
        {
            int value;
            // A missing or non-numeric key yields 0, because TryParse leaves value at 0 when it
            // fails.
            int.TryParse(Read(section, key, iniPath), out value);
            return value;
        }

        /// <summary>Reads the keys every mode has: subset, names and PGA.</summary>
        private static ApplicationMode ReadCommon(int index, string iniPath)
        {
            string section = SectionPrefix + index;
            ApplicationMode mode = new ApplicationMode();
            mode.Index = index;
            mode.Subset = Read(section, "Subset", iniPath) ?? "";
            mode.SubsetName = Read(section, "SubsetName", iniPath);
            // PGA is taken from FullWell first, then AnalogGain, then PGA. Example: FullWell=7 and
            // PGA=3 give PGA "7" with PGAAsFull true, and the writers then update FullWell rather
            // than PGA.
            string fullWell = Read(section, "FullWell", iniPath);
            string analogGain = Read(section, "AnalogGain", iniPath);
            mode.PGAAsFull = fullWell != null;
            mode.ExistedAnalogGain = analogGain != null;
            mode.PGA = fullWell ?? analogGain ?? Read(section, "PGA", iniPath) ?? "";
            string roi = Read(section, "ROIRange", iniPath);
            mode.ExistedROIRange = roi != null;
            mode.ROIRange = roi ?? "";
            return mode;
        }

        /// <summary>The modes of an area detector, in index order; empty when the ini is missing.</summary>
        public static List<ApplicationMode> ParseIni(string workDir)
        {
            string iniPath = IniPath(workDir);
            List<ApplicationMode> modes = new List<ApplicationMode>();
            // Stops at the first missing section number: with sections 1, 2 and 4 only modes 1 and
            // 2 are returned, and with none the list is empty.
            for (int i = 1; IniParser.IsSectionExisted(SectionPrefix + i, iniPath); i++)
            {
                string section = SectionPrefix + i;
                ApplicationMode mode = ReadCommon(i, iniPath);
                mode.Binning = ReadInt(section, "Binning", iniPath);
                string zoom = Read(section, "Zoom", iniPath);
                // An absent Zoom sets NoZoom and leaves Zoom at 0; a present but non-numeric value
                // keeps NoZoom false with Zoom 0.
                mode.NoZoom = zoom == null;
                int.TryParse(zoom, out int nZoom);
                mode.Zoom = nZoom;
                mode.Freq = IniParser.GetPrivateProfileDouble(section, "Freq", 0, iniPath);
                mode.ExpMode = Read(section, "ExpMode", iniPath) ?? "";
                // Because Read already maps empty values to null, a nonzero length here means the
                // key is present.
                mode.ExistedExpMode = mode.ExpMode.Length > 0;
                string combwise = Read(section, "CombwiseType", iniPath);
                mode.ExistedCombwise = combwise != null;
                // The raw read above decides whether the key exists; ReadInt reads the key again
                // for the value, which is 0 when the key is absent.
                mode.CombwiseType = ReadInt(section, "CombwiseType", iniPath);
                string digitalBinning = Read(section, "DigitalBinning", iniPath);
                mode.ExistedDigitalBinning = digitalBinning != null;
                mode.DigitalBinning = ReadInt(section, "DigitalBinning", iniPath);
                modes.Add(mode);
            }
            return modes;
        }

        /// <summary>The modes of a linear (TDI) detector: PGA, ROI, integration time, scan direction, preview.</summary>
        public static List<ApplicationMode> ParseIni_TDI(string workDir)
        {
            string iniPath = IniPath(workDir);
            List<ApplicationMode> modes = new List<ApplicationMode>();
            for (int i = 1; IniParser.IsSectionExisted(SectionPrefix + i, iniPath); i++)
            {
                string section = SectionPrefix + i;
                ApplicationMode mode = ReadCommon(i, iniPath);
                // Linear modes carry no zoom, so NoZoom is forced true here.
                mode.NoZoom = true;
                mode.IntegrateTime = ReadInt(section, "IntegrateTime", iniPath);
                mode.ScanDirection = ReadInt(section, "ScanDirection", iniPath);
                mode.PreviewMode = ReadInt(section, "PreviewMode", iniPath);
                modes.Add(mode);
            }
            return modes;
        }

        /// <summary>Writes back what the detector changed in a mode: PGA, binning and frequency.</summary>
        public static void UpdateAppMode2File(string workDir, ApplicationMode mode)
        {
            string iniPath = IniPath(workDir);
            string section = SectionPrefix + mode.Index;
            // The key is chosen with the same precedence ReadCommon used, so the value replaces
            // the one it was read from; other keys in the section are left untouched.
            IniParser.WritePrivateProfileString(section, mode.PGAAsFull ? "FullWell" : mode.ExistedAnalogGain ? "AnalogGain" : "PGA", mode.PGA, iniPath);
            IniParser.WritePrivateProfileString(section, "Binning", mode.Binning.ToString(), iniPath);
            // The invariant culture keeps a dot as the decimal separator whatever the user's
            // locale is, so 7.5 is written as "7.5".
            IniParser.WritePrivateProfileString(section, "Freq", mode.Freq.ToString(CultureInfo.InvariantCulture), iniPath);
        }

        /// <summary>Writes back PGA and integration time of a linear detector's mode.</summary>
        public static void UpdateAppMode2File_TDI(string workDir, ApplicationMode mode)
        {
            string iniPath = IniPath(workDir);
            string section = SectionPrefix + mode.Index;
            // Uses the same key choice as UpdateAppMode2File; binning and frequency are not
            // written for linear modes.
            IniParser.WritePrivateProfileString(section, mode.PGAAsFull ? "FullWell" : mode.ExistedAnalogGain ? "AnalogGain" : "PGA", mode.PGA, iniPath);
            IniParser.WritePrivateProfileString(section, "IntegrateTime", mode.IntegrateTime.ToString(), iniPath);
        }
    }

    /// <summary>An application mode as the old calibration page's combo box shows it.</summary>
    public class ModeList
    {
        public string Disp { get; set; }
        public ApplicationMode Mode { get; set; }
    }

    public class ModeListArr : ObservableCollection<ModeList>
    {
        public void AddItem(ApplicationMode mode, Enm_ProdType prodType)
        {
            // The display text is "Index. SubsetName", e.g. "2. S2" for mode 2 named S2;
            // SubsetName falls back to Subset when the ini gives no name.
            Add(new ModeList { Disp = string.Format("{0}. {1}", mode.Index, mode.SubsetName), Mode = mode });
        }
    }

    /// <summary>
    /// One acquisition mode of a static detector's application mode list. The list is XML, as the
    /// detector reports it (event 18) or as the work dir's ApplicationMode.xml keeps it:
    /// &lt;ApplicationModeList&gt;&lt;Mode&gt;&lt;Index&gt;1&lt;/Index&gt;&lt;AcqMode&gt;...&lt;/Mode&gt;...&lt;/ApplicationModeList&gt;,
    /// one child element per property.
    /// </summary>
    public class AcquisitionMode : NotifyObject
    {
        public int Index { get; set; }
        public string Activity { get; set; }
        public string AcqMode { get; set; }
        public string Subset { get; set; }
        private string _subsetName;
        public string SubsetName
        {
            // With withSubset false neither Subset nor SubsetName is set, so both read as null.
            get { return string.IsNullOrEmpty(_subsetName) ? Subset : _subsetName; }
            set { _subsetName = value; }
        }
        public int PGA { get; set; }
        public int CofPGA { get; set; }
        public int Binning { get; set; }
        public int Zoom { get; set; }
        public string ROIRange { get; set; }
        public double Freq { get; set; }
        public int SetDelayTime { get; set; }
        public int PreClrNum { get; set; }
        public int PreSampNum { get; set; }
        public int HwOffsetEn { get; set; }
        public int FluroSync { get; set; }
        public int NumberOfFramesDiscardedInSeqAcq { get; set; }
        public int IntegrationMethod { get; set; }
        public int OffsetType { get; set; }

        private string _offsetValidity;
        public string OffsetValidity
        {
            get { return _offsetValidity; }
            set { _offsetValidity = value; NotifyPropertyChanged("OffsetValidity"); }
        }
        private string _gainValidity;
        public string GainValidity
        {
            get { return _gainValidity; }
            set { _gainValidity = value; NotifyPropertyChanged("GainValidity"); }
        }
        private string _defectValidity;
        public string DefectValidity
        {
            get { return _defectValidity; }
            set { _defectValidity = value; NotifyPropertyChanged("DefectValidity"); }
        }
        private string _facGainValidity;
        public string FacGainValidity
        {
            get { return _facGainValidity; }
            set { _facGainValidity = value; NotifyPropertyChanged("FacGainValidity"); }
        }
        private string _lagValidity;
        public string LagValidity
        {
            get { return _lagValidity; }
            set { _lagValidity = value; NotifyPropertyChanged("LagValidity"); }
        }

        /// <summary>
        /// Parses the mode list. withSubset: the list names each mode's subset folder (the detector's
        /// list); an imported file carries none. Returns null for malformed XML or an empty list.
        /// </summary>
        public static List<AcquisitionMode> ParseAppModeList(string xml, bool withSubset)
        {
            // Null, empty or whitespace input returns null without writing to the log.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            List<AcquisitionMode> modes = new List<AcquisitionMode>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // Each element child of the root becomes one mode; comments and whitespace between
                // modes are skipped.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    AcquisitionMode mode = new AcquisitionMode();
                    foreach (XmlNode field in node.ChildNodes)
                    {
                        // For an imported list the file's Subset and SubsetName elements are
                        // ignored.
                        if (!withSubset && (field.Name == "Subset" || field.Name == "SubsetName"))
                        {
                            continue;
                        }
                        // The element name must match a public property name exactly, including
                        // case. Unknown elements, text nodes (named "#text") and properties
                        // without a setter are skipped.
                        var prop = typeof(AcquisitionMode).GetProperty(field.Name);
                        if (prop == null || !prop.CanWrite)
                        {
                            continue;
                        }
                        string text = field.InnerText.Trim();
                        if (prop.PropertyType == typeof(int))
                        {
                            // A non-numeric value throws here, and the catch below then discards
                            // the whole list, not only this mode.
                            prop.SetValue(mode, int.Parse(text, CultureInfo.InvariantCulture));
                        }
                        else if (prop.PropertyType == typeof(double))
                        {
                            prop.SetValue(mode, double.Parse(text, CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // String properties get the trimmed text through their setters, so the
                            // validity properties raise their change notifications.
                            prop.SetValue(mode, text);
                        }
                    }
                    modes.Add(mode);
                }
            }
            catch (Exception ex)
            {
                Log.Instance().Write("ParseAppModeList failed: {0}", ex.Message);
                return null;
            }
            // An empty list also yields null, so the result alone does not tell an empty list from
            // a failed parse.
            return modes.Count > 0 ? modes : null;
        }
    }

    /// <summary>The acquisition modes the mode editor offers, from the SDK's Enm_AcqMode list.</summary>
    public static class AcqModeInfo
    {
        public static ObservableCollection<EnumDisplayItem> LoadParam(Enm_ProdType prodType)
        {
            return SDKEnumCollector.LoadParam("Enm_AcqMode");
        }
    }
}
