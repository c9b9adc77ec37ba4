using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// Quant Data Base Item
    /// </summary>
    public class QUANT_QDB_MEMMAP 
    {
        // The following version codes are added for backward read compatibility
        internal const int QUANT_DB_3_7_VERSION_CODE = 3;     //HP Chemstation
        internal const int QUANT_DB_3_75_VERSION_CODE = 4;    //Performance Edition
        internal const int QUANT_DB_4_VERSION_CODE = 5;       //Not shipped, Developers only

        // Report types
        public const short QUANT_SUMMARY_REP = 0;
        public const short QUANT_DETAILED_NOGR_REP = 1;
        public const short QUANT_DETAILED_REP = 2;
        public const short QUANT_DETAILED_SNGL_REP = 3;
        public const short QUANT_AREAPCT_UNCALIB_REP = 4;

        //Compound finding filters
        public const int QUANT_ANY = 0;
        public const int QUANT_TIMEREF = 1;
        public const int QUANT_ISTD = 2;
        public const int QUANT_SELECT = 3;
        public QUANT_ENVIRONMENT env;
        public List<QUANT_CPNDENTRY> dbRec = new List<QUANT_CPNDENTRY>();

        /// <summary>
        /// Parameterless constructor leaves env null; Serialize creates it on read, so only a
        /// database that has been read, converted or given an env can be cleared or searched.
        /// </summary>
        public QUANT_QDB_MEMMAP()
        {
            // Executed only by QUANT_QDB_MEMHANDLE::LoadQuantDatabase

        }

        /// <summary>
        /// Create a new QDB memory mapping with an empy database record up to 
        /// a given initialize size in entries
        /// </summary>
        /// <param name="iInitialSizeInEntries">Should be a positive integer, otherwise will not allocate any space </param>
        public QUANT_QDB_MEMMAP(int iInitialSizeInEntries)
        {
            // A negative count makes the List constructor throw; zero gives an empty list that
            // grows on demand, so this sets capacity only, never the entry count.
            dbRec = new List<QUANT_CPNDENTRY>(iInitialSizeInEntries);
        }

        /// <summary>
        /// Get size of the quant method database
        /// </summary>
        /// <returns>
        /// Number of compound entries 
        /// </returns>
        public int GetSizeInEntries()
        {
            // The entry count is the list count, so it changes at once when entries are inserted,
            // removed or cleared.
            return dbRec.Count;
        }

        /// <summary>
        /// Serialize all fields of Quant Database
        /// </summary>
        /// <param name="archive">Binary Reader or Writer object </param>
        /// <param name="nVersion">database version number</param>
        /// <returns>
        /// Nothing - serialization feature
        /// </returns>
        internal void Serialize(object archive, int nVersion)
        {
            // Layout order is header, environment, entry count, then each entry; the read branch
            // must consume fields in exactly this order or every later field is misaligned.
            int iCount;
            int i = 0;

            BinaryReader filterIn = null;
            BinaryWriter filterOut = null;

            // The class header is written before the environment, and on read it is consumed first
            // so the stream is positioned at the environment.
            SerializeClass(archive);

            // A database built with the parameterless constructor has no env yet, so one is
            // created here before it serializes or is filled from the stream.
            if (env == null) env = new QUANT_ENVIRONMENT();
            env.Serialize(archive, nVersion);

            if (archive is BinaryWriter)
            {
                filterOut = archive as BinaryWriter;

                // The count is written as a 4-byte int, so reading files must use ReadInt32 to
                // match.
                iCount = dbRec.Count;
                filterOut.Write(iCount);

                for (i = 0; i < iCount; i++)
                {
                    QUANT_CPNDENTRY cpnd = dbRec[i];
                    cpnd.Serialize(archive, nVersion);
                }
            }
            else
            {
                // Any archive that is not a BinaryWriter is treated as a reader; passing another
                // type makes filterIn null and the read below throws.
                filterIn = archive as BinaryReader;

                // A negative stored count skips the loop and leaves no entries; a count larger
                // than the data ends in an end-of-stream exception.
                iCount = filterIn.ReadInt32();

                for (i = 0; i < iCount; i++)
                {
                    QUANT_CPNDENTRY cpnd = new QUANT_CPNDENTRY();
                    cpnd.Serialize(archive, nVersion);
                    // Read entries are appended, so reading into a database that already holds
                    // entries keeps the old ones ahead of the new.
                    dbRec.Add(cpnd);
                }
            }
        }

        /// <summary>
        /// Serialize Version field
        /// </summary>
        /// <param name="archive">binary reader or binary writer</param>
        /// <returns>none</returns>
        private void SerializeVersion(object archive)
        {
            // The stored version word is read only to advance the stream; its value is not checked
            // or kept.
            UInt16 wTemp;

            if ( archive is BinaryWriter)
            {
                BinaryWriter archiveOut = archive as BinaryWriter;
                // The same fixed version word is written on every save, whatever nVersion is
                // passed to Serialize.
                wTemp = 2009;
                archiveOut.Write(wTemp);
            }
            else
            {
                BinaryReader archiveIn = archive as BinaryReader;
                wTemp = archiveIn.ReadUInt16();
            }
        }      //Version


        /// <summary>
        /// Serilaize the class name when it is an existing serializable class
        /// </summary>
        /// <param name="archive">binary reader or binary writer</param>
        /// <returns>none</returns>
        private void SerializeClass(object archive)
        {
            // The header is two 0xFF bytes, the version word, a 16-bit name length and the ASCII
            // class name; for this name the length is 16, so the header is 2 + 2 + 2 + 16 = 22
            // bytes.
            byte[] mask,classname;
            UInt16 wCount;

            if (archive is BinaryWriter)
            {
                BinaryWriter archiveOut = archive as BinaryWriter;

                mask = new byte[2];
                mask[0] = 0xFF;
                mask[1] = 0xFF;
                archiveOut.Write(mask);

                SerializeVersion(archive);

                wCount = (UInt16)"QUANT_QDB_MEMMAP".Length;
                archiveOut.Write(wCount);
                ASCIIEncoding str2bytes = new ASCIIEncoding();
                classname = str2bytes.GetBytes("QUANT_QDB_MEMMAP");
                archiveOut.Write(classname);
            }
            else
            {
                BinaryReader archiveIn = archive as BinaryReader;

                // The marker and class name read back are not compared with what Serialize writes,
                // so a file of another class gets no header check here.
                mask = archiveIn.ReadBytes(2);

                SerializeVersion(archive);

                // Get Length of Array
                wCount = archiveIn.ReadUInt16();
                // Read stored length
                classname = archiveIn.ReadBytes(wCount);
            }
        }

        /// <summary>
        /// Read a quantitative method file save with Quant Performance Edition (v4.0)
        /// </summary>
        /// <param name="file">a binary reader for the quantitative database file, for example DA_Method.qdb</param>
        /// <returns>A quantitative database (evertything) stored in quant method file</returns>
        internal static QUANT_QDB_MEMMAP ReadFromD_00_00_File(BinaryReader file)
        {
            // This reads through the same converter as the older format, so both versions share
            // one reader.
            return ReadFromPre_D_00_00_File(file);
        }

        /// <summary>
        /// Read a quantitative method file created with Quant Revision A.03.00 and below (v3.7)
        /// </summary>
        /// <param name="file">a binary reader for the quantitative database file, for example DA_Method.qdb</param>
        /// <returns>A quantitative database (evertything) stored in quant method file</returns>
        internal static QUANT_QDB_MEMMAP ReadFromPre_D_00_00_File(BinaryReader file)
        {
            QUANT_QDB_MEMMAP qdb = null;
            QUANT_CPNDENTRY_PRE_D_00_00 pre_d_cpnd = new QUANT_CPNDENTRY_PRE_D_00_00();
            PRE_D_00_00_QDB_MEMMAP pre_D_qdb = new PRE_D_00_00_QDB_MEMMAP();

            UInt16 i;

            // The caller has already read the version word at offset 32, so the stream is rewound
            // to read the file from its start.
            file.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            pre_D_qdb.ReadPre_D_00_00_File(file,false);

            // The entry count comes from the old header as a 16-bit value, so at most 65535
            // compounds are converted.
            UInt16 qdb_size = pre_D_qdb.size_in_entries;

            qdb = new QUANT_QDB_MEMMAP(qdb_size);

            qdb.env = new QUANT_ENVIRONMENT();
            // The environment must be converted before the entries, because each entry conversion
            // is given the old database and its version number.
            qdb.env.ConvertQuantEnvironment(pre_D_qdb.env);

            for (i = 0; i < qdb_size; i++)
            {
                // One old-format record object is reused for every entry; it is read fresh each
                // time and converted into a new current entry.
                pre_d_cpnd.ReadPre_D_00_00_Format(file);
                QUANT_CPNDENTRY cpnd = new QUANT_CPNDENTRY();
                cpnd.ConvertQuantCmpdEntry(pre_d_cpnd, (int)pre_D_qdb.env.internalVersionNum, pre_D_qdb, (int)i);
                qdb.dbRec.Add(cpnd);
            }

            // After conversion the environment is marked with the current version code, so a later
            // save writes the current format.
            qdb.env.internalVersionNum = QDB.QUANT_DB_2009_VERSION_CODE;

            return qdb;
        }

        /// <summary>
        /// Reads a quantitative method file created my Quant Revision B.00.00+ (v4.0)
        /// </summary>
        /// <param name="file">a binary reader for the quantitative database file, for example DA_Method.qdb</param>
        /// <returns>A quantitative database (evertything) stored in quant method file</returns>
        internal static QUANT_QDB_MEMMAP ReadFrom2002File(BinaryReader file)
        {
            QUANT_QDB_MEMMAP qdb = null;
            QUANT_ENVIRONMENT_2002 quant_env = new QUANT_ENVIRONMENT_2002();
            QUANT_CPNDENTRY_2002 pre_d_cpnd = new QUANT_CPNDENTRY_2002();

            QUANT_CPNDENTRY cpnd=new QUANT_CPNDENTRY();

            file.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            // The entry count is worked out from the file length: the stream length minus the
            // environment size, divided by the entry size, rounded down. For example, an
            // environment of 1000 bytes, a file of 5000 bytes and entries of 400 bytes give 10
            // entries. Any trailing bytes smaller than one entry are ignored.
            Int32 qdbsize = (Int32)((file.BaseStream.Length - QUANT_ENVIRONMENT_2002.GetSize()) / QUANT_CPNDENTRY_2002.GetSize());
            qdb = new QUANT_QDB_MEMMAP(qdbsize);

            quant_env.ReadFrom2002File(file);
            qdb.env = new QUANT_ENVIRONMENT();
            qdb.env.ConvertQuantEnvironment(quant_env);

            // size of memory mapping in entries QUANT_QDB_MEMMAP::size_in_entries
            file.ReadInt16();

            for (Int32 i = 0; i < qdbsize; i++)
            {
                pre_d_cpnd.Read2002Format(file);
                // A new entry is made for each record so no two list items share one object.
                cpnd = new QUANT_CPNDENTRY();
                cpnd.ConvertQuantCmpdEntry(pre_d_cpnd);
                qdb.dbRec.Add(cpnd);
            }

            qdb.env.internalVersionNum = QDB.QUANT_DB_2009_VERSION_CODE;

            return qdb;
        }

        /// <summary>
        /// Reads a quantitative method file created with Quant Revision B.01.00 and above (v5.0)
        /// </summary>
        /// <param name="file">a binary reader for the quantitative database file, for example DA_Method.qdb</param>
        /// <returns>A quantitative database (evertything) stored in quant method file</returns>
        internal static QUANT_QDB_MEMMAP ReadFrom2009File(BinaryReader file)
        {
            QUANT_QDB_MEMMAP qdb = null;

            // Unlike the older readers, this path has no conversion step, because Serialize reads
            // the current layout directly.
            file.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            qdb = new QUANT_QDB_MEMMAP();

            // The read uses the current version number whatever version word the file holds, so
            // the stored version is not used to choose a layout.
            qdb.Serialize(file, QDB.QDB_CURRENT_VERSION_NUMBER);

            qdb.env.internalVersionNum = QDB.QUANT_DB_2009_VERSION_CODE;

            return qdb;
        }

        /// <summary>
        /// Delete calibration levels in a range from Quant Method 
        /// </summary>
        /// <param name="levelStart">reference a starting index of calibration level to be deleted</param>
        /// <param name="levelEnd">reference a final index of calibration level to be deleted</param>
        /// <returns>Nothing
        /// </returns>
        public void DeleteCalibLvlRange(short levelStart, short levelEnd)
        {
            UInt16 usCount,usIndex;
            short ii;

            QUANT_ENVIRONMENT hEnv = this.env;

            // The range is inclusive at both ends; any index outside the level_id or
            // calStdFileName arrays throws, and if start is greater than end nothing is cleared.
            for (ii = levelStart; ii <= levelEnd; ++ii)
            {
                hEnv.level_id[ii] = "";
                hEnv.calStdFileName[ii] = "";
            }

            // The entry count is cut to 16 bits, so only the first 65535 compounds have their
            // levels cleared.
            usCount = (UInt16)this.GetSizeInEntries();
            for (usIndex = 0; usIndex < usCount; ++usIndex)
            {
                QUANT_CPNDENTRY hCpnd;
                // Fetching through GetCompoundNumber also stamps each entry's sequential record
                // number.
                this.GetCompoundNumber(usIndex, out hCpnd);
                for (ii = levelStart; ii <= levelEnd; ++ii)
                {
                    hCpnd.ClearCalibLevelInfo(ii);
                }
            }
        } //DeleteCalibLvlRange

        /// <summary>
        /// Get a compound entry given an sequential index
        /// </summary>
        /// <param name="usCpndNum0Based">sequential index starts from zero</param>
        /// <param name="phCpnd">out parameter; refercnece to a QUANT_CPNDENTRY specified by usCpndNum0Based</param>
        ///<returns>Nothing
        /// </returns>
        public void GetCompoundNumber(ushort usCpndNum0Based, out QUANT_CPNDENTRY phCpnd)
        {
            // Only the upper bound needs a check because the index is unsigned and cannot be
            // negative.
            if (usCpndNum0Based >= this.GetSizeInEntries())
            {
                throw new ApplicationException("Compound Nunber does not exist in Quant Database");
            }
            phCpnd = this.dbRec[usCpndNum0Based];
            // The entry's own sequence number is refreshed on every lookup; IsIstdAnalyte relies
            // on it, so an entry fetched straight from dbRec after an insert or delete may hold an
            // old position.
            phCpnd.sequentialRecordNumber = usCpndNum0Based;
        }

        /// <summary>
        /// Clear current quantitation database
        /// </summary>
        internal void ClearIndex()
        {
            this.dbRec.Clear();
        }

        // Clear a Quant method
        // 
        // @param fClearLevelsOnly: if is set to true, just clearing up calibration
        // @param fBatchMode: this function is invoked in Quant Edit (false) or in Quant Batch (true) 
        // @param msg: the cpnd name being deleted
        // @return: always true
        public bool ClearCpnds(bool fClearLevelsOnly, bool fBatchMode, string msg)
        {
            if (fClearLevelsOnly == false)
            {
                this.ClearIndex();
            }

            // Clear the calibration levels
            this.DeleteCalibLvlRange(0, 19);

            if (fClearLevelsOnly == false)
            {
                //Clear QUANT_ENVIRONMENT
                QUANT_ENVIRONMENT env = this.env;
                // top structure element
                env.refWin = (uint)1e3;
                env.refWinType = 1;
                env.nonRefWin = (uint)0.5e3;
                env.nonRefWinType = 1;
                env.corrWin = 1200;
                env.multiplier = 1.0;
                env.defSampleAmt = 0.0;
                // The literal 5 matches QUANT_DB_2009_VERSION_CODE in the comment beside it; if
                // that constant changes, this value no longer follows it.
                env.internalVersionNum = 5;                // QUANT_DB_2009_VERSION_CODE
                env.outputType = 0;       // QUANT_SUMMARY_REP
                env.toScreen = 1;          // TRUE
                env.toPrinter = 0;         // FALSE
                env.toFile = 0;            // FALSE
                env.runMethod = 0;
                // Identify each method in Quant Batch
                env.rptFileName = "";
                // Report file name if necessary
                env.singleCpndNum = 1;
                // RTE integrator use
                env.quantByHeight = 0;

                env.title = "";
                // Title
                env.db_timestamp = DateTime.MinValue.ToString();

                env.defUnitsStr = "";
                env.defCurveFit = 0;
                env.UseRTEINT = false;
                // The radius uses the same x1000 scaling as the windows: 30 * 1000 stores 30.0.
                env.rt_radius = 30 * (uint)1e3;

                env.paramFile = "";

                env.defIstdConc = 0.0;
                env.calStdDirName = "";
            }
            return true;
        }


        /// <summary>
        /// Get the 0-based index of the next cpnd (starting with nextCpndNum) 
        /// of the type indicated by cpndType argument 
        /// 
        /// This is a helper function used in QuantBatchDlg::FindCpnd() 
        /// 
        /// Its behavior is undefined when reaching the end of 
        /// compound list without finding requested compound type
        /// </summary>
        /// <param name="indexSize"></param>
        /// <param name="cpndType">IN: restrict searching in type of: TIMEREF or ISTD</param>
        /// <param name="nextCpndNum">IN/OUT starting cpnd number : OUT next cpnd which is a type of cpndType </param>
        /// <returns>None</returns>
        /// 
        public void GetNextCpnd(short indexSize, short cpndType, ref short nextCpndNum)
        {
            QUANT_CPNDENTRY cpnd;
            // The start index is cast to unsigned; a negative start becomes a large value so the
            // loop does not run, and the result wraps back to the same negative number.
            UInt16 iCurrentCpnd = (UInt16)nextCpndNum;

            // With QUANT_ANY the start index is returned unchanged; QUANT_SELECT and other values
            // go through the loop without matching anything and so return indexSize.
            if (cpndType != QUANT_ANY)
            {
                // When no match is found the loop ends with the index equal to indexSize, which is
                // what is returned; an indexSize above the entry count makes the lookup throw.
                for (; iCurrentCpnd < indexSize; iCurrentCpnd++)
                {
                    this.GetCompoundNumber(iCurrentCpnd, out cpnd);
                    if ((cpndType == QUANT_TIMEREF && cpnd.IsTimeReference) ||
                        (cpndType == QUANT_ISTD && cpnd.IsIstd))
                    {
                        break;
                    }
                }
            }

            nextCpndNum = (short)iCurrentCpnd;
        }

        /// <summary>
        /// Determine the sequential number of the closest preceding internal standard given 
        /// a sequential analyte index
        /// </summary>
        /// <param name="cpndSeqNumber"></param>
        /// <param name="pusRelatedIstdCpndNum"></param>
        /// <returns>pusRelatedIstdCpndNum can be used to lookup the related internal standard</returns>
        /// <remarks>To note, the return value of this function was void; to extend it, I made it returns true or false</remarks>
        public bool GetRelatedIstdCpndNum(UInt16 cpndSeqNumber, out UInt16 pusRelatedIstdCpndNum)
        {
            Int16 res = -1;
            QUANT_CPNDENTRY pCpnd;

            // Here use Int, since can't use an unsigned int for looping when
            // going all the way down to 0

            pusRelatedIstdCpndNum = 0;

            // size 0 means empty database and skip this block
            if (GetSizeInEntries() > 0)
            {
                // The search walks backward and includes the given compound itself, so an internal
                // standard counts as its own related standard. A signed counter is used so that i
                // can reach -1 and end the loop; indices above 32767 wrap negative and skip the
                // search.
                for (Int16 i = (Int16)cpndSeqNumber; i >= 0; i--)
                {
                    // An index at or beyond the entry count throws here; only an empty database is
                    // guarded against.
                    pCpnd = this.dbRec[i];
                    // if it is an internal standard, return its sequential index i
                    // An Internal standard will have a peak number and will not be -1 (None) or =0 (ISTD is a Timereference)
                    if (pCpnd.istd_peak_ != -1 && pCpnd.istd_peak_ != 0)
                    {
                        res = i;
                        break;
                    }
                }
            }

            // When nothing is found, false is returned and the out value stays 0, which is also a
            // valid index, so callers must check the return value.
            if (res < 0)
            {
                return false;
            }

            pusRelatedIstdCpndNum = (UInt16)res;
            return true;
        }

        /// <summary>
        /// Delete an entry from a Quantitation Database
        /// </summary>
        /// <param name="deletedEntryLoc">should be zero-bases, although technically a flexible feature</param>
        /// <remarks>Original code comes from QuantDB::DeleteCpnd</remarks>
        public void DeleteEntry(Int16 deletedEntryLoc)
        {
            // On an empty database the call does nothing, but any other index outside the list,
            // including a negative one, throws.
            if ( GetSizeInEntries() == 0 ) // empty database
                return;

            // Removing an entry shifts later entries down by one, so sequential record numbers are
            // stale until GetCompoundNumber is called again.
            dbRec.RemoveAt((int)deletedEntryLoc);
        }

        /// <summary>
        /// Set the database timestamp with current date and time
        /// </summary>
        public void SetDbTimeStamp()
        {
            // Only the date is stored, not the time of day, and it uses the current culture
            // format.
            env.db_timestamp = DateTime.Now.ToLongDateString();
        }

        /// <summary>
        /// Function to Insert an entry to a Quantitation Database
        /// </summary>
        /// <param name="hCpnd">a compound entry</param>
        /// <param name="newEntryLoc0Based">zero based index for the inserted location</param>
        /// <remarks>Original code come from QuantDB::InsertCpnd</remarks>
        public void InsertEntry(QUANT_CPNDENTRY hCpnd, Int16 newEntryLoc0Based)
        {
            // Inserting at the count appends; beyond it or below zero throws before the timestamp
            // changes.
            this.dbRec.Insert(newEntryLoc0Based, hCpnd);
            this.SetDbTimeStamp();
        }


        /// <summary>
        /// Function to replace and commit an entry to Quantitation Database
        /// </summary>
        /// <param name="hCpnd">a compound entry</param>
        /// <param name="entryNo">zero based index of the entry to be updated in the database</param>
        public void UpdateEntry(QUANT_CPNDENTRY hCpnd, Int16 entryNo)
        {
            // set the timestamp
            this.SetDbTimeStamp();

            this.dbRec[entryNo] = hCpnd;
        }


        /// <summary>
        /// Determine whether the given compound is an internal standard
        /// </summary>
        /// <param name="hCpnd">a compound entry from Quantitation Database</param>
        /// <returns>true if the given compound is an internal standard; otherwise return false</returns>
        public bool IsIstdAnalyte(QUANT_CPNDENTRY hCpnd)
        {
            UInt16 index;
            // This returns true whenever some internal standard sits at or before the entry's
            // recorded position, so it is true for analytes tied to one as well as for the
            // standards themselves.
            return this.GetRelatedIstdCpndNum(hCpnd.sequentialRecordNumber, out index);
        }

        //-------------------------------------
        public void GetRelatedIstd(QUANT_CPNDENTRY pCpnd, out QUANT_CPNDENTRY pRelatedIstdCpnd)
        {
            pRelatedIstdCpnd = null;
            UInt16 cpndIstdIndex = 0;

            // The second call repeats the search just done by IsIstdAnalyte in order to get the
            // index; the result stays null when none is found.
            if (this.IsIstdAnalyte(pCpnd) &&
                this.GetRelatedIstdCpndNum(pCpnd.sequentialRecordNumber,
                                      out cpndIstdIndex))
            {
                this.GetCompoundNumber(cpndIstdIndex, out pRelatedIstdCpnd);
            }
        }

        /// <summary>
        /// Clear up all information in Quantitation Database
        /// </summary>
        internal void MakeNull()
        {
            // Unlike ClearCpnds, every field is set to zero or empty, including the windows,
            // multiplier and version, and the compound list is emptied; env must already exist.
            QUANT_ENVIRONMENT qEnv = env;

            qEnv.UseRTEINT = false;

            qEnv.outputType = 0;  //QUANT_SUMMARY_REP;
            qEnv.toPrinter = 0;	// FALSE;
            qEnv.toFile = 0;		// FALSE;
            qEnv.toScreen = 0;		// FALSE;
            qEnv.singleCpndNum = 0;
            qEnv.rptFileName = "";
            qEnv.runMethod = 0;
            qEnv.quantByHeight = 0;
            qEnv.refWin = 0;
            qEnv.refWinType = 0;
            qEnv.nonRefWin = 0;
            qEnv.nonRefWinType = 0;
            qEnv.corrWin = 0;
            qEnv.multiplier = 0.0;
            qEnv.defIstdConc = 0.0;
            qEnv.defSampleAmt = 0.0;
            qEnv.internalVersionNum = 0;

            int i;
            // All level slots are cleared here by array length, not just the first 20 as in
            // ClearCpnds.
            for (i = 0; i < qEnv.calStdFileName.Length; i++)
            {
                qEnv.calStdFileName[i] = "";
            }
            qEnv.calStdDirName = "";
            for (i = 0; i < qEnv.level_id.Length; i++)
            {
                qEnv.level_id[i] = "";
            }
            qEnv.title = "";
            qEnv.rt_radius = 0;
            qEnv.db_timestamp = DateTime.MinValue.ToLongDateString();
            qEnv.defUnitsStr = "";
            qEnv.paramFile = "";
            qEnv.defCurveFit = 0;

            this.dbRec.Clear();
        }


    }
}
