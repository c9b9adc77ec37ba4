/*
 * Reads and writes a binary mass-spectral file made of two or three headers, a run of spectral
 * records, and a directory of 12-byte entries that point at the records. Reading opens the file,
 * loads the first two headers, probes byte 298 for a third, turns the stored 1-based word offsets
 * into byte offsets, and then reaches each spectrum through its directory entry. Writing puts the
 * headers at byte 0 and appends records while collecting directory entries, the record count and
 * the retention-time bounds in memory. Close then writes the directory at the end, and Close(true)
 * first rewrites the headers with the directory offset. Header properties read the third header
 * when it is present and set both copies.
 */
using System;
using System.Collections.Generic;

namespace Agilent.MassSpectrometry.MSDChem {
	/// <summary>
	/// Agilent AMD data file object
	/// </summary>
	public class MSDChemDataMSFile : IChemStationDataFile
    {
        /// <summary>
        /// Byte position where the third header would begin: the 248-byte first header plus the
        /// 50-byte second header.
        /// </summary>
        private const long FH3_BEGINNING_BYTE_OFFSET = 298L;

        #region Constants used by abundance packing.
        /// <summary>
        /// Largest abundance that packs without clamping: 16383 shifted left by 9, the top exponent
        /// step; anything larger packs to MAXPACK.
        /// </summary>
        private const int MAXPACKABLE = 8388352;
        /// <summary>
        /// All 16 bits set: the packed value returned for abundances above MAXPACKABLE, which
        /// unpacks to 16383 &lt;&lt; 9.
        /// </summary>
        private const int MAXPACK = 65535;
        /// <summary>
        /// Upper bound for exponent 2, 16383 &lt;&lt; 6; values above it are shifted right by 9 and
        /// tagged with EXP3.
        /// </summary>
        private const int MAXEXP2 = 1048512;
        /// <summary>
        /// Upper bound for exponent 1, 16383 &lt;&lt; 3; values above it and up to MAXEXP2 are
        /// shifted right by 6 and tagged with EXP2.
        /// </summary>
        private const int MAXEXP1 = 131064;
        /// <summary>
        /// Largest mantissa, the low 14 bits, and also the largest abundance that is stored with no
        /// exponent at all.
        /// </summary>
        private const int MAXEXP0 = 16383;
        /// <summary>
        /// Both top bits set, meaning exponent 3; UnpackAbundance also uses it as the mask that
        /// extracts the exponent bits.
        /// </summary>
        private const int EXP3 = 49152;
        /// <summary>
        /// Bit 15 alone, exponent 2, meaning the mantissa was shifted right by 6 when packed.
        /// </summary>
        private const int EXP2 = 32768;
        /// <summary>
        /// Bit 14 alone, exponent 1, meaning the mantissa was shifted right by 3 when packed.
        /// </summary>
        private const int EXP1 = 16384;
        /// <summary>
        /// Size of one exponent step; UnpackAbundance subtracts it once for every 3-bit left shift
        /// it applies to the mantissa.
        /// </summary>
        private static ushort MSFHG_EXPINC = 16384;
        #endregion

        /// <summary>
        /// Path given to OpenRead or OpenWrite; FileFullPathName, FilePath and FileName are all
        /// derived from it.
        /// </summary>
        private string m_strFileName;
        private FILEHEADER1 m_FH1;
        private FILEHEADER2 m_FH2;
        /// <summary>
        /// Null when the file has no third header. Most header properties test for that, but
        /// TimeZone, AcqDateTime, the Set...Path methods, the user and hash setters,
        /// GetExtendedHeaderTime and InitRecover use it directly, so they need it to be set.
        /// </summary>
        private FILEHEADER3 m_FH3;
        /// <summary>
        /// Set only by OpenRead from the probe at byte 298; the writing paths leave it false even
        /// when they add a third header.
        /// </summary>
        private bool m_bUsesExtendedHeaderFormat;
        /// <summary>
        /// One stream serves both modes; whether m_binaryReader or m_binaryWriter is non-null
        /// decides what Close does.
        /// </summary>
        private System.IO.FileStream m_fileStream;
        private System.IO.BinaryReader m_binaryReader;
        private System.IO.BinaryWriter m_binaryWriter;
        /// <summary>
        /// Byte offset of the directory, converted in OpenRead from the header's 1-based word
        /// offset; GetDirectoryRecord1Based seeks relative to it.
        /// </summary>
        private int m_iDirOffsetInBytesZeroBased;
        /// <summary>
        /// Byte offset of the first spectral record, computed the same way; it is exposed only
        /// through SpectralRecordsOffset.
        /// </summary>
        private int m_iDataOffsetInBytesZeroBased;
        /// <summary>
        /// Directory entries collected while appending, one per spectrum in write order. The list
        /// is created on the first append and written out by WriteDirectoryRecords.
        /// </summary>
        private List<DirectoryRecord> m_Dir;
        /// <summary>
        /// Stream position saved by Snapshot, so writing resumes where the directory copy begins.
        /// </summary>
        private long snapPosition;
        /// <summary>
        /// True only during Snapshot's Close(true), so that WriteDirectoryRecords keeps m_Dir for
        /// the next snapshot or the final close.
        /// </summary>
        private bool snapping;
        /// <summary>
        /// Both bounds start at opposite extremes so the first appended spectrum sets them. As a
        /// result, time bounds copied from a guide file are overwritten by that first append.
        /// </summary>
        private double m_MinimumSpectralRetentionTime = Double.MaxValue;
        private double m_MaximumSpectralRetentionTime = Double.MinValue;
        /// <summary>
        /// Name of the file being written, remembered by Snapshot across its close and reopen.
        /// </summary>
        private string saveFileName = string.Empty;

        /// <summary>
        /// Reports the result of OpenRead's probe; it is false for objects set up for writing.
        /// </summary>
        public bool UsesExtendedHeaderFormat {
            get { return m_bUsesExtendedHeaderFormat; }
        }

        /// <summary>
        /// Creates the two standard headers with their defaults but no third header, so
        /// OpenWrite(string) then writes only 298 bytes of headers.
        /// </summary>
        public MSDChemDataMSFile() {
            m_FH1 = new FILEHEADER1();
            m_FH2 = new FILEHEADER2();
        }

        /// <summary>
        /// With true, also creates a default third header, which WriteAllHeaders then writes and
        /// the properties fill.
        /// </summary>
        public MSDChemDataMSFile(bool bUseExtendedHeader) {
            m_FH1 = new FILEHEADER1();
            m_FH2 = new FILEHEADER2();
            if (bUseExtendedHeader)
                m_FH3 = new FILEHEADER3();
        }

        /// <summary>
        /// Closing the reader also closes the stream it wraps, so the stream is closed directly
        /// only when no reader exists.
        /// </summary>
        ~MSDChemDataMSFile() {
            if (m_fileStream != null) {
                if (m_binaryReader != null) {
                    m_binaryReader.Close();
                    m_binaryReader = null;
                } else {
                    m_fileStream.Close();
                    m_fileStream = null;
                }
            }
        }

