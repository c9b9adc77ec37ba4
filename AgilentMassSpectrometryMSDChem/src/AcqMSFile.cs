#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

#endregion

namespace Agilent.MassSpectrometry.MSDChem
{
    /// <summary>
    /// Persistence for the .M acquisition method file
    /// </summary>
    public class AcqMSFile
    {
        /// <summary>
        /// Passed as nSize to GetPrivateProfileString, and that size includes the terminating null,
        /// so a segment name keeps at most 15 characters.
        /// </summary>
        internal const int MAXIMUM_LENGTH_OF_SIM_TIME_SEGMENT_NAME = 16;

        #region Public members

        #region Public nested classes

        /// <summary>
        /// SIM ion information class
        /// </summary>
        public class SIMIon
        {
            /// <summary>
            /// Get mass of selected ion.
            /// </summary>
            public double MZ { get { return dIonMZ; } }

            /// <summary>
            /// Get dwell time of SIM ion, provided only for backwards compatibility.
            /// </summary>
            public short Dwell { get { return i16IonDwell; } }

            /// <summary>
            /// Get SIM ion Label.
            /// </summary>
            public string Label { get { return strIonLabel; } }

            /// <summary>
            /// Get PlotThisIon.
            /// </summary>
            public bool PlotThisIon { get { return bPlotThisIon; } }

            internal SIMIon(double dIonMZ,
                            short i16IonDwell,
                            String strIonLabel,
                            bool bPlotThisIon)
            {
                this.dIonMZ = dIonMZ;
                this.i16IonDwell = i16IonDwell;
                this.strIonLabel = strIonLabel;
                this.bPlotThisIon = bPlotThisIon;
            }

            internal double dIonMZ;       // mass of selected ion
            internal short i16IonDwell;      // Group dwell time for selected ion, provided for backwards compatibility
            internal string strIonLabel;    // Ion's label
            internal bool bPlotThisIon;    // Plot or don't plot this ion
        }

        /// <summary>
        /// SIMTimeSegment class.
        /// </summary>
        public class SIMTimeSegment
        {
            const int MAX_SIM_IONS = 60;

            #region Public members

            /// <summary>
            /// Get name of this SIM time segment.
            /// </summary>
            public string Name { get { return name; } }

            /// <summary>
            /// Get Group number for this time segment.
            /// </summary>
            public ushort Group { get { return uGroup; } }

            /// <summary>
            /// Get start time (offset from injection) for this time segment.
            /// </summary>
            public double StartTime { get { return dStartTime; } }

            /// <summary>
            /// Get dwell time of time segment.
            /// </summary>
            public short GroupDwell { get { return iGroupDwell; } }

            /// <summary>
            /// Get TS mass gain constant.
            /// </summary>
            public double MassGain { get { return dMassGain; } }

            /// <summary>
            /// Get TS mass offset constant.
            /// </summary>
            public double MassOffset { get { return dMassOffset; } }

            /// <summary>
            /// Get TS Peak Width value.
            /// </summary>
            public bool Wide { get { return bWide; } }

            /// <summary>
            /// Return the number of ion records in this time segment
            /// </summary>
            public short NumberOfIons { get { return nIons; } }

            /// <summary>
            /// Return the number of ion records in this time segment that will be plotted as SIC
            /// </summary>
            public short NumberOfSingleIonChromatograms { get { return nSIC; } }

            /// <summary>
            /// Get the group's list of ions to monitor
            /// </summary>
            /// <returns></returns>
            public IEnumerable<SIMIon> GetIons()
            {
                return simIons;
            }
            #endregion

            #region Internal members and methods

            internal string name = string.Empty;   // Name of a time segment

            internal ushort uGroup;
            internal double dStartTime;
            internal short iGroupDwell;


            internal double dMassGain;
            internal double dMassOffset;
            internal bool bWide;
            internal short nIons;   // input
            internal short nSIC; // output: number of ion records that are to be plotted as SIC

            internal List<SIMIon> simIons;    // Array of SIM ions

            /// <summary>
            /// Plot index value meaning the ion is not plotted
            /// </summary>
            public static short NoEICPlot { get { return -32768; } }

            #endregion

            #region Common GCMS methods

            /// <summary>
            /// TS EMV parameter
            /// </summary>
            public double EMVParameter
            {
                get
                {
                    // The getter clamps the value too, so the result always lies in [-3000, 3000].
                    // For example, 3500 reads as 3000 and -4000 reads as -3000.
                    double d = Math.Min(m_dSIMTimeSegmentEMVParameter, 3000D);
                    d = Math.Max(d, -3000D);
                    return d;
                }

                internal set
                {
                    // The value is clamped on store as well, so the field itself never leaves
                    // [-3000, 3000].
                    double d = Math.Min(value, 3000D);
                    d = Math.Max(d, -3000D);
                    m_dSIMTimeSegmentEMVParameter = d;
                }
            }

