/*
 * Keeps a whole quant results file in memory: a header, one record per compound result, and a list
 * of alternate hits. Load reads a 16-bit version code at a fixed offset and picks a reader for
 * that layout. The older layouts are parsed field by field and converted into current objects. Any
 * other code is read through Serialize, the same routine Save writes with, so the current format
 * always round-trips through one path. InitQuantResult resets the header, takes the database
 * environment and saves straight away.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    public class QUANT_RSLTFILE_MEMMAP
    {
        public QUANT_RSLTFILE_HDR header = new QUANT_RSLTFILE_HDR();
        public List<QUANT_RSLT_FILE_REC> mainResults = new List<QUANT_RSLT_FILE_REC>();
        public List<QUANT_SINGLE_HIT> alternateHits = new List<QUANT_SINGLE_HIT>();

        /// <summary>
        /// Used by both Save and Load; InitQuantResult replaces it with the name it is given.
        /// </summary>
        private string fileName = string.Empty;
        public QUANT_RSLTFILE_MEMMAP(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// The stream order is: class tag, header, an Int32 count of main records followed by each
        /// record, then an Int32 count of alternate hits followed by each hit. When reading,
        /// entries are appended to whatever the lists already hold; Load clears them first.
        /// </summary>
        internal void Serialize(object archive, int nVersion)
        {
            int i;
            int nEntries = 0;
            BinaryReader br = null;
            BinaryWriter bw = null;

            SerializeClass(archive);
            header.Serialize(archive, nVersion);

            if (archive is BinaryWriter)
            {
                bw = archive as BinaryWriter;
                nEntries = this.mainResults.Count;
                bw.Write(nEntries);
            }
            else
            {
                br = archive as BinaryReader;
                nEntries = br.ReadInt32();
                // Empty records are created first so that the shared loop below can fill each one
                // by index; the same loop writes them in the other direction.
                for (i = 0; i < nEntries; i++)
                {
                    this.mainResults.Add(new QUANT_RSLT_FILE_REC());
                }
            }

            for (i = 0; i < nEntries; i++)
            {
                mainResults[i].Serialize(archive, nVersion);
            }

            // bw or br was set in the first branch, and the archive type chooses the same
            // direction here.
            if (archive is BinaryWriter)
            {
                nEntries = this.alternateHits.Count;
                bw.Write(nEntries);
            }
            else
            {
                nEntries = br.ReadInt32();
                for (i = 0; i < nEntries; i++)
                {
                    this.alternateHits.Add(new QUANT_SINGLE_HIT());
                }
            }
            for (i = 0; i < nEntries; i++)
            {
                alternateHits[i].Serialize(archive, nVersion);
            }
        }

        /// <summary>
        /// On write this stores the current version number. On read the value is only consumed to
        /// move past it; nothing checks or keeps it.
        /// </summary>
        private void SerializeVersion(object archive)
        {
            ushort pwVersion;
            if (archive is BinaryWriter)
            {
                BinaryWriter bw = archive as BinaryWriter;
                pwVersion = (ushort)QDB.QDB_CURRENT_VERSION_NUMBER;
                bw.Write(pwVersion);
            }
            else 
            {
                BinaryReader br = archive as BinaryReader;
                pwVersion = br.ReadUInt16();
            }
        }

        /// <summary>
        /// Written bytes are two 0xFF marker bytes, the version word, a 16-bit name length and the
        /// ASCII class name. For the 21-character name that is 2 + 2 + 2 + 21 = 27 bytes. Reading
        /// consumes the same fields and checks none of them.
        /// </summary>
        private void SerializeClass(object archive)
        {
            byte[] m_cClassId = new byte[2];
            byte[] m_cClassName;
            ushort m_pwClassNameLength;
            if (archive is BinaryWriter)
            {
                BinaryWriter bw = archive as BinaryWriter;
                m_cClassId[0] = 0xFF;
                m_cClassId[1] = 0xFF;
                bw.Write(m_cClassId);
                SerializeVersion(archive);
                m_pwClassNameLength = (ushort)"QUANT_RSLTFILE_MEMMAP".Length;
                bw.Write(m_pwClassNameLength);

                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                m_cClassName = encoding.GetBytes("QUANT_RSLTFILE_MEMMAP");
                bw.Write(m_cClassName);
            }
            else 
            {
                BinaryReader br = archive as BinaryReader;
                m_cClassId = br.ReadBytes(2);
                SerializeVersion(archive);
                m_pwClassNameLength = br.ReadUInt16();
                m_cClassName = br.ReadBytes(m_pwClassNameLength);
            }
        }

        /// <summary>
        /// The legacy layout is the three header counts, the environment in its old form (converted
        /// into header.env), then header.nResults records and alternate hits up to the end of the
        /// stream. The record reader receives the environment's internal version and the record
        /// index.
        /// </summary>
        private bool ReadFromPreD_00_00_File(BinaryReader file)
        {
            int i;

            QUANT_ENVIRONMENT_PRE_D_00_00 quantEnv = new QUANT_ENVIRONMENT_PRE_D_00_00();

            file.BaseStream.Seek(0, SeekOrigin.Begin);

            // read in the file header
            header.nResults = file.ReadInt16();
            header.nTimeRefs = file.ReadInt16();
            header.nIstds = file.ReadUInt16();

            quantEnv.ReadPre_D_00_00_File(file);
            header.env.ConvertQuantEnvironment(quantEnv);
            // read in the record headers
            for (i = 0; i < header.nResults; i++)
            {
                QUANT_RSLT_FILE_REC recordBuffer = new QUANT_RSLT_FILE_REC();
                recordBuffer.ReadPre_D_00_00_Format(file, quantEnv.internalVersionNum, i);
                this.mainResults.Add(recordBuffer);
            }

            // The file stores no alternate hit count. It is derived from the bytes left after the
            // records, divided by the legacy hit size. For example, 1000 bytes left with a hit
            // size of 200 gives 5 hits; integer division drops any trailing partial hit.
            long headerPosition = file.BaseStream.Length;
            long currentPosition = file.BaseStream.Position;
            long fileBalance = headerPosition - currentPosition;
            int nHits = (int)(fileBalance / QUANT_SINGLE_HIT.GetPre_D_00_00_Size());

            for (i = 0; i < nHits; i++)
            {
                QUANT_SINGLE_HIT hitBuffer = new QUANT_SINGLE_HIT();
                hitBuffer.ReadPre_D_00_00_Format(file);
                this.alternateHits.Add(hitBuffer);
            }
            return true;
        }

        /// <summary>
        /// Same steps as the pre-D reader; only the record and hit readers are the D_00_00
        /// variants. The hit count is still derived from the pre-D hit size.
        /// </summary>
        private bool ReadFromD_00_00_File(BinaryReader file)
        {
            int i;

            QUANT_ENVIRONMENT_PRE_D_00_00 quantEnv = new QUANT_ENVIRONMENT_PRE_D_00_00();

            file.BaseStream.Seek(0, SeekOrigin.Begin);

            // read in the file header
            header.nResults = file.ReadInt16();
            header.nTimeRefs = file.ReadInt16();
            header.nIstds = file.ReadUInt16();

            quantEnv.ReadPre_D_00_00_File(file);
            header.env.ConvertQuantEnvironment(quantEnv);
            // read in the record headers
            for (i = 0; i < header.nResults; i++)
            {
                QUANT_RSLT_FILE_REC recordBuffer = new QUANT_RSLT_FILE_REC();
                recordBuffer.ReadD_00_00_Format(file, quantEnv.internalVersionNum, i);
                this.mainResults.Add(recordBuffer);
            }

            long headerPosition = file.BaseStream.Length;
            long currentPosition = file.BaseStream.Position;
            long fileBalance = headerPosition - currentPosition;
            int nHits = (int)(fileBalance / QUANT_SINGLE_HIT.GetPre_D_00_00_Size());

            for (i = 0; i < nHits; i++)
            {
                QUANT_SINGLE_HIT hitBuffer = new QUANT_SINGLE_HIT();
                hitBuffer.ReadD_00_00_Format(file);
                this.alternateHits.Add(hitBuffer);
            }
            return true;
        }

        /// <summary>
        /// Uses the 2002 environment layout. Records are read without a version number or index,
        /// and the remaining bytes are divided by the 2002 hit size.
        /// </summary>
        private bool ReadFrom2002File(BinaryReader file)
        {
            int i;

            QUANT_ENVIRONMENT_2002 quantEnv = new QUANT_ENVIRONMENT_2002();

            file.BaseStream.Seek(0, SeekOrigin.Begin);

            // read in the file header
            header.nResults = file.ReadInt16();
            header.nTimeRefs = file.ReadInt16();
            header.nIstds = file.ReadUInt16();

            quantEnv.ReadFrom2002File(file);
            header.env.ConvertQuantEnvironment(quantEnv);
            // read in the record headers
            for (i = 0; i < header.nResults; i++)
            {
                QUANT_RSLT_FILE_REC recordBuffer = new QUANT_RSLT_FILE_REC();
                recordBuffer.Read2002Format(file);
                this.mainResults.Add(recordBuffer);
            }

            long headerPosition = file.BaseStream.Length;
            long currentPosition = file.BaseStream.Position;
            long fileBalance = headerPosition - currentPosition;
            int nHits = (int)(fileBalance / QUANT_SINGLE_HIT.Get2002Size());

            for (i = 0; i < nHits; i++)
            {
                QUANT_SINGLE_HIT hitBuffer = new QUANT_SINGLE_HIT();
                hitBuffer.Read2002Format(file);
                this.alternateHits.Add(hitBuffer);
            }
            return true;
        }

        private bool ReadFrom2009File(BinaryReader file)
        {
            // Rewinds so that Serialize starts at the class tag at byte 0.
            file.BaseStream.Seek(0, SeekOrigin.Begin);
            this.Serialize(file, QDB.QDB_CURRENT_VERSION_NUMBER);
            return true;
        }

        public void Save()
        {
            BinaryWriter bw = null;
            try
            {
                // FileMode.Create truncates any existing file before writing.
                FileStream outfile = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                // With Encoding.Unicode, any char or string written through this writer is stored
                // as UTF-16.
                bw = new BinaryWriter(outfile, Encoding.Unicode);
                Serialize(bw, QDB.QDB_CURRENT_VERSION_NUMBER);
            }
            catch (IOException)
            {
                // The failure is traced and passed on, so callers do not take a truncated file as saved.
                Trace.WriteLine(String.Format("Cannot Open Quant Database File: {0}", this.fileName));
                throw;
            }
            finally
            {
                if (bw != null)
                {
                    // Closing the writer also closes the FileStream it wraps.
                    bw.Close();
                    bw.Dispose();
                }
            }
        } // QUANT_RSLTFILE_MEMMAP::save()

        public void Load()
        {
            BinaryReader br = null;


            bool bRead = false;

            // Cleared before opening, so a failed open leaves both lists empty.
            mainResults.Clear();
            alternateHits.Clear();

            short internalVersionNumber;
            try
            {
                FileStream infile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(infile, Encoding.Unicode);
                // Every layout is checked for its version code at byte offset 0x26 (38).
                br.BaseStream.Seek(0x26, SeekOrigin.Begin);
                internalVersionNumber = br.ReadInt16();
            }
            catch (IOException)
            {
                if (br != null)
                {
                    br.Close();
                }
                Trace.WriteLine(String.Format("Cannot Open Quant Database File: {0}", fileName));
                return;
            }

            try
            {
                if (QDB.QUANT_DB_3_7_VERSION_CODE == internalVersionNumber)
                {
                    bRead = ReadFromPreD_00_00_File(br);
                }
                else if (QDB.QUANT_DB_3_75_VERSION_CODE == internalVersionNumber)
                {
                    bRead = ReadFromD_00_00_File(br);
                }
                else if (QDB.QUANT_DB_4_VERSION_CODE == internalVersionNumber)
                {
                    bRead = ReadFrom2002File(br);
                }
                else
                {
                    // Any code other than 3, 4 or 5, including 2009, is read as the current
                    // serialized format.
                    bRead = ReadFrom2009File(br);
                }

                if (!bRead)
                {
                    Trace.WriteLine(String.Format("Quant Database File Operation Failed in {0}", fileName));
                }
            }
            finally
            {
                // br is always set at this point because the open succeeded. Exceptions thrown
                // while parsing still propagate, after the reader is closed.
                br.Close();
            }
        } // load

        /// <summary>
        /// When bSecondPassHack is true, the existing results and hits are kept and only the header
        /// is replaced. The environment object is shared with quantDatabase, and the file is saved
        /// immediately under rsltFileName, which later Save and Load calls use as well.
        /// </summary>
        public void InitQuantResult(QUANT_QDB_MEMMAP quantDatabase, short numEntries, short nTimeRefs, ushort nIstds, string rsltFileName, bool bSecondPassHack)
        {
            QUANT_ENVIRONMENT quantEnv = quantDatabase.env;
            // When the lists are kept, their sizes need not match numEntries. Save writes the
            // actual list counts, not header.nResults.
            if (!bSecondPassHack)
            {
                mainResults.Clear();
                alternateHits.Clear();
            }
            header.nResults = numEntries;
            header.nTimeRefs = nTimeRefs;
            header.nIstds = nIstds;
            header.env = quantEnv;
            this.fileName = rsltFileName;
            // If Save throws, the header and fileName have already been changed.
            Save();
        } // QUANT_RSLTFILE_MEMMAP::initQuantResult()
    }// class
}// namespace