        /// <summary>
        /// Checks for the third header by reading the 32-bit value at byte 298 and comparing it
        /// with the file type words that header begins with.
        /// </summary>
        private bool Has5976ExtendedHeaderFormat() {
            // Saved here and restored in finally, so the caller's read position just past the
            // second header is unchanged whatever happens.
            long lSavedPosition = m_binaryReader.BaseStream.Position;
            try {
                m_binaryReader.BaseStream.Seek(FH3_BEGINNING_BYTE_OFFSET, System.IO.SeekOrigin.Begin);
                // FILEHEADER3 stores its words unswapped, high word 0 first and then low word 100,
                // so a little-endian read of the two gives 100 × 65536 = 6553600.
                uint uFileType = m_binaryReader.ReadUInt32();
                // extended header starts with the file type words 0 and 100
                return 6553600u == uFileType;
            } catch (System.IO.IOException) {
                // A file too short to reach past byte 298 raises EndOfStreamException, which is an
                // IOException, and so counts as having no third header.
                return false;
            } finally {
                m_binaryReader.BaseStream.Seek(lSavedPosition, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Opens the file for shared reading, loads the headers and takes the offsets from the
        /// third header when present, otherwise from the second. It then reads spectrum 1 before
        /// returning true; only an IOException on open gives false.
        /// </summary>
        public bool OpenRead(string filename) {
            try {
                m_fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            } catch (System.IO.IOException) {
                return false;
            }
            m_strFileName = filename;
            m_binaryReader = new System.IO.BinaryReader(m_fileStream);
            // The headers start at byte 0 and are read in sequence, so the reader must be
            // positioned there.
            m_binaryReader.BaseStream.Seek(0L, System.IO.SeekOrigin.Begin);
            m_FH1.Read(m_binaryReader);
            m_FH2.Read(m_binaryReader);
            // The probe runs after both standard headers are read and restores the position to
            // byte 298, which is where FILEHEADER3.Read then starts.
            m_bUsesExtendedHeaderFormat = Has5976ExtendedHeaderFormat();
            if (m_bUsesExtendedHeaderFormat) {
                m_FH3 = new FILEHEADER3();
                m_FH3.Read(m_binaryReader);
                // Offsets are kept as two 16-bit halves; joining them gives the 32-bit 1-based
                // word offset.
                m_iDirOffsetInBytesZeroBased = m_FH3.m_wLoDirOffset | (m_FH3.m_wHiDirOffset << 16);
                m_iDataOffsetInBytesZeroBased = m_FH3.m_wLoDataOffset | (m_FH3.m_wHiDataOffset << 16);
            } else {
                m_iDirOffsetInBytesZeroBased = m_FH2.m_wLoDirOffset | (m_FH2.m_wHiDirOffset << 16);
                m_iDataOffsetInBytesZeroBased = m_FH2.m_wLoDataOffset | (m_FH2.m_wHiDataOffset << 16);
            }
            // the headers hold 1-based word offsets
            m_iDirOffsetInBytesZeroBased--;
            // Doubling the decremented value turns words into bytes: a word offset of 2885 becomes
            // (2885 − 1) × 2 = 5768.
            m_iDirOffsetInBytesZeroBased += m_iDirOffsetInBytesZeroBased;
            m_iDataOffsetInBytesZeroBased--;
            m_iDataOffsetInBytesZeroBased += m_iDataOffsetInBytesZeroBased;
            double dRetentionTime;
            // Reads the first spectrum and discards it. GetDirectoryRecord1Based throws
            // IndexOutOfRangeException when the header counts zero records, so this call also
            // throws for a file with no spectra.
            GetSpectrumByIndex1Based(1, out dRetentionTime);
            return true;
        }

        /// <summary>
        /// Builds a third header for a copy of a file that had none. It fills the header from the
        /// guide file's first and second headers, stamps the current local time, and shifts the
        /// offsets past the new header.
        /// </summary>
        private void AddExtendedHeader(MSDChemDataMSFile guideFile) {
            FILEHEADER3 fh3 = new FILEHEADER3();
            // These are the same file type words that Has5976ExtendedHeaderFormat looks for.
            fh3.m_wLoFileType = 100;
            fh3.m_wHiFileType = 0;
            fh3.m_nAlsBottle = guideFile.m_FH2.m_nAlsBottle;
            fh3.m_nReplicate = guideFile.m_FH2.m_nReplicate;
            fh3.m_nSeqIndex = guideFile.m_FH2.m_nSeqIndex;
            fh3.m_wHiDataOffset = guideFile.m_FH2.m_wHiDataOffset;
            fh3.m_wHiDataRecords = guideFile.m_FH2.m_wHiDataRecords;
            fh3.m_wHiDirOffset = guideFile.m_FH2.m_wHiDirOffset;
            fh3.m_wHiEndRetTime = guideFile.m_FH2.m_wHiEndRetTime;
            fh3.m_wHiMaxSignal = guideFile.m_FH2.m_wHiMaxSignal;
            fh3.m_wHiMinSignal = guideFile.m_FH2.m_wHiMinSignal;
            fh3.m_wHiStartRetTime = guideFile.m_FH2.m_wHiStartRetTime;
            fh3.m_wLoDataOffset = guideFile.m_FH2.m_wLoDataOffset;
            fh3.m_wLoDataRecords = guideFile.m_FH2.m_wLoDataRecords;
            fh3.m_wLoDirOffset = guideFile.m_FH2.m_wLoDirOffset;
            fh3.m_wLoEndRetTime = guideFile.m_FH2.m_wLoEndRetTime;
            fh3.m_wLoMaxSignal = guideFile.m_FH2.m_wLoMaxSignal;
            fh3.m_wLoMinSignal = guideFile.m_FH2.m_wLoMinSignal;
            fh3.m_wLoStartRetTime = guideFile.m_FH2.m_wLoStartRetTime;
            fh3.m_wstrDataName = guideFile.m_FH1.m_strDataName;
            fh3.m_wstrFileString = guideFile.m_FH1.m_strFileString;
            fh3.m_wstrInlet = guideFile.m_FH1.m_strInlet;
            fh3.m_wstrInstModel = guideFile.m_FH1.m_strInstModel;
            fh3.m_wstrMethName = guideFile.m_FH1.m_strMethodFile;
            fh3.m_wstrMiscInfo = guideFile.m_FH1.m_strMiscInfo;
            fh3.m_wstrOperator = guideFile.m_FH1.m_strOperator;
            fh3.m_stDateTime = new SYSTEMTIME(DateTime.Now);
            m_FH3 = fh3;
            // Must come after the offsets are copied above, since it shifts whatever values the
            // third header holds.
            AdjustOffsetsForNewExtendedHeader();
        }

        /// <summary>
        /// Joins two 16-bit halves into one value; for example, lo 2885 with hi 0 gives 2885.
        /// </summary>
        private static uint MAKELONG(uint lo, uint hi) {
            return lo | (hi << 16);
        }

        private static ushort LOWORD(uint dword) {
            return (ushort)(dword & 0xFFFFu);
        }

        /// <summary>
        /// Returns the upper 16 bits: 750000 gives 11, and LOWORD gives 29104, since 11 × 65536 +
        /// 29104 = 750000.
        /// </summary>
        private static ushort HIWORD(uint dword) {
            return (ushort)((dword & 0xFFFF0000u) >> 16);
        }

        /// <summary>
        /// Moves the directory and data offsets forward by the third header's size in words, 5470 /
        /// 2 = 2735, and writes the results into both headers. For example, a guide data offset of
        /// word 150 (byte 298, right after the two standard headers) becomes 2885, which is byte
        /// 5768.
        /// </summary>
        private void AdjustOffsetsForNewExtendedHeader() {
            uint uDirOffset = MAKELONG(m_FH3.m_wLoDirOffset, m_FH3.m_wHiDirOffset);
            uint uNewOffset = uDirOffset + m_FH3.PersistedSizeInBytes / 2u;
            m_FH3.m_wLoDirOffset = m_FH2.m_wLoDirOffset = LOWORD(uNewOffset);
            m_FH3.m_wHiDirOffset = m_FH2.m_wHiDirOffset = HIWORD(uNewOffset);
            uNewOffset = MAKELONG(m_FH3.m_wLoDataOffset, m_FH3.m_wHiDataOffset);
            uNewOffset += m_FH3.PersistedSizeInBytes / 2u;
            m_FH3.m_wLoDataOffset = m_FH2.m_wLoDataOffset = LOWORD(uNewOffset);
            m_FH3.m_wHiDataOffset = m_FH2.m_wHiDataOffset = HIWORD(uNewOffset);
        }

        /// <summary>
        /// FileMode.CreateNew refuses an existing file; that surfaces as an IOException and a false
        /// return.
        /// </summary>
        public bool OpenWrite(string filename) {
            try {
                m_fileStream = new System.IO.FileStream(filename, System.IO.FileMode.CreateNew);
            } catch (System.IO.IOException) {
                return false;
            }
            m_strFileName = filename;
            m_binaryWriter = new System.IO.BinaryWriter(m_fileStream);
            // Leaves the stream just past the headers, which is where the first appended spectrum
            // begins.
            WriteAllHeaders();
            return true;
        }

        /// <summary>
        /// Rewrites the headers from byte 0 and leaves the stream at their end; callers that must
        /// keep their place save and restore the position around this call.
        /// </summary>
        private void WriteAllHeaders() {
            m_binaryWriter.BaseStream.Seek(0L, System.IO.SeekOrigin.Begin);
            m_FH1.Write(m_binaryWriter);
            m_FH2.Write(m_binaryWriter);
            if (m_FH3 != null)
                m_FH3.Write(m_binaryWriter);
        }

        /// <summary>
        /// Starts a new file whose headers copy the guide's, with the spectrum count reset and a
        /// third header always present, either copied from the guide or built by AddExtendedHeader.
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        public bool OpenWrite(string newFileName, MSDChemDataMSFile guideFile) {
            try {
                m_fileStream = new System.IO.FileStream(newFileName, System.IO.FileMode.Create);
            } catch (System.IO.IOException) {
                return false;
            }
            m_strFileName = newFileName;
            m_binaryWriter = new System.IO.BinaryWriter(m_fileStream);
            m_binaryWriter.BaseStream.Seek(0L, System.IO.SeekOrigin.Begin);
            m_FH1 = new FILEHEADER1(guideFile.m_FH1);
            m_FH2 = new FILEHEADER2(guideFile.m_FH2);
            // Runs before m_FH3 is assigned, so at this point only the second header's count is
            // cleared.
            NumberOfSpectra = 0;
            // The second header goes to disk here, before AddExtendedHeader may shift its offsets;
            // the shifted values reach the file only when the headers are rewritten, as
            // Close(true) does.
            m_FH1.Write(m_binaryWriter);
            m_FH2.Write(m_binaryWriter);
            if (guideFile.m_FH3 == null)
                AddExtendedHeader(guideFile);
            else
                m_FH3 = new FILEHEADER3(guideFile.m_FH3);
            // Repeated now that m_FH3 exists, so the count the third header copied from the guide
            // is cleared too.
            NumberOfSpectra = 0;
            // After this write the stream sits at byte 5768, the end of all three headers.
            m_FH3.Write(m_binaryWriter);
            return true;
        }

        /// <summary>
        /// Appends with a normal-scan record type and a zero status word.
        /// </summary>
        public void AppendSpectrum(double[] mz, double[] intensity, double retentionTimeMinutes) {
            AppendSpectrum(mz, intensity, retentionTimeMinutes, SpectralRecordType.NormalScanSpectrum, (ushort)0);
        }

        /// <summary>
        /// Writes one spectrum at the current stream position and records its directory entry,
        /// retention-time bounds and the running count. It returns without writing anything when
        /// not open for writing, when either array is null, or when the arrays differ in length.
        /// </summary>
        public void AppendSpectrum(double[] mz, double[] intensity, double retentionTimeMinutes, SpectralRecordType specType, ushort status) {
            if (m_binaryWriter == null) return;
            if (mz == null || intensity == null) return;
            if (mz.Length != intensity.Length) return;
            double dTotalIon, dBasePeakMZ, dBasePeakIntensity;
            CalculateSpectralStats(mz, intensity, out dTotalIon, out dBasePeakMZ, out dBasePeakIntensity);
            // The record's byte offset is taken before writing, because the directory entry must
            // point at the record's first word.
            long lPosition = m_binaryWriter.BaseStream.Position;
            GenerateDirectoryRecord(lPosition, retentionTimeMinutes, dTotalIon);
            WriteSpectralHeader(m_binaryWriter, mz.Length, retentionTimeMinutes, dBasePeakMZ, dBasePeakIntensity, (ushort)specType, status);
            WriteSpectralData(m_binaryWriter, mz, intensity);
            // The header bounds are updated through the properties so both header copies follow;
            // the private fields keep the full-precision values used for comparison.
            if (m_MaximumSpectralRetentionTime < retentionTimeMinutes) {
                m_MaximumSpectralRetentionTime = retentionTimeMinutes;
                MaximumRetentionTime = retentionTimeMinutes;
            }
            if (m_MinimumSpectralRetentionTime > retentionTimeMinutes) {
                m_MinimumSpectralRetentionTime = retentionTimeMinutes;
                MinimumRetentionTime = retentionTimeMinutes;
            }
            // A read-modify-write through the property, which reads the third header when present
            // and writes both headers.
            NumberOfSpectra += 1;
        }

        public void AppendSpectrum(double[] mz, float[] intensity, double retentionTimeMinutes) {
            AppendSpectrum(mz, intensity, retentionTimeMinutes, SpectralRecordType.NormalScanSpectrum, (ushort)0);
        }

        /// <summary>
        /// Appends a record that is already laid out as on disk, with byte-swapped words. It takes
        /// the time, type, total ion and base peak from fixed positions in the buffer, and writes
        /// only the number of bytes given.
        /// </summary>
        public void AppendSpectrum(byte[] smartCardDataBuffer, int i32NumberOfBytesToWrite) {
            double dRetentionTimeMinutes;
            SpectralHeader.RawBufferExtractRetentionTime(smartCardDataBuffer, out dRetentionTimeMinutes);
            SpectralRecordType srt;
            SpectralHeader.RawBufferExtractDataType(smartCardDataBuffer, out srt);
            double dTotalIon, dBasePeakMZ, dBasePeakAbund;
            // Only these six record types are accepted; any other type throws before anything is
            // written. Capture passes this check, but RawBufferExtractTotalIon returns 0 for it,
            // so its directory total ion is 0.
            if (SpectralRecordType.Capture == srt || SpectralRecordType.SIMspectrum == srt || SpectralRecordType.Rawscan == srt
                || SpectralRecordType.NormalScanSpectrum == srt || SpectralRecordType.SIMPlusScan_Scan == srt || SpectralRecordType.SIMPlusScan_SIM == srt) {
                SpectralHeader.RawBufferExtractTotalIon(smartCardDataBuffer, out dTotalIon);
                SpectralHeader.RawBufferExtractBasePeak(smartCardDataBuffer, out dBasePeakMZ, out dBasePeakAbund);
            } else {
                throw new System.IO.InvalidDataException("Unsupported Spectral Record Type for Data File Writing");
            }
            // As in the typed overload, the directory entry is built from the position before the
            // bytes are written.
            long lPosition = m_binaryWriter.BaseStream.Position;
            GenerateDirectoryRecord(lPosition, dRetentionTimeMinutes, dTotalIon);
            WriteSpectralDataRaw(m_binaryWriter, smartCardDataBuffer, i32NumberOfBytesToWrite);
            if (m_MaximumSpectralRetentionTime < dRetentionTimeMinutes) {
                m_MaximumSpectralRetentionTime = dRetentionTimeMinutes;
                MaximumRetentionTime = dRetentionTimeMinutes;
            }
            if (m_MinimumSpectralRetentionTime > dRetentionTimeMinutes) {
                m_MinimumSpectralRetentionTime = dRetentionTimeMinutes;
                MinimumRetentionTime = dRetentionTimeMinutes;
            }
            NumberOfSpectra += 1;
        }

        /// <summary>
        /// Writes the first i32NumberOfBytesToWrite bytes of the buffer unchanged.
        /// </summary>
        private void WriteSpectralDataRaw(System.IO.BinaryWriter m_binaryWriter, byte[] smartCardDataBuffer, int i32NumberOfBytesToWrite) {
            m_binaryWriter.Write(smartCardDataBuffer, 0, i32NumberOfBytesToWrite);
        }

        /// <summary>
        /// Widens the float intensities to double and delegates. A null mz is left to the double
        /// overload, which then returns without writing.
        /// </summary>
        public void AppendSpectrum(double[] mz, float[] intensity, double retentionTimeMinutes, SpectralRecordType specType, ushort status) {
            if (intensity == null) return;
            double[] dIntensity = new double[intensity.Length];
            for (int i = 0; i < dIntensity.Length; i++)
                dIntensity[i] = intensity[i];
            AppendSpectrum(mz, dIntensity, retentionTimeMinutes, specType, status);
        }

        /// <summary>
        /// Stores the record's byte offset, retention time and total ion. The byte offset is
        /// narrowed to int, and DirectoryRecord converts it to a 1-based word offset.
        /// </summary>
        private void GenerateDirectoryRecord(long fileOffsetOfSpectralRecord, double retentionTimeMinutes, double dTotalIon) {
            if (m_Dir == null)
                m_Dir = new List<DirectoryRecord>();
            int iOffset = (int)fileOffsetOfSpectralRecord;
            m_Dir.Add(new DirectoryRecord(iOffset, retentionTimeMinutes, dTotalIon));
        }

        /// <summary>
        /// A single pass sums the intensities for the total ion and keeps the first largest
        /// intensity as the base peak. For empty arrays the results are 0, 0 and −1, and −1 later
        /// packs to 0.
        /// </summary>
        private void CalculateSpectralStats(double[] mz, double[] intensity, out double dTotalIon, out double dBasePeakMZ, out double dBasePeakIntensity) {
            dTotalIon = 0.0;
            dBasePeakMZ = 0.0;
            // Starting at −1 lets a spectrum whose intensities are all zero still pick its first
            // peak as the base peak.
            dBasePeakIntensity = -1.0;
            for (int i = 0; i < mz.Length; i++) {
                double d = intensity[i];
                if (d > dBasePeakIntensity) {
                    dBasePeakIntensity = d;
                    dBasePeakMZ = mz[i];
                }
                dTotalIon = dTotalIon + intensity[i];
            }
        }

        /// <summary>
        /// Writes each peak as two byte-swapped words, m/z in twentieths and the packed abundance,
        /// walking the arrays from the last index down. The readers fill their arrays from the end,
        /// which restores the original order.
        /// </summary>
        private void WriteSpectralData(System.IO.BinaryWriter bw, double[] mz, double[] intensity) {
            // peaks are stored in descending order
            for (int i = mz.Length - 1; i >= 0; i--) {
                ushort u;
                // m/z is stored in units of 1/20: 123.4 becomes 2468 and reads back as 123.4,
                // while 123.43 rounds to 2469 and reads back as 123.45.
                ushort uMZ = (ushort)Math.Round(mz[i] * 20.0);
                u = Swab16(uMZ);
                bw.Write(u);
                // Intensity is rounded to an integer and then packed. For example, 20000 packs to
                // 18884, which unpacks to 20000, while 20001 packs to the same word.
                int iAbund = (int)Math.Round(intensity[i]);
                ushort uAbund = PackAbundance(iAbund);
                u = Swab16(uAbund);
                bw.Write(u);
            }
        }

        /// <summary>
        /// Writes the nine header words of a record: total length, two time words, remaining
        /// length, type, status, peak count, base peak m/z and base peak abundance. Each word is
        /// swapped so the file holds big-endian words.
        /// </summary>
        private void WriteSpectralHeader(System.IO.BinaryWriter bw, int nPeaks, double retentionTimeMinutes, double dBasePeakMZ, double dBasePeakIntensity, ushort dataType, ushort statusWord) {
            ushort u;
            // Time in whole milliseconds: 12.5 minutes becomes 750000, stored as high word 11
            // followed by low word 29104.
            uint uRetTime = (uint)Math.Round(retentionTimeMinutes * 60000.0);
            // The nine header words plus two per peak; for example, 100 peaks give 209.
            ushort uWords = (ushort)(nPeaks * 2 + 9);
            u = Swab16(uWords);
            bw.Write(u);
            ushort uRetTimeHi = HIWORD(uRetTime);
            u = Swab16(uRetTimeHi);
            bw.Write(u);
            ushort uRetTimeLo = LOWORD(uRetTime);
            u = Swab16(uRetTimeLo);
            bw.Write(u);
            // Length after the first three words, 2 × peaks + 6, which is uWords − 3, the same
            // value SpectralHeader.PutWordsFields sets.
            ushort uNumberWords = (ushort)(nPeaks * 2 + 6);
            u = Swab16(uNumberWords);
            bw.Write(u);
            ushort uDataType = dataType;
            u = Swab16(uDataType);
            bw.Write(u);
            ushort uStatus = statusWord;
            u = Swab16(uStatus);
            bw.Write(u);
            ushort uPeaks = (ushort)nPeaks;
            u = Swab16(uPeaks);
            bw.Write(u);
            ushort uBasePeak = (ushort)Math.Round(dBasePeakMZ * 20.0);
            u = Swab16(uBasePeak);
            bw.Write(u);
            ushort uBaseAbund = PackAbundance((int)Math.Round(dBasePeakIntensity));
            u = Swab16(uBaseAbund);
            bw.Write(u);
        }

        /// <summary>
        /// Decodes a length-prefixed byte string: byte 0 holds the length and the characters
        /// follow, each byte taken as one char. A NUL before the stated length ends the string
        /// early.
        /// </summary>
        protected static string PascalToCString(byte[] strIn) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int iLength = strIn[0];
            for (int i = 0; i < iLength; i++) {
                char c = Convert.ToChar(strIn[i + 1]);
                if (c == 0)
                    break;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Swaps the two bytes of a 16-bit value, so 0x1234 becomes 0x3412. The file stores
        /// big-endian words while BinaryReader and BinaryWriter use little-endian, so every word of
        /// the standard headers and records passes through this swap.
        /// </summary>
        protected static short Swab16(short i) {
            int x = ((i & 255) << 8) | ((i >> 8) & 255);
            return (short)x;
        }

        protected static ushort Swab16(ushort u) {
            int x = ((u & 255) << 8) | (u >> 8);
            return (ushort)x;
        }

        /// <summary>
        /// Reverses PackAbundance: the top two bits give the number of 3-bit left shifts to apply
        /// to the 14-bit mantissa. A packed 18884 has exponent bits 16384 and mantissa 2500, so one
        /// shift gives 20000.
        /// </summary>
        protected static uint UnpackAbundance(short packed) {
            // The short argument is sign-extended to int, but masking with EXP3 and MAXEXP0 keeps
            // only bits 14–15 and 0–13, so words with bit 15 set still decode to the right
            // magnitude.
            int iExponent = packed & EXP3;
            int iMantissa = packed & MAXEXP0;
            // Exponent values 16384, 32768 and 49152 take one, two and three passes, which are
            // shifts of 3, 6 and 9 bits.
            while (iExponent != 0) {
                iMantissa <<= 3;
                iExponent -= MSFHG_EXPINC;
            }
            return (uint)iMantissa;
        }

        /// <summary>
        /// Packs an abundance into 16 bits, a 14-bit mantissa plus a 2-bit exponent, dropping low
        /// bits as values grow. For example, 200000 exceeds MAXEXP1, so it becomes (200000 &gt;&gt;
        /// 6) | EXP2 = 3125 | 32768 = 35893, which unpacks to 200000. Negative input packs to 0.
        /// </summary>
        public static ushort PackAbundance(int unpacked) {
            if (unpacked < 0) return 0;
            // Values above MAXPACKABLE clamp to all bits set, which unpacks to 16383 << 9 =
            // 8388096 rather than to the input.
            if (unpacked > MAXPACKABLE) return MAXPACK;
            if (unpacked > MAXEXP2) return (ushort)((unpacked >> 9) | EXP3);
            if (unpacked > MAXEXP1) return (ushort)((unpacked >> 6) | EXP2);
            if (unpacked > MAXEXP0) return (ushort)((unpacked >> 3) | EXP1);
            return (ushort)unpacked;
        }

        /// <summary>
        /// Reverses the four bytes of a 32-bit value, so 0x12345678 becomes 0x78563412; used for
        /// directory entries and record retention times.
        /// </summary>
        protected static int Swab32(int s) {
            byte b0 = (byte)(s & 0xFF);
            byte b1 = (byte)((s & 0xFF00) >> 8);
            byte b2 = (byte)((s & 0xFF0000) >> 16);
            byte b3 = (byte)((s & 0xFF000000L) >> 24);
            return (b0 << 24) | (b1 << 16) | (b2 << 8) | b3;
        }

        /// <summary>
        /// Reads spectrum N through its directory entry: it seeks to the record, skips the length
        /// and time words, takes type, status and peak count, and returns m/z and abundance
        /// interleaved as m/z, abundance, m/z, abundance. The retention time comes from the
        /// directory, not from the record.
        /// </summary>
        public float[] GetSpectrumByIndex1Based(int iSpectrumNumber1Based, out double dRetentionTime, out ushort u16Status, out ushort u16DataType) {
            int iDataOffset, iTotalResponse;
            GetDirectoryRecord1Based(iSpectrumNumber1Based, out iDataOffset, out dRetentionTime, out iTotalResponse);
            m_fileStream.Seek(iDataOffset, System.IO.SeekOrigin.Begin);
            m_binaryReader.ReadUInt16();        // record length in words
            m_binaryReader.ReadUInt16();        // retention time, high word
            m_binaryReader.ReadUInt16();        // retention time, low word
            m_binaryReader.ReadUInt16();        // number of words
            short nDataType = Swab16(m_binaryReader.ReadInt16());
            short nStatus = Swab16(m_binaryReader.ReadInt16());
            ushort nPeaks = Swab16(m_binaryReader.ReadUInt16());
            m_binaryReader.ReadUInt16();        // base peak m/z
            m_binaryReader.ReadUInt16();        // base peak abundance
            float[] spectrum = new float[nPeaks + nPeaks];
            // The index runs down from 2 × peaks in steps of two, so the first pair read lands in
            // the last slot; with zero peaks the loop does not run and an empty array is returned.
            for (ushort i = (ushort)(nPeaks + nPeaks); i > 0; i -= 2) {
                // Dividing by 20 undoes the 1/20 scaling applied when writing.
                float fMZ = Swab16(m_binaryReader.ReadUInt16()) / 20f;
                spectrum[i - 2] = fMZ;
                uint uAbund = UnpackAbundance((short)Swab16(m_binaryReader.ReadUInt16()));
                spectrum[i - 1] = uAbund;
            }
            u16Status = (ushort)nStatus;
            u16DataType = (ushort)nDataType;
            return spectrum;
        }

        /// <summary>
        /// Reads the record at the reader's current position instead of going through the
        /// directory, and leaves the reader at the start of the next record, so repeated calls step
        /// through the records in file order.
        /// </summary>
        public float[] RecoverSpectrumByIndex1Based(int iSpectrumNumber1Based, out double dRetentionTimeMinutes) {
            m_binaryReader.ReadUInt16();        // record length in words
            // The time is read as one 32-bit value; swapping all four bytes gives the same number
            // as joining the big-endian high and low words.
            dRetentionTimeMinutes = Swab32(m_binaryReader.ReadInt32()) / 60000.0;
            m_binaryReader.ReadUInt16();        // number of words
            m_binaryReader.ReadInt16();         // data type
            m_binaryReader.ReadInt16();         // status
            ushort nPeaks = Swab16(m_binaryReader.ReadUInt16());
            m_binaryReader.ReadUInt16();        // base peak m/z
            m_binaryReader.ReadUInt16();        // base peak abundance
            float[] spectrum = new float[nPeaks + nPeaks];
            for (ushort i = (ushort)(nPeaks + nPeaks); i > 0; i -= 2) {
                float fMZ = Swab16(m_binaryReader.ReadUInt16()) / 20f;
                spectrum[i - 2] = fMZ;
                uint uAbund = UnpackAbundance((short)Swab16(m_binaryReader.ReadUInt16()));
                spectrum[i - 1] = uAbund;
            }
            return spectrum;
        }

        /// <summary>
        /// Tests one flag of the status bit set; STATUS_OK is 0, so testing for it always returns
        /// false.
        /// </summary>
        public static bool HasStatusIndicator(ushort u16Status, SpectralStatusCodes code) {
            return 0 != (u16Status & (ushort)code);
        }

        /// <summary>
        /// Performs the same read as the float overload but returns m/z and abundances in separate
        /// arrays whose length is the peak count. The arrays are filled from the end so the
        /// original write order comes back, and the data type word is skipped.
        /// </summary>
        public void GetSpectrumByIndex1Based(int iSpectrumNumber1Based, out double dRetentionTime, out ushort u16Status, out double[] dMZs, out double[] dIntensities) {
            int iDataOffset, iTotalResponse;
            GetDirectoryRecord1Based(iSpectrumNumber1Based, out iDataOffset, out dRetentionTime, out iTotalResponse);
            m_fileStream.Seek(iDataOffset, System.IO.SeekOrigin.Begin);
            m_binaryReader.ReadUInt16();        // record length in words
            m_binaryReader.ReadUInt16();        // retention time, high word
            m_binaryReader.ReadUInt16();        // retention time, low word
            m_binaryReader.ReadUInt16();        // number of words
            m_binaryReader.ReadInt16();         // data type
            short nStatus = Swab16(m_binaryReader.ReadInt16());
            ushort nPeaks = Swab16(m_binaryReader.ReadUInt16());
            m_binaryReader.ReadUInt16();        // base peak m/z
            m_binaryReader.ReadUInt16();        // base peak abundance
            dMZs = new double[nPeaks];
            dIntensities = new double[nPeaks];
            for (ushort i = nPeaks; i > 0; i--) {
                double dMZ = Swab16(m_binaryReader.ReadUInt16()) / 20.0;
                dMZs[i - 1] = dMZ;
                double dAbund = UnpackAbundance((short)Swab16(m_binaryReader.ReadUInt16()));
                dIntensities[i - 1] = dAbund;
            }
            u16Status = (ushort)nStatus;
        }

        /// <summary>
        /// Decodes a raw record buffer laid out as on disk: word 6 (byte 12) is the peak count,
        /// word 7 the base peak m/z, word 8 the packed base abundance, and peak pairs start at byte
        /// 18. It also reports the m/z range and the largest abundance found among the peaks.
        /// </summary>
        public static void GetSpectrumFromSmartcardBuffer(byte[] smartCardDataBuffer, out double dRetentionTimeMinutes, out double[] dMZs, out double[] dIntensities, out double dMinX, out double dMaxX, out double dMaxY, out double dBasePeakMZ, out double dBasePeakIntensity, out double dTIC, out SpectralRecordType spectralRecordType) {
            SpectralHeader.RawBufferExtractRetentionTime(smartCardDataBuffer, out dRetentionTimeMinutes);
            SpectralHeader.RawBufferExtractTotalIon(smartCardDataBuffer, out dTIC);
            SpectralHeader.RawBufferExtractDataType(smartCardDataBuffer, out spectralRecordType);
            ushort nPeaks = Swab16(BitConverter.ToUInt16(smartCardDataBuffer, 12));
            ushort uBasePeak = Swab16(BitConverter.ToUInt16(smartCardDataBuffer, 14));
            ushort uBaseAbund = Swab16(BitConverter.ToUInt16(smartCardDataBuffer, 16));
            uint uBasePeakAbund = UnpackAbundance((short)uBaseAbund);
            dMZs = new double[nPeaks];
            dIntensities = new double[nPeaks];
            int iByteOffset = 18;
            // Starts at the largest word so any peak lowers it; with no peaks the range comes out
            // as 3276.75 (65535 / 20) to 0.
            ushort uMinMZ = MAXPACK;
            ushort uMaxMZ = 0;
            uint uMaxAbund = 0u;
            for (ushort i = nPeaks; i > 0; i--) {
                ushort uMZ = Swab16(BitConverter.ToUInt16(smartCardDataBuffer, iByteOffset));
                iByteOffset += 2;
                if (uMZ > uMaxMZ) uMaxMZ = uMZ;
                if (uMZ < uMinMZ) uMinMZ = uMZ;
                dMZs[i - 1] = uMZ / 20.0;
                uint uAbund = UnpackAbundance((short)Swab16(BitConverter.ToUInt16(smartCardDataBuffer, iByteOffset)));
                iByteOffset += 2;
                // Returned as dMaxY; it is computed here from the peaks, separately from the
                // header's base peak returned below.
                if (uAbund > uMaxAbund) uMaxAbund = uAbund;
                dIntensities[i - 1] = uAbund;
            }
            dMinX = uMinMZ / 20.0;
            dMaxX = uMaxMZ / 20.0;
            dMaxY = uMaxAbund;
            dBasePeakMZ = uBasePeak / 20.0;
            dBasePeakIntensity = uBasePeakAbund;
        }

        /// <summary>
        /// Convenience overload that discards the status and type words.
        /// </summary>
        public float[] GetSpectrumByIndex1Based(int iSpectrumNumber1Based, out double dRetentionTime) {
            ushort u16Status, u16DataType;
            return GetSpectrumByIndex1Based(iSpectrumNumber1Based, out dRetentionTime, out u16Status, out u16DataType);
        }

        public float[] GetSpectrumByIndex1Based(int iSpectrumNumber1Based, out double dRetentionTime, out ushort u16DataType) {
            ushort u16Status;
            return GetSpectrumByIndex1Based(iSpectrumNumber1Based, out dRetentionTime, out u16Status, out u16DataType);
        }

        /// <summary>
        /// Reads only as far as the type word of the record that the directory entry points to.
        /// </summary>
        public SpectralRecordType GetSpectrumDataTypeByIndex1Based(int iSpectrumNumber1Based) {
            int iDataOffset, iTotalResponse;
            double dRetentionTime;
            GetDirectoryRecord1Based(iSpectrumNumber1Based, out iDataOffset, out dRetentionTime, out iTotalResponse);
            m_fileStream.Seek(iDataOffset, System.IO.SeekOrigin.Begin);
            m_binaryReader.ReadUInt16();        // record length in words
            m_binaryReader.ReadUInt16();        // retention time, high word
            m_binaryReader.ReadUInt16();        // retention time, low word
            m_binaryReader.ReadUInt16();        // number of words
            short nDataType = Swab16(m_binaryReader.ReadInt16());
            return (SpectralRecordType)nDataType;
        }

        /// <summary>
        /// Looks up entry N of the directory. Each entry is 12 bytes holding three big-endian
        /// 32-bit values: the record offset as a 1-based word offset, the retention time in
        /// milliseconds, and the total ion. Entry 3, for example, starts 24 bytes past the
        /// directory offset.
        /// </summary>
        public void GetDirectoryRecord1Based(int iIndexOneBased, out int iDataOffsetInBytesZeroBased, out double dRetentionTimeMinutes, out int iTotalResponse) {
            // The count comes from the second header only, whichever header OpenRead used for the
            // offsets; indices outside 1 to count throw IndexOutOfRangeException.
            int nRecords = (m_FH2.m_wHiDataRecords << 16) | m_FH2.m_wLoDataRecords;
            if (1 > iIndexOneBased || iIndexOneBased > nRecords)
                throw new IndexOutOfRangeException("no such directory record in this file");
            m_fileStream.Seek(m_iDirOffsetInBytesZeroBased + (iIndexOneBased - 1) * 12, System.IO.SeekOrigin.Begin);
            iDataOffsetInBytesZeroBased = Swab32(m_binaryReader.ReadInt32());
            iDataOffsetInBytesZeroBased = iDataOffsetInBytesZeroBased - 1;
            // The same word-to-byte conversion as in OpenRead: word 2885 becomes byte 5768.
            iDataOffsetInBytesZeroBased = iDataOffsetInBytesZeroBased + iDataOffsetInBytesZeroBased;
            // Milliseconds to minutes: 750000 becomes 12.5.
            dRetentionTimeMinutes = Swab32(m_binaryReader.ReadInt32()) / 60000.0;
            iTotalResponse = Swab32(m_binaryReader.ReadInt32());
        }

        /// <summary>
        /// In read mode, closes the reader and the stream. In write mode, first writes the
        /// collected directory at the current stream position, which must be right after the last
        /// record, then closes. The headers are not rewritten here, so the directory offset on disk
        /// stays as it was unless Close(true) set it first.
        /// </summary>
        public void Close() {
            if (m_binaryReader != null) {
                m_binaryReader.Close();
                if (m_fileStream != null) {
                    m_fileStream.Close();
                    m_fileStream = null;
                }
            } else if (m_binaryWriter != null) {
                WriteDirectoryRecords(m_binaryWriter);
                m_binaryWriter.Close();
                if (m_fileStream != null) {
                    m_fileStream.Close();
                    m_fileStream = null;
                }
            }
        }

        /// <summary>
        /// With true in write mode, sets the directory offset to the current position, where
        /// Close() will write the directory. It then rewrites all headers from byte 0 with that
        /// offset, the counts and the time bounds, and returns to that position before closing.
        /// </summary>
        public void Close(bool updateHeader) {
            if (m_binaryWriter != null && updateHeader) {
                long lPosition = m_binaryWriter.BaseStream.Position;
                EstablishDirectoryOffset((int)lPosition);
                WriteAllHeaders();
                // Restoring the position matters because WriteAllHeaders leaves the stream at the
                // end of the headers, while the directory must go after the last record.
                m_binaryWriter.BaseStream.Position = lPosition;
            }
            Close();
        }

        /// <summary>
        /// Copies the file written so far to another name without ending the write. It closes with
        /// headers and directory written, copies the closed file, reopens the original for writing
        /// and moves back to where the directory starts, so the next spectra overwrite it. m_Dir
        /// survives because snapping is set during the close.
        /// </summary>
        public void Snapshot(string snapshotFileName) {
            if (m_binaryWriter != null) {
                saveFileName = m_fileStream.Name;
                snapPosition = m_binaryWriter.BaseStream.Position;
                snapping = true;
                Close(true);
                snapping = false;
                // An existing target is deleted first because File.Copy without overwrite fails on
                // it; if the delete throws IOException, the method returns before copying and
                // reopening.
                if (System.IO.File.Exists(snapshotFileName)) {
                    try {
                        System.IO.File.Delete(snapshotFileName);
                    } catch (System.IO.IOException) {
                        return;
                    }
                }
                System.IO.File.Copy(saveFileName, snapshotFileName);
                try {
                    // FileMode.Open keeps the contents written so far, including the directory,
                    // which later appends and the final Close overwrite from snapPosition onward.
                    m_fileStream = new System.IO.FileStream(saveFileName, System.IO.FileMode.Open, System.IO.FileAccess.Write);
                } catch (System.IO.IOException) {
                    return;
                }
                m_binaryWriter = new System.IO.BinaryWriter(m_fileStream);
                m_binaryWriter.BaseStream.Position = snapPosition;
            }
        }

        /// <summary>
        /// Converts a byte position to a 1-based word offset, splits it into halves, and stores it
        /// in both headers: byte 200000 becomes word 100001, giving high 1 and low 34465.
        /// </summary>
        private void EstablishDirectoryOffset(int i32FilePositionInBytes) {
            int iOffsetInWords1Based = i32FilePositionInBytes / 2 + 1;
            ushort uLo = (ushort)(iOffsetInWords1Based % 65536);
            ushort uHi = (ushort)(iOffsetInWords1Based / 65536);
            m_FH2.m_wLoDirOffset = uLo;
            m_FH2.m_wHiDirOffset = uHi;
            if (m_FH3 != null) {
                m_FH3.m_wLoDirOffset = uLo;
                m_FH3.m_wHiDirOffset = uHi;
            }
        }

        /// <summary>
        /// Writes each collected entry, 12 bytes apiece, at the current position. Outside a
        /// snapshot the list is then discarded, so a later Close writes no directory.
        /// </summary>
        private void WriteDirectoryRecords(System.IO.BinaryWriter bw) {
            if (m_Dir == null) return;
            for (int i = 0; i < m_Dir.Count; i++)
                m_Dir[i].Write(bw);
            if (!snapping) {
                m_Dir.Clear();
                m_Dir = null;
            }
        }

        /// <summary>
        /// Header text properties read the third header when it exists and the first otherwise, and
        /// set both. Values set on the first header are cut to its Pascal field sizes only when
        /// written.
        /// </summary>
        public string DataName {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrDataName.Trim();
                return m_FH1.m_strDataName.Trim();
            }
            set {
                m_FH1.m_strDataName = value;
                if (m_FH3 != null) m_FH3.m_wstrDataName = value;
            }
        }

        public string Operator {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrOperator.Trim();
                return m_FH1.m_strOperator.Trim();
            }
            set {
                m_FH1.m_strOperator = value;
                if (m_FH3 != null) m_FH3.m_wstrOperator = value;
            }
        }

        public string MiscInfo {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrMiscInfo.Trim();
                return m_FH1.m_strMiscInfo.Trim();
            }
            set {
                m_FH1.m_strMiscInfo = value;
                if (m_FH3 != null) m_FH3.m_wstrMiscInfo = value;
            }
        }

        /// <summary>
        /// The record count is stored in two 16-bit halves; for example, 70000 is stored as high 1
        /// and low 4464.
        /// </summary>
        public int NumberOfSpectra {
            get {
                if (m_FH3 != null) return m_FH3.m_wLoDataRecords + 65536 * m_FH3.m_wHiDataRecords;
                return m_FH2.m_wLoDataRecords + 65536 * m_FH2.m_wHiDataRecords;
            }
            set {
                ushort uLo = (ushort)(value % 65536);
                ushort uHi = (ushort)(value / 65536);
                m_FH2.m_wLoDataRecords = uLo;
                m_FH2.m_wHiDataRecords = uHi;
                if (m_FH3 != null) {
                    m_FH3.m_wLoDataRecords = uLo;
                    m_FH3.m_wHiDataRecords = uHi;
                }
            }
        }

        /// <summary>
        /// Latest retention time in minutes, read from the header's end-time words. The setter
        /// rounds to milliseconds and splits them, so 12.5 becomes 750000, stored as high 11 and
        /// low 29104.
        /// </summary>
        public double MaximumRetentionTime {
            get {
                int iMsec = (m_FH3 == null)
                    ? m_FH2.m_wLoEndRetTime + 65536 * m_FH2.m_wHiEndRetTime
                    : m_FH3.m_wLoEndRetTime + 65536 * m_FH3.m_wHiEndRetTime;
                return iMsec / 60000.0;
            }
            set {
                int iMsec = (int)Math.Round(value * 60000.0);
                ushort uLo = (ushort)(iMsec % 65536);
                ushort uHi = (ushort)(iMsec / 65536);
                m_FH2.m_wLoEndRetTime = uLo;
                m_FH2.m_wHiEndRetTime = uHi;
                if (m_FH3 != null) {
                    m_FH3.m_wLoEndRetTime = uLo;
                    m_FH3.m_wHiEndRetTime = uHi;
                }
            }
        }

        /// <summary>
        /// Earliest retention time, stored the same way in the start-time words.
        /// </summary>
        public double MinimumRetentionTime {
            get {
                int iMsec = (m_FH3 == null)
                    ? m_FH2.m_wLoStartRetTime + 65536 * m_FH2.m_wHiStartRetTime
                    : m_FH3.m_wLoStartRetTime + 65536 * m_FH3.m_wHiStartRetTime;
                return iMsec / 60000.0;
            }
            set {
                int iMsec = (int)Math.Round(value * 60000.0);
                ushort uLo = (ushort)(iMsec % 65536);
                ushort uHi = (ushort)(iMsec / 65536);
                m_FH2.m_wLoStartRetTime = uLo;
                m_FH2.m_wHiStartRetTime = uHi;
                if (m_FH3 != null) {
                    m_FH3.m_wLoStartRetTime = uLo;
                    m_FH3.m_wHiStartRetTime = uHi;
                }
            }
        }

        public string FileFullPathName {
            get { return m_strFileName; }
        }

        /// <summary>
        /// Full path with the file name cut off, so the trailing directory separator is kept.
        /// </summary>
        public string FilePath {
            get {
                string strFullPath = System.IO.Path.GetFullPath(m_strFileName);
                string strFileName = System.IO.Path.GetFileName(m_strFileName);
                return strFullPath.Remove(strFullPath.Length - strFileName.Length);
            }
        }

        public string FileName {
            get { return System.IO.Path.GetFileName(m_strFileName); }
        }

        /// <summary>
        /// Unlike DataName, this value is not trimmed; the first header's Pascal field keeps at
        /// most 9 characters of it when written.
        /// </summary>
        public string InstName {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrInstModel;
                return m_FH1.m_strInstModel;
            }
            set {
                m_FH1.m_strInstModel = value;
                if (m_FH3 != null) m_FH3.m_wstrInstModel = value;
            }
        }