            private double m_dSIMTimeSegmentEMVParameter = 0D;

            /// <summary>
            /// True to use EMV parameter that specified in time segment
            /// </summary>
            public bool UseTimeSegmentEMVParameter
            {
                get
                {
                    return m_bUseTimeSegmentEMVParameter;
                }
                internal set
                {
                    m_bUseTimeSegmentEMVParameter = value;
                }
            }

            private bool m_bUseTimeSegmentEMVParameter;
            #endregion
        }

        #endregion

        #region MSTimeSegment Management

        internal class SIMTimeSegmentList : List<SIMTimeSegment>
        {
            /// <summary>
            /// Overriden method to identify this object in the VS Debugger
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return "SIM Group List";
            }

            /// <summary>
            /// Add a new time segment to the list
            /// </summary>
            /// <param name="newEntry"></param>
            public void Add(SIMTimeSegment newEntry)
            {
                base.Add(newEntry);
            }
        }
        private SIMTimeSegmentList theSimGroupList;

        #endregion

        #region File Reading/Loading methods.

        /// <summary>
        /// Creates an AcqMSFile object for reading information contained in the Agilent productivity
        /// acquisition method files.  Takes one parameter representing the fully
        /// qualified path to the file to be read (ie, C:\My Documents\Method.m).
        /// </summary>
        /// <param name="strFileName"></param>
        public AcqMSFile(string strFileName)
        {
            this.theSimGroupList = new SIMTimeSegmentList();
            m_strAcqMSFileName = strFileName;
        }

        /// <summary>
        /// Reads the SIM time segment information from the acquisition
        /// method (.M) file.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(m_strAcqMSFileName))
            {
                // The existence check happens before anything is cleared, so a missing file leaves
                // a previously loaded list untouched.
                throw new FileNotFoundException(String.Format("There is no such animal as {0}", m_strAcqMSFileName));
            }