        /// <summary>
        /// Exposed as text. The setter parses with short.TryParse, so text that is not a 16-bit
        /// number stores 0.
        /// </summary>
        public string ALSBottle {
            get {
                return ((m_FH3 == null) ? m_FH2.m_nAlsBottle : m_FH3.m_nAlsBottle).ToString();
            }
            set {
                short nBottle;
                short.TryParse(value, out nBottle);
                m_FH2.m_nAlsBottle = nBottle;
                if (m_FH3 != null) m_FH3.m_nAlsBottle = nBottle;
            }
        }

        public short Replicate {
            get {
                return (m_FH3 == null) ? m_FH2.m_nReplicate : m_FH3.m_nReplicate;
            }
            set {
                m_FH2.m_nReplicate = value;
                if (m_FH3 != null) m_FH3.m_nReplicate = value;
            }
        }

        public short SequenceIndex {
            get {
                return (m_FH3 == null) ? m_FH2.m_nSeqIndex : m_FH3.m_nSeqIndex;
            }
            set {
                m_FH2.m_nSeqIndex = value;
                if (m_FH3 != null) m_FH3.m_nSeqIndex = value;
            }
        }

        public string AcquisitionMethod {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrMethName;
                return m_FH1.m_strMethodFile;
            }
            set {
                m_FH1.m_strMethodFile = value;
                if (m_FH3 != null) m_FH3.m_wstrMethName = value;
            }
        }

        public string Inlet {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrInlet;
                return m_FH1.m_strInlet;
            }
            set {
                m_FH1.m_strInlet = value;
                if (m_FH3 != null) m_FH3.m_wstrInlet = value;
            }
        }

        /// <summary>
        /// Read from the second header only, while the setter writes both headers.
        /// </summary>
        public int MaximumSignal {
            get { return (m_FH2.m_wHiMaxSignal << 16) | m_FH2.m_wLoMaxSignal; }
            set {
                ushort uLo = (ushort)(value % 65536);
                ushort uHi = (ushort)(value / 65536);
                m_FH2.m_wLoMaxSignal = uLo;
                m_FH2.m_wHiMaxSignal = uHi;
                if (m_FH3 != null) {
                    m_FH3.m_wLoMaxSignal = uLo;
                    m_FH3.m_wHiMaxSignal = uHi;
                }
            }
        }

        public int MinimumSignal {
            get { return (m_FH2.m_wHiMinSignal << 16) | m_FH2.m_wLoMinSignal; }
            set {
                ushort uLo = (ushort)(value % 65536);
                ushort uHi = (ushort)(value / 65536);
                m_FH2.m_wLoMinSignal = uLo;
                m_FH2.m_wHiMinSignal = uHi;
                if (m_FH3 != null) {
                    m_FH3.m_wLoMinSignal = uLo;
                    m_FH3.m_wHiMinSignal = uHi;
                }
            }
        }

        /// <summary>
        /// Only the third header has this field: reads return 0 and writes are dropped when that
        /// header is absent.
        /// </summary>
        public int BasePeakOffset {
            get {
                if (m_FH3 == null) return 0;
                return (m_FH3.m_wHiBasePeakOffset << 16) | m_FH3.m_wLoBasePeakOffset;
            }
            set {
                ushort uLo = (ushort)(value % 65536);
                ushort uHi = (ushort)(value / 65536);
                if (m_FH3 != null) {
                    m_FH3.m_wLoBasePeakOffset = uLo;
                    m_FH3.m_wHiBasePeakOffset = uHi;
                }
            }
        }

        /// <summary>
        /// With a third header, read from that header's own field; otherwise from the first header,
        /// whose Read sets the barcodes to empty because on disk they are merged into the data name
        /// and misc info fields.
        /// </summary>
        public string ExpectedBarcode {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrExpBarCode;
                return m_FH1.m_strExpectedBarCode;
            }
            set {
                m_FH1.m_strExpectedBarCode = value;
                if (m_FH3 != null) m_FH3.m_wstrExpBarCode = value;
            }
        }

        public string ActualBarcode {
            get {
                if (m_FH3 != null) return m_FH3.m_wstrActBarCode;
                return m_FH1.m_strActualBarCode;
            }
            set {
                m_FH1.m_strActualBarCode = value;
                if (m_FH3 != null) m_FH3.m_wstrActBarCode = value;
            }
        }

        /// <summary>
        /// Collects retention time and total ion from the directory for records inside a time
        /// window. Equal bounds mean no window, i.e. 0 to uint.MaxValue milliseconds; bounds of 2.0
        /// and 5.0 minutes become 120000 and 300000 ms.
        /// </summary>
        public void GetTotalIonByTime(double dTimeRangeLowMin, double dTimeRangeHighMin, out List<double> times, out List<double> intensities) {
            uint[] timeRangeMsec = new uint[2];
            uint nSpectra = (uint)NumberOfSpectra;
            if (dTimeRangeLowMin == dTimeRangeHighMin) {
                timeRangeMsec[0] = 0u;
                timeRangeMsec[1] = uint.MaxValue;
            } else {
                timeRangeMsec[0] = (uint)Math.Round(dTimeRangeLowMin * 60000.0);
                timeRangeMsec[1] = (uint)Math.Round(dTimeRangeHighMin * 60000.0);
            }
            times = new List<double>((int)nSpectra);
            intensities = new List<double>((int)nSpectra);
            // Walks the entries in directory order and returns at the first one past the upper
            // bound, so the window is only right when directory times ascend, as they do when
            // spectra are appended in time order.
            for (uint i = 1u; i <= nSpectra; i++) {
                double dRetentionTimeMinutes;
                int iDataOffset, iTotalResponse;
                GetDirectoryRecord1Based((int)i, out iDataOffset, out dRetentionTimeMinutes, out iTotalResponse);
                double dRetentionTimeMsec = dRetentionTimeMinutes * 60000.0;
                if (!(dRetentionTimeMsec < timeRangeMsec[0])) {
                    if (dRetentionTimeMsec > timeRangeMsec[1])
                        return;
                    times.Add(dRetentionTimeMinutes);
                    intensities.Add(iTotalResponse);
                }
            }
        }

        /// <summary>
        /// Builds a DateTime marked as UTC from the third header's stored fields, so a third header
        /// is required.
        /// </summary>
        public DateTime GetExtendedHeaderTime() {
            return new DateTime(m_FH3.m_stDateTime.wYear, m_FH3.m_stDateTime.wMonth, m_FH3.m_stDateTime.wDay,
                                m_FH3.m_stDateTime.wHour, m_FH3.m_stDateTime.wMinute, m_FH3.m_stDateTime.wSecond, DateTimeKind.Utc);
        }

        public string GetStandardHeaderTime() {
            return m_FH1.m_strDateTime;
        }

        /// <summary>
        /// Whole hours from GMT. The setter accepts −12 to 12 and throws ArgumentException
        /// otherwise; both getter and setter need a third header.
        /// </summary>
        public int TimeZone {
            get { return m_FH3.m_iTimeZone; }
            set {
                if (Math.Abs(value) > 12)
                    throw new ArgumentException();
                m_FH3.m_iTimeZone = value;
            }
        }

        /// <summary>
        /// Sets the text timestamp in the first header and the structured time in the third. The
        /// text is formatted with the invariant culture as day, abbreviated month, two-digit year,
        /// two spaces, 12-hour time and a lowercase am/pm.
        /// </summary>
        public DateTime AcqDateTime {
            set {
                string strDateTime = value.ToString("dd MMM yy  hh:mm ", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                                   + value.ToString("tt", System.Globalization.DateTimeFormatInfo.InvariantInfo).ToLower();
                m_FH1.m_strDateTime = strDateTime;
                m_FH3.m_stDateTime = new SYSTEMTIME(value);
            }
        }

        /// <summary>
        /// The third header keeps the path and name apart, while the first gets the joined path,
        /// cut to 19 characters when written.
        /// </summary>
        public void SetMethodPath(string methodPath, string methodFileName) {
            m_FH3.m_wstrMethPath = methodPath;
            m_FH3.m_wstrMethName = methodFileName;
            m_FH1.m_strMethodFile = System.IO.Path.Combine(methodPath, methodFileName);
        }

        public void SetDataFilePath(string dataFilePath, string dataFileName) {
            m_FH3.m_wstrDataFilePath = dataFilePath;
            m_FH3.m_wstrDataFileName = dataFileName;
        }

        public void SetTuneFilePath(string tuneFilePath, string tuneFileName) {
            m_FH3.m_wstrTuneFilePath = tuneFilePath;
            m_FH3.m_wstrTuneFileName = tuneFileName;
        }

        public int LanguageID {
            set { m_FH3.m_dwLanguageID = (uint)value; }
        }

        public string ComputerName {
            set { m_FH3.m_wstrComputerName = value; }
        }

        public string UserAccountName {
            set { m_FH3.m_wstrUserAcctName = value; }
        }

        public string UserName {
            set { m_FH3.m_wstrUserName = value; }
        }

        public string HashForAcquisition {
            set { m_FH3.m_wstrHashAcq = value; }
        }

        public string HashForTune {
            set { m_FH3.m_wstrHashTune = value; }
        }

        public string HashExtra1 {
            set { m_FH3.m_wstrHashExtra1 = value; }
        }

        public string HashExtra2 {
            set { m_FH3.m_wstrHashExtra2 = value; }
        }

        public int SpectralRecordsOffset {
            get {
                return m_iDataOffsetInBytesZeroBased;
            }
        }

        /// <summary>
        /// Moves the write position back to the end of all three headers, 248 + 50 + 5470 = 5768
        /// bytes, when it lies beyond that point, so records are rewritten from the start of the
        /// data area. Needs a third header.
        /// </summary>
        public void InitRecover() {
            uint uHeadersSize = m_FH1.PersistedSizeInBytes + m_FH2.PersistedSizeInBytes + m_FH3.PersistedSizeInBytes;
            if (m_binaryWriter != null) {
                long lPosition = m_binaryWriter.BaseStream.Position;
                if (lPosition > uHeadersSize)
                    m_binaryWriter.BaseStream.Seek(uHeadersSize, System.IO.SeekOrigin.Begin);
            }
        }

        public string InstrumentName {
            get { return InstName; }
        }

        /// <summary>
        /// First header: nine Pascal strings in fixed fields of 4, 20, 62, 62, 30, 30, 10, 10 and
        /// 20 bytes, 248 bytes in all; the barcode and filter values have no fields of their own.
        /// </summary>
        internal class FILEHEADER1
        {
            #region Constants used by serialization code.
            private const int FILENUMBERLEN = 4;
            private const int FILESTRINGLEN = 20;
            private const int DATANAMELEN = 62;
            private const int MISCINFOLEN = 62;
            private const int OPERATORLEN = 30;
            private const int DATETIMELEN = 30;
            private const int INSTMODELLEN = 10;
            private const int INLETLEN = 10;
            private const int METHODFILELEN = 20;
            private const int BARCODELEN = 16;
            private const int FILTERLEN = 10;
            #endregion
            internal string m_strFileNumber;
            internal string m_strFileString;
            internal string m_strDataName;
            internal string m_strMiscInfo;
            internal string m_strOperator;
            internal string m_strDateTime;
            internal string m_strInstModel;
            internal string m_strInlet;
            internal string m_strMethodFile;
            internal string m_strExpectedBarCode;
            internal string m_strActualBarCode;
            internal string m_strFilter;
            internal FILEHEADER1() {
                // 'GC/MS Data File  Version 2'
                m_strFileNumber = "2";
                m_strFileString = "GC / MS Data File";
            }
            internal FILEHEADER1(FILEHEADER1 other) {
                this.m_strFileNumber = other.m_strFileNumber;
                this.m_strFileString = other.m_strFileString;
                this.m_strDataName = other.m_strDataName;
                this.m_strMiscInfo = other.m_strMiscInfo;
                this.m_strOperator = other.m_strOperator;
                this.m_strDateTime = other.m_strDateTime;
                this.m_strInstModel = other.m_strInstModel;
                this.m_strInlet = other.m_strInlet;
                this.m_strMethodFile = other.m_strMethodFile;
                this.m_strExpectedBarCode = other.m_strExpectedBarCode;
                this.m_strActualBarCode = other.m_strActualBarCode;
                this.m_strFilter = other.m_strFilter;
            }
            internal void Write(System.IO.BinaryWriter bw, int iOffset) {
                bw.BaseStream.Seek(iOffset, System.IO.SeekOrigin.Begin);
                Write(bw);
            }
            /// <summary>
            /// Writes the fields in on-disk order. When a barcode is set, it is padded or cut to 16
            /// characters and placed before the data name or misc info in the same field: barcode
            /// AB12 gives AB12, 12 spaces and then the name, all cut to 61 characters.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                WriteSingleBytePascalString(bw, m_strFileNumber, FILENUMBERLEN);
                WriteSingleBytePascalString(bw, m_strFileString, FILESTRINGLEN);
                if (String.IsNullOrEmpty(m_strExpectedBarCode))
                    WriteSingleBytePascalString(bw, m_strDataName, DATANAMELEN);
                else {
                    String strTempString = m_strExpectedBarCode;
                    if (BARCODELEN < strTempString.Length)
                        strTempString = strTempString.Substring(0, BARCODELEN);
                    strTempString = strTempString.PadRight(BARCODELEN);
                    strTempString += m_strDataName;
                    WriteSingleBytePascalString(bw, strTempString, DATANAMELEN);
                }
                if (String.IsNullOrEmpty(m_strActualBarCode))
                    WriteSingleBytePascalString(bw, m_strMiscInfo, MISCINFOLEN);
                else {
                    String strTempString = m_strActualBarCode;
                    if (BARCODELEN < strTempString.Length)
                        strTempString = strTempString.Substring(0, BARCODELEN);
                    strTempString = strTempString.PadRight(BARCODELEN);
                    strTempString += m_strMiscInfo;
                    WriteSingleBytePascalString(bw, strTempString, MISCINFOLEN);
                }
                WriteSingleBytePascalString(bw, m_strOperator, OPERATORLEN);
                WriteSingleBytePascalString(bw, m_strDateTime, DATETIMELEN);
                WriteSingleBytePascalString(bw, m_strInstModel, INSTMODELLEN);
                WriteSingleBytePascalString(bw, m_strInlet, INLETLEN);
                WriteSingleBytePascalString(bw, m_strMethodFile, METHODFILELEN);
            }
            /// <summary>
            /// Writes a length byte, the characters as single bytes, and zero padding, so exactly
            /// iTotalNumFieldBytes bytes go out whatever the input. Null or empty input writes
            /// length 0 and all zeros, and characters above 255 keep only their low byte.
            /// </summary>
            private void WriteSingleBytePascalString(System.IO.BinaryWriter bw, String strInput, byte iTotalNumFieldBytes) {
                if (0 >= iTotalNumFieldBytes) return;
                int iLimit;
                // must handle null input strings
                int iActualStringLength = (String.IsNullOrEmpty(strInput)) ? 0 : strInput.Length;
                // restrict strings to be within the specified length
                // example A 10-byte pascal string can contain 9 characters. A 20-byte
                // pascal string can contain 19 characters.
                if (iActualStringLength >= iTotalNumFieldBytes)
                    iActualStringLength = iTotalNumFieldBytes - 1;
                if (0 > iActualStringLength) return;
                byte b = (byte)iActualStringLength;
                bw.Write(b);   // the big data chunk format says no endianness applies to Pascal strings
                for (iLimit = 0; iLimit < iActualStringLength; iLimit++) {
                    b = (byte)strInput[iLimit];
                    bw.Write(b); // ASCII == unicode, for first 128 chars
                }
                b = 0;
                for (; iLimit < iTotalNumFieldBytes - 1; iLimit++) bw.Write(b);
            }
            /// <summary>
            /// Reads the nine fixed fields in write order. The barcodes and filter come back empty,
            /// so a barcode that was written into the data name stays part of it.
            /// </summary>
            internal void Read(System.IO.BinaryReader m_binaryReader) {
                byte[] bytes; // scratch buffer for reading in the block of chars
                // NOTE: a null char is NOT found at the end of the string -- instead the next string begins there.
                bytes = m_binaryReader.ReadBytes(FILENUMBERLEN);
                m_strFileNumber = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(FILESTRINGLEN);
                m_strFileString = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(DATANAMELEN);
                m_strDataName = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(MISCINFOLEN);
                m_strMiscInfo = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(OPERATORLEN);
                m_strOperator = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(DATETIMELEN);
                m_strDateTime = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(INSTMODELLEN);
                m_strInstModel = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(INLETLEN);
                m_strInlet = PascalToCString(bytes);
                bytes = m_binaryReader.ReadBytes(METHODFILELEN);
                m_strMethodFile = PascalToCString(bytes);
                m_strActualBarCode = string.Empty;
                m_strExpectedBarCode = string.Empty;
                m_strFilter = string.Empty;
            }
            internal void Read(System.IO.BinaryReader br, int iOffset) {
                br.BaseStream.Seek(iOffset, System.IO.SeekOrigin.Begin);
                Read(br);
            }
            internal uint PersistedSizeInBytes {
                get {
                    return 248;
                }
            }
        };
	
        /// <summary>
        /// Second header: 25 big-endian words, 50 bytes, holding the file type, sequence data,
        /// offsets as 1-based word offsets in high/low halves, the record count, time bounds and
        /// signal bounds. The field order in Read and Write is the file layout.
        /// </summary>
        internal class FILEHEADER2
        {
            private const int STD_DIRID = 1;       // Standard DIRID
            // The following fields are used for all file types.
            internal ushort m_wHiFileType;             // Hi part of file type
            internal ushort m_wLoFileType;             // Lo part of file type
            internal short m_nSeqIndex;                // Sequence Table line index
            internal short m_nAlsBottle;               // autosampler bottle position
            internal short m_nReplicate;               // replicate number
            internal short m_nDirEntryType;            // optional field
            internal ushort m_wHiDirOffset;            // Hi part of directory offset
            internal ushort m_wLoDirOffset;            // Lo part of directory offset
            internal ushort m_wHiDataOffset;           // Hi part of data offset
            internal ushort m_wLoDataOffset;           // Lo part of data offset
            internal ushort m_wHiRunTableOffset;       // Hi part of run table offset
            internal ushort m_wLoRunTableOffset;       // Lo part of run table offset
            internal ushort m_wHiNormOffset;           // Hi part of norm offset
            internal ushort m_wLoNormOffset;           // Lo part of norm offset
            internal short m_nExtraRecords;            // number of extra 256 byte records
            internal ushort m_wHiDataRecords;          // Hi part of data records
            internal ushort m_wLoDataRecords;          // Lo part of data records
            internal ushort m_wHiStartRetTime;         // Hi part of start retention time (ms)
            internal ushort m_wLoStartRetTime;         // Lo part of start retention time (ms)
            internal ushort m_wHiEndRetTime;           // Hi part of end retention time (ms)
            internal ushort m_wLoEndRetTime;           // Lo part of end retention time (ms)
            internal ushort m_wHiMaxSignal;            // Hi part of high signal (-1=no sig)
            internal ushort m_wLoMaxSignal;            // Lo part of high signal (-1=no sig)
            internal ushort m_wHiMinSignal;            // Hi part of low signal (-1=no sig)
            internal ushort m_wLoMinSignal;            // Lo part of low signal (-1=no sig)
            /// <summary>
            /// Defaults for a new file; the data offset 2885 is byte 5768, the end of all three
            /// headers.
            /// </summary>
            internal FILEHEADER2() {
                m_wHiFileType = 0;
                m_wLoFileType = 2;
                m_nDirEntryType = STD_DIRID;
                m_wHiRunTableOffset = 0;
                m_wLoRunTableOffset = 0;
                m_nExtraRecords = 0;
                m_wHiNormOffset = 0;
                m_wLoNormOffset = 0x0101; // i.e. decimal 257
                m_wHiDataOffset = 0;
                m_wLoDataOffset = 0x0B45; // i.e. decimal 2885
            }
            internal FILEHEADER2(FILEHEADER2 other) {
                this.m_wHiFileType        = other.m_wHiFileType;
                this.m_wLoFileType        = other.m_wLoFileType;
                this.m_nSeqIndex          = other.m_nSeqIndex;
                this.m_nAlsBottle         = other.m_nAlsBottle;
                this.m_nReplicate         = other.m_nReplicate;
                this.m_nDirEntryType      = other.m_nDirEntryType;
                this.m_wHiDirOffset       = other.m_wHiDirOffset;
                this.m_wLoDirOffset       = other.m_wLoDirOffset; 
                this.m_wHiDataOffset      = other.m_wHiDataOffset;
                this.m_wLoDataOffset      = other.m_wLoDataOffset;
                this.m_wHiRunTableOffset  = other.m_wHiRunTableOffset;
                this.m_wLoRunTableOffset  = other.m_wLoRunTableOffset;
                this.m_wHiNormOffset      = other.m_wHiNormOffset;
                this.m_wLoNormOffset      = other.m_wLoNormOffset;
                this.m_nExtraRecords      = other.m_nExtraRecords;
                this.m_wHiDataRecords     = other.m_wHiDataRecords;
                this.m_wLoDataRecords     = other.m_wLoDataRecords;
                this.m_wHiStartRetTime    = other.m_wHiStartRetTime;
                this.m_wLoStartRetTime    = other.m_wLoStartRetTime;
                this.m_wHiEndRetTime      = other.m_wHiEndRetTime;
                this.m_wLoEndRetTime      = other.m_wLoEndRetTime;
                this.m_wHiMaxSignal       = other.m_wHiMaxSignal;
                this.m_wLoMaxSignal       = other.m_wLoMaxSignal;
                this.m_wHiMinSignal       = other.m_wHiMinSignal;
                this.m_wLoMinSignal       = other.m_wLoMinSignal;
            }
            /// <summary>
            /// Each word is swapped to big-endian; the signed or unsigned Swab16 overload is chosen
            /// by each field's type.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                bw.Write(Swab16(m_wHiFileType));
                bw.Write(Swab16(m_wLoFileType));
                bw.Write(Swab16(m_nSeqIndex));
                bw.Write(Swab16(m_nAlsBottle));
                bw.Write(Swab16(m_nReplicate));
                bw.Write(Swab16(m_nDirEntryType));
                bw.Write(Swab16(m_wHiDirOffset));
                bw.Write(Swab16(m_wLoDirOffset));
                bw.Write(Swab16(m_wHiDataOffset));
                bw.Write(Swab16(m_wLoDataOffset));
                bw.Write(Swab16(m_wHiRunTableOffset));
                bw.Write(Swab16(m_wLoRunTableOffset));
                bw.Write(Swab16(m_wHiNormOffset));
                bw.Write(Swab16(m_wLoNormOffset));
                bw.Write(Swab16(m_nExtraRecords));
                bw.Write(Swab16(m_wHiDataRecords));
                bw.Write(Swab16(m_wLoDataRecords));
                bw.Write(Swab16(m_wHiStartRetTime));
                bw.Write(Swab16(m_wLoStartRetTime));
                bw.Write(Swab16(m_wHiEndRetTime));
                bw.Write(Swab16(m_wLoEndRetTime));
                bw.Write(Swab16(m_wHiMaxSignal));
                bw.Write(Swab16(m_wLoMaxSignal));
                bw.Write(Swab16(m_wHiMinSignal));
                bw.Write(Swab16(m_wLoMinSignal));
            }
            internal void Write(System.IO.BinaryWriter bw, int iByteOffset) {
                bw.BaseStream.Seek(iByteOffset, System.IO.SeekOrigin.Begin);
                Write(bw);
            }
            internal void Read(System.IO.BinaryReader m_binaryReader) {
                m_wHiFileType = Swab16(m_binaryReader.ReadUInt16());
                m_wLoFileType = Swab16(m_binaryReader.ReadUInt16());
                m_nSeqIndex = Swab16(m_binaryReader.ReadInt16());
                m_nAlsBottle = Swab16(m_binaryReader.ReadInt16());
                m_nReplicate = Swab16(m_binaryReader.ReadInt16());
                m_nDirEntryType = Swab16(m_binaryReader.ReadInt16());
                m_wHiDirOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wLoDirOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wHiDataOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wLoDataOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wHiRunTableOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wLoRunTableOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wHiNormOffset = Swab16(m_binaryReader.ReadUInt16());
                m_wLoNormOffset = Swab16(m_binaryReader.ReadUInt16());
                m_nExtraRecords = Swab16(m_binaryReader.ReadInt16());
                m_wHiDataRecords = Swab16(m_binaryReader.ReadUInt16());
                m_wLoDataRecords = Swab16(m_binaryReader.ReadUInt16());
                m_wHiStartRetTime = Swab16(m_binaryReader.ReadUInt16());
                m_wLoStartRetTime = Swab16(m_binaryReader.ReadUInt16());
                m_wHiEndRetTime = Swab16(m_binaryReader.ReadUInt16());
                m_wLoEndRetTime = Swab16(m_binaryReader.ReadUInt16());
                m_wHiMaxSignal = Swab16(m_binaryReader.ReadUInt16());
                m_wLoMaxSignal = Swab16(m_binaryReader.ReadUInt16());
                m_wHiMinSignal = Swab16(m_binaryReader.ReadUInt16());
                m_wLoMinSignal = Swab16(m_binaryReader.ReadUInt16());
            }
            internal void Read(System.IO.BinaryReader br, int i32Offset) {
                br.BaseStream.Seek(i32Offset, System.IO.SeekOrigin.Begin);
                Read(br);
            }
            internal uint PersistedSizeInBytes {
                get {
                    return
                        2 * 25;
                }
            }
        }

        /// <summary>
        /// Third header, stored little-endian with no swapping, unlike the first two. It holds 23
        /// 16-bit fields, a date-time record, the time zone and language ID, then 21 fixed-length
        /// UTF-16 strings totalling 2700 characters.
        /// </summary>
        internal class FILEHEADER3
        {
            internal const int FILESTRINGLEN = 40;
            internal const int INSTMODELLEN = 64;
            internal const int INLETLEN = 20;
            internal const int METHPATHLEN = 255;
            internal const int METHNAMELEN = 255;
            internal const int TUNEFILEPATHLEN = 255;
            internal const int TUNEFILENAMELEN = 255;
            internal const int DATAFILEPATHLEN = 255;
            internal const int DATAFILENAMELEN = 255;
            internal const int COMPUTERNAMELEN = 20;        // Name of computer used to acquire the data.
            internal const int USERACCTNAMELEN = 20;        // "temp.Environment.UserName" buffer length
            internal const int USERNAMELEN = 40;            // "temp.User.FullName" buffer length
            internal const int OPERATORLEN = 40;
            internal const int EXPBARCODELEN = 80;
            internal const int ACTBARCODELEN = 80;
            internal const int DATANAMELEN = 255;
            internal const int MISCINFOLEN = 255;
            internal const int HASHACQLEN = 64;             // buffer length allocated for each hash value
            internal const int HASHTUNELEN = 64;            // buffer length allocated for each hash value
            internal const int HASHEXTRA1LEN = 64;          // buffer length allocated for each hash value
            internal const int HASHEXTRA2LEN = 64;          // buffer length allocated for each hash value
            internal ushort m_wHiFileType;		                // high file type
            internal short m_nSeqIndex;			                // position in sequence
            internal short m_nAlsBottle;		                // autosampler bottle position
            internal short m_nReplicate;		                // replicate number
            internal ushort m_wHiDirOffset;		                // high byte offset to directory
            internal ushort m_wLoDirOffset;		                // low byte offset to directory
            internal ushort m_wHiDataOffset;	                // high byte offset to data
            internal ushort m_wLoDataOffset;	                // low byte offset to data
            internal ushort m_wHiExtraRecordsOffset;	        // high byte offset to extra 16 byte records
            internal ushort m_wLoExtraRecordsOffset;	        // low byte offset to extra 16 byte records
            internal ushort m_wHiDataRecords;	                // high words of data records
            internal ushort m_wLoDataRecords;	                // low words of data records
            internal ushort m_wHiStartRetTime;	                // high word of start time (ms)
            internal ushort m_wLoStartRetTime;	                // low word of start time (ms)
            internal ushort m_wHiEndRetTime;	                // high word of end time (ms)
            internal ushort m_wLoEndRetTime;	                // low word of end time (ms)
            internal ushort m_wHiMaxSignal;		                // high word of biggest signal -1=no data
            internal ushort m_wLoMaxSignal;		                // low word of biggest signal - -1 no data
            internal ushort m_wHiMinSignal;		                // high word of smallest signal
            internal ushort m_wLoMinSignal;		                // low word of smallest signal
            internal ushort m_wHiBasePeakOffset;	            // high word of base peak offset
            internal ushort m_wLoBasePeakOffset;	            // low word of base peak offset
            internal SYSTEMTIME m_stDateTime;		            // creation date and time, formerly in FH1 record	(dist from m_strDateTime)
            internal int m_iTimeZone;		                    // time zone in integer hours' offset from GMT.
            internal uint m_dwLanguageID;		                // Identifies localization for GUI. Values are those in WinNT.h

            internal string m_wstrFileString;                   // Checkword identifying data file type, formerly in File Header 1 E.g. "GC/MS Data File Ver. 5"
            internal string m_wstrInstModel;	                // instrument name
            internal string m_wstrInlet;		                // inlet name
            internal string m_wstrMethPath;		                // full method path
            internal string m_wstrMethName;		                // method name
            internal string m_wstrTuneFilePath;	                // path to tune file
            internal string m_wstrTuneFileName;	                // tune file name
            internal string m_wstrDataFilePath;	                // path to raw data file
            internal string m_wstrDataFileName;	                // name of raw data file
            internal string m_wstrComputerName;	                // return from GetComputerName() API, restricted to 20 chars
            internal string m_wstrUserAcctName;	                // "temp.Environment.UserName"
            internal string m_wstrUserName;		                // "temp.User.FullName"
            internal string m_wstrOperator;		                // operator name
            internal string m_wstrExpBarCode;	                // expected barcode
            internal string m_wstrActBarCode;	                // actual barcode
            internal string m_wstrDataName;		                // data file name, formerly in FH1
            internal string m_wstrMiscInfo;		                // misc info field, formerly in FH1
            internal string m_wstrHashAcq;		                // SHA384 hash of acquisition method
            internal string m_wstrHashTune;		                // SHA384 hash of tune file
            internal string m_wstrHashExtra1;	                // extra SHA384 hash
            internal string m_wstrHashExtra2;	                // extra SHA384 hash

            /// <summary>
            /// Initialized to the value Has5976ExtendedHeaderFormat checks for.
            /// </summary>
            internal ushort m_wLoFileType = 100;         // low file type

            /// <summary>
            /// Strings start null and are written as all zeros; the file type words start as 0 and
            /// 100.
            /// </summary>
            internal FILEHEADER3() {
                m_stDateTime = new SYSTEMTIME();
            }

            internal FILEHEADER3(FILEHEADER3 other)
            {
                this.m_wHiFileType = other.m_wHiFileType;
                this.m_wLoFileType = other.m_wLoFileType;
                this.m_nSeqIndex = other.m_nSeqIndex;
                this.m_nAlsBottle = other.m_nAlsBottle;
                this.m_nReplicate = other.m_nReplicate;
                this.m_wHiDirOffset = other.m_wHiDirOffset;
                this.m_wLoDirOffset = other.m_wLoDirOffset;
                this.m_wHiDataOffset = other.m_wHiDataOffset;
                this.m_wLoDataOffset = other.m_wLoDataOffset;
                this.m_wHiExtraRecordsOffset = other.m_wHiExtraRecordsOffset;
                this.m_wLoExtraRecordsOffset = other.m_wLoExtraRecordsOffset;
                this.m_wHiDataRecords = other.m_wHiDataRecords;
                this.m_wLoDataRecords = other.m_wLoDataRecords;
                this.m_wHiStartRetTime = other.m_wHiStartRetTime;
                this.m_wLoStartRetTime = other.m_wLoStartRetTime;
                this.m_wHiEndRetTime = other.m_wHiEndRetTime;
                this.m_wLoEndRetTime = other.m_wLoEndRetTime;
                this.m_wHiMaxSignal = other.m_wHiMaxSignal;
                this.m_wLoMaxSignal = other.m_wLoMaxSignal;
                this.m_wHiMinSignal = other.m_wHiMinSignal;
                this.m_wLoMinSignal = other.m_wLoMinSignal;
                this.m_wHiBasePeakOffset = other.m_wHiBasePeakOffset;
                this.m_wLoBasePeakOffset = other.m_wLoBasePeakOffset;
                this.m_stDateTime = new SYSTEMTIME(other.m_stDateTime);
                this.m_iTimeZone = other.m_iTimeZone;
                this.m_dwLanguageID = other.m_dwLanguageID;

                this.m_wstrFileString = other.m_wstrFileString;
                this.m_wstrInstModel = other.m_wstrInstModel;
                this.m_wstrInlet = other.m_wstrInlet;
                this.m_wstrMethPath = other.m_wstrMethPath;
                this.m_wstrMethName = other.m_wstrMethName;
                this.m_wstrTuneFilePath = other.m_wstrTuneFilePath;
                this.m_wstrTuneFileName = other.m_wstrTuneFileName;
                this.m_wstrDataFilePath = other.m_wstrDataFilePath;
                this.m_wstrDataFileName = other.m_wstrDataFileName;
                this.m_wstrComputerName = other.m_wstrComputerName;
                this.m_wstrUserAcctName = other.m_wstrUserAcctName;
                this.m_wstrUserName = other.m_wstrUserName;
                this.m_wstrOperator = other.m_wstrOperator;
                this.m_wstrExpBarCode = other.m_wstrExpBarCode;
                this.m_wstrActBarCode = other.m_wstrActBarCode;
                this.m_wstrDataName = other.m_wstrDataName;
                this.m_wstrMiscInfo = other.m_wstrMiscInfo;
                this.m_wstrHashAcq = other.m_wstrHashAcq;
                this.m_wstrHashTune = other.m_wstrHashTune;
                this.m_wstrHashExtra1 = other.m_wstrHashExtra1;
                this.m_wstrHashExtra2 = other.m_wstrHashExtra2;
            }
            /// <summary>
            /// Numbers are written as they are, little-endian, so Read must not swap them either.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                bw.Write(m_wHiFileType);
                bw.Write(m_wLoFileType);
                bw.Write(m_nSeqIndex);
                bw.Write(m_nAlsBottle);
                bw.Write(m_nReplicate);
                bw.Write(m_wHiDirOffset);
                bw.Write(m_wLoDirOffset);
                bw.Write(m_wHiDataOffset);
                bw.Write(m_wLoDataOffset);
                bw.Write(m_wHiExtraRecordsOffset);
                bw.Write(m_wLoExtraRecordsOffset);
                bw.Write(m_wHiDataRecords);
                bw.Write(m_wLoDataRecords);
                bw.Write(m_wHiStartRetTime);
                bw.Write(m_wLoStartRetTime);
                bw.Write(m_wHiEndRetTime);
                bw.Write(m_wLoEndRetTime);
                bw.Write(m_wHiMaxSignal);
                bw.Write(m_wLoMaxSignal);
                bw.Write(m_wHiMinSignal);
                bw.Write(m_wLoMinSignal);
                bw.Write(m_wHiBasePeakOffset);
                bw.Write(m_wLoBasePeakOffset);
                this.m_stDateTime.Write(bw);
                bw.Write(m_iTimeZone);
                bw.Write(m_dwLanguageID);

                WriteFixedLengthString(bw, m_wstrFileString, FILESTRINGLEN);
                WriteFixedLengthString(bw, m_wstrInstModel, INSTMODELLEN);
                WriteFixedLengthString(bw, m_wstrInlet, INLETLEN);
                WriteFixedLengthString(bw, m_wstrMethPath, METHPATHLEN);
                WriteFixedLengthString(bw, m_wstrMethName, METHNAMELEN);
                WriteFixedLengthString(bw, m_wstrTuneFilePath, TUNEFILEPATHLEN);
                WriteFixedLengthString(bw, m_wstrTuneFileName, TUNEFILENAMELEN);
                WriteFixedLengthString(bw, m_wstrDataFilePath, DATAFILEPATHLEN);
                WriteFixedLengthString(bw, m_wstrDataFileName, DATAFILENAMELEN);
                WriteFixedLengthString(bw, m_wstrComputerName, COMPUTERNAMELEN);
                WriteFixedLengthString(bw, m_wstrUserAcctName, USERACCTNAMELEN);
                WriteFixedLengthString(bw, m_wstrUserName, USERNAMELEN);
                WriteFixedLengthString(bw, m_wstrOperator, OPERATORLEN);
                WriteFixedLengthString(bw, m_wstrExpBarCode, EXPBARCODELEN);
                WriteFixedLengthString(bw, m_wstrActBarCode, ACTBARCODELEN);
                WriteFixedLengthString(bw, m_wstrDataName, DATANAMELEN);
                WriteFixedLengthString(bw, m_wstrMiscInfo, MISCINFOLEN);
                WriteFixedLengthString(bw, m_wstrHashAcq, HASHACQLEN);
                WriteFixedLengthString(bw, m_wstrHashTune, HASHTUNELEN);
                WriteFixedLengthString(bw, m_wstrHashExtra1, HASHEXTRA1LEN);
                WriteFixedLengthString(bw, m_wstrHashExtra2, HASHEXTRA2LEN);
            }
            /// <summary>
            /// Writes exactly numChars UTF-16 units: the string cut to that length, then zero
            /// units. A string that fills the whole field has no terminating zero.
            /// </summary>
            private void WriteFixedLengthString(System.IO.BinaryWriter bw, string str, int numChars) {
                int iLimit;
                int iActualStringLength = String.IsNullOrEmpty(str) ? 0 : str.Length;
                int n = Math.Min(iActualStringLength, numChars);
                ushort u;
                for (iLimit = 0; iLimit < n; iLimit++) {
                    u = str[iLimit];
                    bw.Write(u); // ASCII == unicode, for first 128 chars
                }
                u = (ushort) 0;
                for (; iLimit < numChars; iLimit++) bw.Write(u);
            }
            internal void Write(System.IO.BinaryWriter bw, int iByteOffset) {
                bw.BaseStream.Seek(iByteOffset, System.IO.SeekOrigin.Begin);
                Write(bw);
            }
            /// <summary>
            /// Always consumes fieldLength units so the next field starts in the right place, and
            /// keeps only the characters before the first zero.
            /// </summary>
            private static string ReadUnicodeString(System.IO.BinaryReader br, int fieldLength) {
                Boolean bNotFoundNullChar = true;
                System.Text.StringBuilder sb = new System.Text.StringBuilder(fieldLength);
                for (int iLimit = 0; iLimit < fieldLength; iLimit++) {
                    char c = (char)br.ReadUInt16();
                    if (c == 0)
                        bNotFoundNullChar = false;
                    if (bNotFoundNullChar)
                        sb.Append(c);
                }
                return sb.ToString();
            }
            /// <summary>
            /// Reads the header from the current position of a binary reader object.
            /// </summary>
            /// <param name="m_binaryReader">The binary reader object open on a data file.</param>
            internal void Read(System.IO.BinaryReader m_binaryReader) {
                m_wHiFileType = m_binaryReader.ReadUInt16();
                m_wLoFileType = m_binaryReader.ReadUInt16();
                m_nSeqIndex = m_binaryReader.ReadInt16();
                m_nAlsBottle = m_binaryReader.ReadInt16();
                m_nReplicate = m_binaryReader.ReadInt16();
                m_wHiDirOffset = m_binaryReader.ReadUInt16();
                m_wLoDirOffset = m_binaryReader.ReadUInt16();
                m_wHiDataOffset = m_binaryReader.ReadUInt16();
                m_wLoDataOffset = m_binaryReader.ReadUInt16();
                m_wHiExtraRecordsOffset = m_binaryReader.ReadUInt16();
                m_wLoExtraRecordsOffset = m_binaryReader.ReadUInt16();
                m_wHiDataRecords = m_binaryReader.ReadUInt16();
                m_wLoDataRecords = m_binaryReader.ReadUInt16();
                m_wHiStartRetTime = m_binaryReader.ReadUInt16();
                m_wLoStartRetTime = m_binaryReader.ReadUInt16();
                m_wHiEndRetTime = m_binaryReader.ReadUInt16();
                m_wLoEndRetTime = m_binaryReader.ReadUInt16();
                m_wHiMaxSignal = m_binaryReader.ReadUInt16();
                m_wLoMaxSignal = m_binaryReader.ReadUInt16();
                m_wHiMinSignal = m_binaryReader.ReadUInt16();
                m_wLoMinSignal = m_binaryReader.ReadUInt16();
                m_wHiBasePeakOffset = m_binaryReader.ReadUInt16();
                m_wLoBasePeakOffset = m_binaryReader.ReadUInt16();

                m_stDateTime = new SYSTEMTIME();
                m_stDateTime.Read(m_binaryReader);
                m_iTimeZone = m_binaryReader.ReadInt32();
                m_dwLanguageID = m_binaryReader.ReadUInt32();

                m_wstrFileString = ReadUnicodeString(m_binaryReader, FILESTRINGLEN);
                m_wstrInstModel = ReadUnicodeString(m_binaryReader, INSTMODELLEN);
                m_wstrInlet = ReadUnicodeString(m_binaryReader, INLETLEN);
                m_wstrMethPath = ReadUnicodeString(m_binaryReader, METHPATHLEN);
                m_wstrMethName = ReadUnicodeString(m_binaryReader, METHNAMELEN);
                m_wstrTuneFilePath = ReadUnicodeString(m_binaryReader, TUNEFILEPATHLEN);
                m_wstrTuneFileName = ReadUnicodeString(m_binaryReader, TUNEFILENAMELEN);
                m_wstrDataFilePath = ReadUnicodeString(m_binaryReader, DATAFILEPATHLEN);
                m_wstrDataFileName = ReadUnicodeString(m_binaryReader, DATAFILENAMELEN);
                m_wstrComputerName = ReadUnicodeString(m_binaryReader, COMPUTERNAMELEN);
                m_wstrUserAcctName = ReadUnicodeString(m_binaryReader, USERACCTNAMELEN);
                m_wstrUserName = ReadUnicodeString(m_binaryReader, USERNAMELEN);
                m_wstrOperator = ReadUnicodeString(m_binaryReader, OPERATORLEN);
                m_wstrExpBarCode = ReadUnicodeString(m_binaryReader, EXPBARCODELEN);
                m_wstrActBarCode = ReadUnicodeString(m_binaryReader, ACTBARCODELEN);
                m_wstrDataName = ReadUnicodeString(m_binaryReader, DATANAMELEN);
                m_wstrMiscInfo = ReadUnicodeString(m_binaryReader, MISCINFOLEN);
                m_wstrHashAcq = ReadUnicodeString(m_binaryReader, HASHACQLEN);
                m_wstrHashTune = ReadUnicodeString(m_binaryReader, HASHTUNELEN);
                m_wstrHashExtra1 = ReadUnicodeString(m_binaryReader, HASHEXTRA1LEN);
                m_wstrHashExtra2 = ReadUnicodeString(m_binaryReader, HASHEXTRA2LEN);
            }
            internal void Read(System.IO.BinaryReader br, int i32Offset) {
                br.BaseStream.Seek(i32Offset, System.IO.SeekOrigin.Begin);
                Read(br);
            }
            /// <summary>
            /// 5470 bytes are 46 for the 16-bit fields, 8 for time zone and language ID and 5400
            /// for the strings, leaving 16 for m_stDateTime. AdjustOffsetsForNewExtendedHeader,
            /// InitRecover and the 5768 data offset all depend on this total.
            /// </summary>
            internal uint PersistedSizeInBytes {
                get {
                    return 5470;
                }
            }
        };
	
        /// <summary>
        /// One directory entry, 12 bytes on disk; the file's directory is these entries in order.
        /// </summary>
        internal class DirectoryRecord
        {
            private uint offsetInWords1Based;			// 1-based word offset of the spectral record
            private uint retentionTimeMsec;			// retention time of the spectral record
            private uint totalIon;				// total ion value of the spectral record
            
            /// <summary>
            /// Converts a byte offset to a 1-based word offset, so 5768 becomes 2885, and rounds
            /// the time to milliseconds and the total ion to an integer.
            /// </summary>
            internal DirectoryRecord(int offsetInBytesZeroBased, double retentionTimeMinutes, double dTotalIon) {
                offsetInWords1Based = (uint)((offsetInBytesZeroBased / 2) + 1);
                retentionTimeMsec = (uint)Math.Round(retentionTimeMinutes * 60000.0);
                totalIon = (uint)Math.Round(dTotalIon);
            }

            /// <summary>
            /// Three big-endian 32-bit values, in the order GetDirectoryRecord1Based reads them.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                uint u;
                u = (uint) Swab32((int)offsetInWords1Based);
                bw.Write(u);
                u = (uint)Swab32((int)retentionTimeMsec);
                bw.Write(u);
                u = (uint)Swab32((int)totalIon);
                bw.Write(u);
            }
        };

        /// <summary>
        /// Mirror of the nine-word record header written by WriteSpectralHeader, with accessors and
        /// static helpers that read fields straight from a raw record buffer.
        /// </summary>
        internal class SpectralHeader
        {
            private ushort m_Words;					// length of this spectral record in words
            private int m_RetentionTime;            // rt of spectrium in msec
            private ushort m_NumberWords;				// number of words in rest of record = 3 + 2 * peaks
            private ushort m_DataType;					// type of data
            private ushort m_StatusWord;				// data status indicator
            private ushort m_NumberPeaks;				// number of non-zero data points
            private ushort m_BasePeak;					// mz of the base peak = highest point of bar
            private ushort m_BaseAbund;					// abundance of base peak: use formula to unpack

            internal ushort GetWords() {return m_Words;}
            internal void PutWords(ushort usWords) {m_Words = usWords;}

            internal int GetRetentionTime() { return m_RetentionTime; }
            internal void PutRetentionTime(int lRetentionTime) { m_RetentionTime = lRetentionTime; }

            internal ushort GetNumberWords() {return m_NumberWords;}
            internal void PutNumberWords(ushort usNumberWords) {m_NumberWords = usNumberWords; }

            internal ushort GetDataType() {return m_DataType;}
            internal void PutDataType(ushort usDataType) {m_DataType = usDataType;}

            internal ushort GetStatusWord() {return m_StatusWord;}
            internal void PutStatusWord(ushort usStatusWord) {m_StatusWord = usStatusWord;}

            internal ushort GetNumberPeaks() {return m_NumberPeaks;}
            internal void PutNumberPeaks(ushort usNumberPeaks) {m_NumberPeaks = usNumberPeaks;}

            internal ushort GetBasePeak() {return m_BasePeak;}
            internal void PutBasePeak(ushort usBasePeak) {m_BasePeak = usBasePeak;}
            
            internal ushort GetBaseAbund() { return m_BaseAbund; }
            internal void PutBaseAbund(ushort usBaseAbund) { m_BaseAbund = usBaseAbund; }

            internal void Write(System.IO.BinaryWriter bw, long offset) {
                bw.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
                Write(bw);
            }
            /// <summary>
            /// Writes the same 18 bytes as WriteSpectralHeader; the time goes out as one swapped
            /// 32-bit value, which gives the same bytes as its high word followed by its low word.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                ushort u16;
                int x;
                u16 = ByteDanceUtils.Swab16(m_Words);
                bw.Write(u16);
                x = ByteDanceUtils.Swab32(m_RetentionTime);
                bw.Write(x);
                u16 = ByteDanceUtils.Swab16(m_NumberWords);
                bw.Write(u16);
                u16 = ByteDanceUtils.Swab16(m_DataType);
                bw.Write(u16);
                u16 = ByteDanceUtils.Swab16(m_StatusWord);
                bw.Write(u16);
                u16 = ByteDanceUtils.Swab16(m_NumberPeaks);
                bw.Write(u16);
                u16 = ByteDanceUtils.Swab16(m_BasePeak);
                bw.Write(u16);
                u16 = ByteDanceUtils.Swab16(m_BaseAbund);
                bw.Write(u16);
            }
            internal void Read(System.IO.BinaryReader br, long offset) {
                br.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
                Read(br);
            }
            internal void Read(System.IO.BinaryReader br) {
                ushort u16 = br.ReadUInt16();
                m_Words = ByteDanceUtils.Swab16(u16);
                int i = br.ReadInt32();
                m_RetentionTime = ByteDanceUtils.Swab32(i);
                u16 = br.ReadUInt16();
                m_NumberWords = ByteDanceUtils.Swab16(u16);
                u16 = br.ReadUInt16();
                m_DataType = ByteDanceUtils.Swab16(u16);
                u16 = br.ReadUInt16();
                m_StatusWord = ByteDanceUtils.Swab16(u16);
                u16 = br.ReadUInt16();
                m_NumberPeaks = ByteDanceUtils.Swab16(u16);
                u16 = br.ReadUInt16();
                m_BasePeak = ByteDanceUtils.Swab16(u16);
                u16 = br.ReadUInt16();
                m_BaseAbund = ByteDanceUtils.Swab16(u16);
            }
            /// <summary>
            /// Total words are 9 + 2n and remaining words 6 + 2n, so 10 peaks give 29 and 26.
            /// </summary>
            internal void PutWordsFields(int nSpectralPoints) {
                m_Words = (ushort)(9 + (2 * nSpectralPoints));
                m_NumberWords = (ushort)(m_Words - 3);
            }

            /// <summary>
            /// Helper function used by the spectral callback
            /// 
            /// Retrieves the retention time in minutes.
            /// </summary>
            /// <param name="byteBuffer">The buffer containing the 2-byte-swapped spectral data.</param>
            /// <param name="rtInMinutes">Receives the retention time in minutes.</param>
            internal static void RawBufferExtractRetentionTime(byte[] byteBuffer, out double rtInMinutes)
            {
                uint t = BitConverter.ToUInt32(byteBuffer, 2);              // at offset 1 word == 2 bytes
                uint u = ByteDanceUtils.Swab32(t);
                rtInMinutes = ((double)u) / 60000.0;
            }
            /// <summary>
            /// Helper function used by the spectral callback
            /// 
            /// Retrieves the Spectral Type.
            /// </summary>
            /// <param name="byteBuffer">The buffer containing the 2-byte-swapped spectral data.</param>
            /// <param name="srt">Receives the spectral type.</param>
            internal static void RawBufferExtractDataType(byte[] byteBuffer, out SpectralRecordType srt)
            {
                ushort t = BitConverter.ToUInt16(byteBuffer, 8);            // at offset 4 words == 8 bytes
                ushort u = ByteDanceUtils.Swab16(t);
                srt = (SpectralRecordType) u;
            }
            /// <summary>
            /// Helper function used by the spectral callback
            /// 
            /// Retrieves the total ion value.
            /// </summary>
            /// <param name="byteBuffer">The buffer containing the 2-byte-swapped spectral data.</param>
            /// <param name="ti">Receives the total ion value.</param>
            internal static void RawBufferExtractTotalIon(byte[] byteBuffer, out double ti)
            {
                SpectralRecordType srt;
                RawBufferExtractDataType(byteBuffer, out srt);
                // Types without a total ion yield 0. For the others, the value is the 32-bit
                // number in the last two words of the record, located from the word count in word
                // 0.
                bool totalIonApplicable = (SpectralRecordType.NormalScanSpectrum == srt || SpectralRecordType.SIMspectrum == srt
                                        || SpectralRecordType.SimRamp == srt || SpectralRecordType.Rawscan == srt
                                        || SpectralRecordType.SIMPlusScan_Scan == srt || SpectralRecordType.SIMPlusScan_SIM == srt);
                if (totalIonApplicable == false) { ti = 0.0f; return; }
                ushort x = BitConverter.ToUInt16(byteBuffer, 0);            // word_ 0 == byte_ 0
                ushort y = ByteDanceUtils.Swab16(x);                           // y = words,  e.g. y = 257 words == 514 bytes
                uint t = BitConverter.ToUInt32(byteBuffer, ((y - 2) * 2));  // word (257 - 2) == byte 510
                uint u = ByteDanceUtils.Swab32(t);
                ti = u;
            }
            /// <summary>
            /// Helper function used by the spectral callback
            /// 
            /// Retrieves the base peak.
            /// </summary>
            /// <param name="byteBuffer">The buffer containing the 2-byte-swapped spectral data.</param>
            /// <param name="bpMZ">Receives the m/z value of the base peak.</param>
            /// <param name="bpAbund">Receives the unpacked abundance of the base peak.</param>
            internal static void RawBufferExtractBasePeak(byte[] byteBuffer, out double bpMZ, out double bpAbund)
            {
                // ExtractBasePeakMZ
                ushort x = BitConverter.ToUInt16(byteBuffer, 7*2);         // word_ 7 == byte_ 14
                ushort y = ByteDanceUtils.Swab16(x);
                bpMZ = ((double)y) / 20.0;
                // ExtractBasePeakAbundance
                x = BitConverter.ToUInt16(byteBuffer, 8*2);                // word_ 8 == byte_ 16
                y = ByteDanceUtils.Swab16(x);
                uint u = MSDChemDataMSFile.UnpackAbundance((short)y);
                bpAbund = (double) u;
            }
        };

        /// <summary>
        /// Header plus peak arrays for one record; SetData fills the header's computed fields from
        /// the peaks and a retention time.
        /// </summary>
        internal class SpectralRecord
        {
            internal SpectralHeader header;
            private double[] mz;         // m/z values
            private double[] abund;         // abundance values

            internal void SetData(double[] mz, double[] abund, double retTimeMinutes) {
                // Uses only as many peaks as both arrays have, and the first largest abundance
                // sets the base peak.
                int iNumPeaks = Math.Min(mz.Length, abund.Length);
                // compute statistics to go in header fields
                double dBasePeakAbundance = Double.MinValue;
                double dBasePeakMZ = 0.0;
                for (int i=0; i<iNumPeaks; i++) {
                    if (abund[i] > dBasePeakAbundance) {
                        dBasePeakMZ = mz[i];
                        dBasePeakAbundance = abund[i];
                    }
                }
                int iBaseAbund = (int) Math.Round(dBasePeakAbundance);
                ushort uiBaseAbund = PackAbundance(iBaseAbund);
                header.PutBaseAbund(uiBaseAbund);
                int iBasePeak = (int)Math.Round(dBasePeakMZ * 20.0);
                ushort uiBasePeak = (ushort) iBasePeak;
                header.PutBasePeak(uiBasePeak);
                header.PutWordsFields(iNumPeaks);
                int iRetTime = (int) Math.Round(retTimeMinutes * 60000.0);
                header.PutRetentionTime(iRetTime);
            }
            internal void Read(System.IO.BinaryReader br, long offset) {
                br.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
                Read(br);
            }
            internal void Read(System.IO.BinaryReader br) {
                header.Read(br);
                int numPeaks = header.GetNumberPeaks();
                mz = new double[numPeaks];
                abund = new double[numPeaks];
                for (int i=0; i<numPeaks; i++) {
                    ushort x = br.ReadUInt16();
                    mz[i] = (ushort) Math.Round(((double) x) / 20.0);
                    Int16 y = br.ReadInt16();
                    abund[i] = UnpackAbundance(y);
                }
            }
            internal void Write(System.IO.BinaryWriter bw, long offset) {
                bw.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
                Write(bw);
            }
            /// <summary>
            /// Writes the header, then one m/z word and one packed abundance word per peak, in
            /// index order.
            /// </summary>
            internal void Write(System.IO.BinaryWriter bw) {
                int numPeaks = header.GetNumberPeaks();
                header.Write(bw);
                for (int i=0; i<numPeaks; i++) {
                    ushort x = (ushort)Math.Round(mz[i] * 20.0);
                    bw.Write(x);
                    int n = (int)Math.Round(abund[i]);
                    x = PackAbundance(n);
                    bw.Write(x);
                }
            }
        };

        /// <summary>
        /// Status bits, one per flag, so they combine with OR and are tested by HasStatusIndicator.
        /// </summary>
        public enum SpectralStatusCodes : ushort
        {
            STATUS_OK = 0,
            STATUS_RECORD_OVERFLOW = 1,
            STATUS_VALUE_OVERFLOW = 2,
            STATUS_MS_FAULT = 4,
            STATUS_TIC_OVERFLOW = 8,
            STATUS_MS_IOERROR = 16,
        }
} // class MSDChemDataMSFile
} // namespace Agilent.MassSpectrometry.MSDChem