            // Each call rebuilds the segment list from the file.
            MSLoadSIMTimeSegments();
        }

        #endregion

        #region Internal, GCMS-specific load methods.

        private static readonly string m_KeyNameGeneral = "General";
        private static readonly string m_KeyNameGroupIons = "Group Ions";
        private static readonly string m_KeyNameIonsN = "Ions {0}";
        private static readonly string m_KeyNameGroupName = "Group Name";
        private static readonly string m_KeyNameStartTime = "Start Time";
        private static readonly string m_KeyNameNumberOfIons = "Number of Ions";
        private static readonly string m_KeyNameIonN = "Ion {0}";
        private static readonly string m_KeyNameIonLabelN = "IonL{0}";
        private static readonly string m_strMethodSIMTSEMVSetting = "Group EMV Setting";
        private static readonly string m_strMethodUseSIMTSEMVSetting = "Use Group EMV Setting";
        private static readonly string m_KeyNameResolution = "Resolution";
        private static readonly string m_KeyNamePlotIndexN = "Plot Index {0}";

        #region Time Segment Coding

        /// <summary>
        /// The ANSI entry point is used, so paths and values pass through the system code page.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        internal static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            int nSize,
            string lpFileName);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileIntA", CharSet = CharSet.Ansi)]
        internal static extern uint GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int lpDefault,
            string lpFileName);

        // Get profile read as double value from a section and an entry 
        // Returns true when the entry is missing and the default was used.
        private static Boolean MSGetProfileDoubleS(string strSection,
                                                 string strEntry,
                                                 string strMethodName,
                                                 out double dReturnValue,
                                                 double dDefault)
        {
            uint uiReturn;
            // Values longer than 255 characters are cut off by the API before they are parsed.
            StringBuilder sb = new StringBuilder(256);
            uiReturn = GetPrivateProfileString(strSection,
                                                   strEntry,
                                                   string.Empty,
                                                   sb,
                                                   256,
                                                   strMethodName);

            // The API returns the number of characters copied. An entry that is present but empty
            // also returns 0 and is treated as missing.
            if (uiReturn != 0)
            {
                // A value that is present but will not parse leaves 0 here and still reports the
                // entry as found.
                double.TryParse(sb.ToString(), out dReturnValue);
                return false; // false when the entry was found
            }
            else
            {
                dReturnValue = dDefault;
            }

            return true; // true when the default value was used
        }

        private void MSLoadSIMTimeSegments()
        {
            string strIonSection;
            string strThisIonKey;
            ushort i;
            int iTest;
            int nGroups;
            double dDwellTemp;
            SIMTimeSegment stSIMTimeSegment;
            // This flag is never reset between segments. After the first failure no later segment
            // or ion is added, so the list holds only the segments read before that failure.
            bool iSuccessful = true;
            short nSICs;
            StringBuilder sbGroupName = new StringBuilder(256);
            StringBuilder sbIon = new StringBuilder(256);

            // Clear out the MS SIM Group list.  Items are added later if things go well
            theSimGroupList.Clear();

            // Read number of timesegments
            nGroups = (short)GetPrivateProfileInt(m_KeyNameGeneral, m_KeyNameGroupIons, short.MinValue, m_strAcqMSFileName);
            // The profile API hands back the default as a UINT. Casting it to short turns it back
            // into -32768, so that value marks a missing "Group Ions" entry. A real count of
            // -32768 would look the same.
            if (nGroups == short.MinValue)
            {
                iSuccessful = false;
            }

            if (iSuccessful)
            {
                nSICs = 0;

                // Start iterating through the time segments
                for (i = 0; i < nGroups; i++)
                {

                    // Create a new Time Segment, but don't add it to the
                    // Method's list of time segments unless we're successful.
                    stSIMTimeSegment = new SIMTimeSegment();


                    // Sections in the file are numbered from 1 ("Ions 1"), while uGroup keeps the
                    // 0-based loop index.
                    strIonSection = String.Format(m_KeyNameIonsN, i + 1);

                    // uGroup
                    stSIMTimeSegment.uGroup = i;


                    // strGroupName;
                    GetPrivateProfileString(strIonSection, m_KeyNameGroupName,
                                            string.Empty, sbGroupName, MAXIMUM_LENGTH_OF_SIM_TIME_SEGMENT_NAME, m_strAcqMSFileName);
                    stSIMTimeSegment.name = sbGroupName.ToString();


                    // DStartTime; Double
                    if (MSGetProfileDoubleS(strIonSection, m_KeyNameStartTime,
                                                m_strAcqMSFileName, out dDwellTemp, Double.MinValue))
                    {
                        iSuccessful = false;
                    }
                    stSIMTimeSegment.dStartTime = dDwellTemp;

                    // DStopTime;      // used to be [unsigned] long, now a double
                    // This value is set by the algorithm, not the user.  Ignore.

                    // BWide;          // used to be [unsigned] long, now a bool
                    if (iSuccessful)
                    {
                        // The unchecked int conversion of the returned UINT also gives -32768 when
                        // the default was used, so the same sentinel test works without a short
                        // cast.
                        iTest = (int)GetPrivateProfileInt(strIonSection, m_KeyNameResolution,
                                                    short.MinValue, m_strAcqMSFileName);
                        if (iTest == short.MinValue)
                        {
                            iSuccessful = false;
                        }
                        else
                        {
                            // Any non-zero resolution value means wide peaks.
                            stSIMTimeSegment.bWide = ((iTest == 0) == false);
                        }
                    }

                    // GroupEMVSetting
                    if (iSuccessful)
                    {
                        double emvSetting;
                        // A missing EMV entry falls back to 0.0. Failure to read it does not
                        // reject the segment.
                        MSGetProfileDoubleS(strIonSection, m_strMethodSIMTSEMVSetting, m_strAcqMSFileName, out emvSetting, 0.0);
                        stSIMTimeSegment.EMVParameter = emvSetting;

                        StringBuilder tempTest = new StringBuilder(32);
                        GetPrivateProfileString(strIonSection, m_strMethodUseSIMTSEMVSetting, "false", tempTest, 32, m_strAcqMSFileName);
                        // A missing entry yields "false". Any other text, compared
                        // case-insensitively, turns the time segment EMV on, so "False" means off
                        // and "no" means on.
                        stSIMTimeSegment.UseTimeSegmentEMVParameter = !(String.Compare(tempTest.ToString(), "false", true) == 0);
                    }

                    // NIons;          // input
                    if (iSuccessful)
                    {
                        // A missing "Number of Ions" gives -32768. The ion loop then runs zero
                        // times and the segment is still added with an empty ion list.
                        stSIMTimeSegment.nIons = (short)GetPrivateProfileInt(strIonSection,
                                                                        m_KeyNameNumberOfIons,
                                                                        short.MinValue,
                                                                        m_strAcqMSFileName);
                    }

                    // Load the SIM ion records of this group in the order they were saved.
                    if (iSuccessful)
                    {
                        stSIMTimeSegment.simIons = new List<SIMIon>();
                        for (int j = 0; j < stSIMTimeSegment.nIons; j++)
                        {

                            // The SIM ion record will be filled in and added to the time segment one record at at time.
                            strThisIonKey = string.Format(m_KeyNameIonN, j + 1);
                            if (GetPrivateProfileString(strIonSection,
                                                        strThisIonKey,
                                                        string.Empty,
                                                        sbIon,
                                                        256,
                                                        m_strAcqMSFileName) == 0)
                            {
                                // A missing "Ion n" entry leaves sbIon with whatever the last call
                                // put there. The flag stops that text from becoming an ion.
                                iSuccessful = false;
                            }

                            string strFullIonRecord = sbIon.ToString();
                            string[] strParts = strFullIonRecord.Split(new char[1] { ',' });

                            // strParts[0] is mass.  Convert to double and store in dMSIonMZ
                            double dMSIonMZ;
                            if (strParts.Length < 1)
                            {
                                dMSIonMZ = 0;
                                iSuccessful = false;
                            }
                            else
                            {
                                double.TryParse(strParts[0], out dMSIonMZ);
                            }

                            // strParts[1] is dwell time.  Convert to short and store in sMSIonDwell
                            short sMSIonDwell;
                            // A record with no comma splits into a single part, so it fails here
                            // and the segment is dropped.
                            if (strParts.Length < 2)
                            {
                                iSuccessful = false;
                                sMSIonDwell = 0;
                            }
                            else
                            {
                                double.TryParse(strParts[1], out dDwellTemp);
                                // Dwell is parsed as a double and truncated toward zero, so "12.7"
                                // becomes 12. A value that will not parse becomes 0.
                                sMSIonDwell = (short)dDwellTemp;
                            }

                            // strIonL is the Ion's label.  Put this string in the record, get it from the ini file

                            string strIonLabel;
                            strThisIonKey = string.Format(m_KeyNameIonLabelN, j + 1);
                            GetPrivateProfileString(strIonSection,
                                                    strThisIonKey,
                                                    string.Empty,
                                                    sbIon,
                                                    256,
                                                    m_strAcqMSFileName);
                            strIonLabel = sbIon.ToString();

                            // strPlotIndex is the Ion's plot index - ions without a plot index are not plotted.
                            bool bPlotThisIon;
                            string strIonPlotIndex;
                            int strIonPlotValue;
                            strIonPlotIndex = string.Format(m_KeyNamePlotIndexN, j + 1);
                            strIonPlotValue = (short)GetPrivateProfileInt(strIonSection,
                                                            strIonPlotIndex,
                                                            SIMTimeSegment.NoEICPlot,
                                                            m_strAcqMSFileName);
                            // Only an absent plot index, which falls back to -32768, means the ion
                            // is not plotted. Any stored value, including 0, plots it.
                            bPlotThisIon = (strIonPlotValue == SIMTimeSegment.NoEICPlot) == false;

                            if (iSuccessful)
                            {
                                SIMIon ionRecord;
                                // We've got all the values - create a record and add it to the group.

                                ionRecord = new SIMIon(dMSIonMZ,
                                                          sMSIonDwell,
                                                          strIonLabel,
                                                          bPlotThisIon);

                                ((IList<SIMIon>)stSIMTimeSegment.simIons).Add(ionRecord);
                                if (bPlotThisIon)
                                {
                                    stSIMTimeSegment.nSIC++;
                                }
                            }

                        }
                    }
                    // Add the successfully read time segment to the collection
                    if (iSuccessful)
                    {
                        ((IList<SIMTimeSegment>)theSimGroupList).Add(stSIMTimeSegment);
                        nSICs++;
                    }
                }
                stSIMTimeSegment = null;
            }
        }

        #endregion
        private string m_strAcqMSFileName;

        #endregion

        public IEnumerable<SIMTimeSegment> GetSIMGroups()
        {
            return theSimGroupList;
        }

        #endregion
    }

    internal class ByteDanceUtils
    {
        internal static string PascalToCString(byte[] strIn)
        {
            StringBuilder sbStr = new StringBuilder();
            char cThisChar;
            int i;

            // The first byte holds the string length, and characters start at index 1.
            int iStrLen = strIn[0];
            int iRecLen = strIn.Length - 1;
            // The length is clamped to the bytes actually present. Example: a length byte of 10 in
            // a 6-byte array yields at most 5 characters.
            if (iStrLen > iRecLen)
            { iStrLen = iRecLen; }

            for (i = 0; i < iStrLen; i++)
            {
                // Converting a byte maps 0-255 to the same code point, so each byte becomes one
                // Latin-1 character. An embedded 0 ends the string early.
                cThisChar = Convert.ToChar(strIn[i + 1]);
                if (cThisChar == 0)
                { break; }

                sbStr.Append(cThisChar);
            }
            return sbStr.ToString();
        }

        internal static string PascalUToCString(byte[] strIn)
        {
            StringBuilder sbStr = new StringBuilder();
            char cThisChar;

            // The length is not clamped here. The array must hold at least 1 + 2*length bytes, or
            // BitConverter throws.
            int iStrLen = strIn[0];

            for (int i = 0; i < iStrLen; i++)
            {
                // Each character is two bytes starting at offset 1, read in the host's byte order.
                ushort u = BitConverter.ToUInt16(strIn, (i * 2) + 1);
                cThisChar = Convert.ToChar(u);
                if (cThisChar == 0)
                    break;

                sbStr.Append(cThisChar);
            }
            return sbStr.ToString();
        }

        internal static short Swab16(short i)
        {
            int l;
            int r;
            int hex;

            // The mask removes the sign bits that the arithmetic right shift drags in for negative
            // values. Example: 0x1234 becomes 0x3412.
            l = (i << 8) & 0xFF00;
            r = (i >> 8) & 0x00FF;
            hex = l | r;
            return (short)hex;
        }

        internal static ushort Swab16(ushort u)
        {
            uint  hex;

            // For example, 0xABCD becomes 0xCDAB. No mask is needed on the right shift because
            // ushort has no sign.
            hex = (uint)(((u << 8) & 0xFF00) | (u >> 8));

            return (ushort)hex;
        }

        internal static int Swab32(int s)
        {
            byte b1 = (byte)(s & 0x000000FF);
            byte b2 = (byte)((s & 0x0000FF00) >> 8);
            byte b3 = (byte)((s & 0x00FF0000) >> 16);
            // The long literal keeps the mask from being treated as a negative int, so the top
            // byte is extracted as 0-255.
            byte b4 = (byte)((s & 0xFF000000L) >> 24);

            // Shifting b1 left by 24 can set the sign bit. Example: 0x12345678 becomes 0x78563412,
            // and 0x000000FF becomes -16777216.
            return (b1 << 24) | (b2 << 16) | (b3 << 8) | (b4);
        }

        #region UINT32 swaps
        internal static UInt32 Swab32(UInt32 u)
        {
            byte b1 = (byte)(u & 0x000000FF);
            byte b2 = (byte)((u & 0x0000FF00) >> 8);
            byte b3 = (byte)((u & 0x00FF0000) >> 16);
            byte b4 = (byte)((u & 0xFF000000L) >> 24);

            // Every byte is widened to UInt32 before shifting, so a high byte of 0x80 or more
            // yields a large unsigned value rather than a negative int.
            UInt32 result = ((UInt32)b1 << 24)
                | ((UInt32)b2 << 16)
                | ((UInt32)b3 << 8)
                | (b4);
            return result;
        }
        #endregion // UINT32 swaps

        #region SWAPDOUBLE swaps

        internal static Double SwabDouble(byte[] bytes)
        {
            // Only the first 8 bytes of the input are read, in reverse order. The array must have
            // at least 8 bytes.
            byte[] swapBytes = new byte[sizeof(Double)];
            swapBytes[0] = bytes[7];
            swapBytes[1] = bytes[6];
            swapBytes[2] = bytes[5];
            swapBytes[3] = bytes[4];
            swapBytes[4] = bytes[3];
            swapBytes[5] = bytes[2];
            swapBytes[6] = bytes[1];
            swapBytes[7] = bytes[0];
            // BitConverter reads in host order, so on a little-endian machine this decodes a
            // big-endian double.
            return BitConverter.ToDouble(swapBytes, 0);
        }

        internal static Single SwabSingle(byte[] bytes)
        {
            // Same reversal as SwabDouble but over the first 4 bytes.
            byte[] swapBytes = new byte[sizeof(Single)];
            swapBytes[0] = bytes[3];
            swapBytes[1] = bytes[2];
            swapBytes[2] = bytes[1];
            swapBytes[3] = bytes[0];
           
            return BitConverter.ToSingle(swapBytes, 0);
        }

        #endregion // SWAPDOUBLE swaps
    }
}
