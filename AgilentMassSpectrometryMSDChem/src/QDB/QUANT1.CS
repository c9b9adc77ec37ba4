using System;
using System.IO;
using System.Text;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// INTENTIONAL VIOLATION OF FXCOP RULES TO MIMIC THE OLD VENDOR FORMAT.
    /// Represents the QUANT_ENVIRONMENT structure prior to _D_00_00 version 
    /// See QUANT1.H for string buffer sizes.  
    /// </summary>
    public class QUANT_ENVIRONMENT_PRE_D_00_00
    {
        const int QUANT_INT_PARAM_FILE_LENGTH = 12;
        const int QUANT_UNITS_STRLEN = 8;
        const int QUANT_NUM_CALIB_LEVELS = 20;
        internal QUANT_ENVIRONMENT_PRE_D_00_00()
        {
            calStdFileName = new Byte[QUANT_NUM_CALIB_LEVELS][]; 
            for (int i = 0; i < calStdFileName.Length; i++)
            {
                calStdFileName[i] = new Byte[QUANT_INT_PARAM_FILE_LENGTH];
            }

            for (int i = 0; i < level_id.Length; i++)
            {
                this.level_id[i] = new QUANT_LEVEL_ID();
            }
        }


        internal void ReadPre_D_00_00_File(BinaryReader br)
        {
            this.refWin = br.ReadUInt32();
            this.refWinType = br.ReadInt16();
            this.nonRefWin = br.ReadUInt32();
            this.nonRefWinType = br.ReadInt16();
            this.corrWin = br.ReadUInt32();
            this.multiplier = br.ReadDouble();
            this.defSampleAmt = br.ReadDouble();
            this.internalVersionNum = br.ReadInt16();
            this.unused = br.ReadBytes(this.unused.Length);
            this.outputType = br.ReadInt16();
            this.toScreen = br.ReadUInt16();
            this.toPrinter = br.ReadUInt16();
            this.toFile = br.ReadUInt16();
            this.runMethod = br.ReadUInt16();
            this.rptFileName = br.ReadBytes(this.rptFileName.Length);
            this.singleCpndNum = br.ReadInt16();

            for (int i = 0; i < this.level_id.Length; i++)
            {
                this.level_id[i].ReadPre_D_00_00_File(br);
            }
            this.quantByHeight = br.ReadInt16();

            this.title = br.ReadBytes(this.title.Length);
            this.db_timestamp = br.ReadBytes(this.db_timestamp.Length);
            this.defUnitsStr = br.ReadBytes(this.defUnitsStr.Length);
            this.defCurveFit = br.ReadInt16();

            for (int i = 0; i < this.calStdFileName.Length; i++)
            {
                for (int j = 0; j < this.calStdFileName[i].Length; j++)
                {
                    this.calStdFileName[i][j] = br.ReadByte();
                }
            }
            this.rteint = br.ReadUInt16();
            this.rt_radius = br.ReadUInt32();
            this.paramFile = br.ReadBytes(this.paramFile.Length);
            this.defIstdConc = br.ReadDouble();
            for (int i = 0; i < this.unusedLvlConc.Length; i++)
            {
                this.unusedLvlConc[i] = br.ReadDouble();
            }
            this.calStdDirName = br.ReadBytes(this.calStdDirName.Length);
        }
        internal UInt32 refWin;
        internal Int16 refWinType;
        internal UInt32 nonRefWin;
        internal Int16 nonRefWinType;
        internal UInt32 corrWin;
        internal double multiplier;
        internal double defSampleAmt;
        internal Int16 internalVersionNum;
        internal byte[] unused = new byte[6];
        internal Int16 outputType;          /* BOTH, GRAPHICS or TEXT */
        internal UInt16 toScreen;
        internal UInt16 toPrinter;
        internal UInt16 toFile;
        internal UInt16 runMethod;

        internal byte[] rptFileName = new byte[80]; /* Output Rpt File Name */
        internal Int16 singleCpndNum;

        internal QUANT_LEVEL_ID[] level_id = new QUANT_LEVEL_ID[20];
        internal Int16 quantByHeight;
        internal byte[] title = new byte[50];
        internal byte[] db_timestamp = new byte[26];
        internal byte[] defUnitsStr = new byte[QUANT_UNITS_STRLEN];

        internal Int16 defCurveFit;
        internal Byte[][] calStdFileName;       /* buffer for  calibration standard data files*/
        internal UInt16 rteint; /* Use Retention time as integers only (TRUE or FALSE)*/
        internal UInt32 rt_radius;
        internal Byte[] paramFile = new Byte[QUANT_INT_PARAM_FILE_LENGTH+1];
        internal double defIstdConc;     /* default concentration of all internal standards or surrogate compounds */
        internal double[] unusedLvlConc = new double[20];      /* unused level concentrations.  Reserved for future use */
        internal byte[] calStdDirName = new byte[67];   /* buffer for calibration standards sub-directory */
        static internal int GetSize()
        {
            return (4 +
                    2 +
                    4 +
                    2 +
                    4 +
                    8 +
                    8 +
                    2 +
                    6 +
                    2 +
                    2 +
                    2 +
                    2 +
                    2 +
                    80 +
                    2 +
                    20 * QUANT_LEVEL_ID.GetSize() +
                    2 +
                    50 +
                    26 +
                    8 +
                    2 +
                    240 +
                    2 +
                    4 +
                    13 +
                    8 +
                    20 * 8 +
                    67 );


        }
    }
    /// <summary>
    /// Represents the QUANT_ENVIRONMENT structure of the 2002 version 
    /// See QUANT1.H for the structure.  
    /// </summary>
    public class QUANT_ENVIRONMENT_2002
    {
        const int QUANT_NUM_CALIB_LEVELS = 20;
        const int _MAX_PATH = 260;
        const int QUANT_UNITS_STRLEN = 8;
        internal QUANT_ENVIRONMENT_2002()
        {
            for (int i = 0; i < this.unusedLvlConc.Length; i++)
                unusedLvlConc[i] = 0.0;
            for (int i = 0; i < this.calStdFileName.Length; i++)
                this.calStdFileName[i] = new char[_MAX_PATH+1];

            for (int i = 0; i < this.level_id.Length; i++)
            {
                this.level_id[i] = new QUANT_LEVEL_ID();
            }

        }
        private Char[] ReadShorts(BinaryReader br, Int32 i32HowMany)
        {
            Int32 i;
            Char[] str = new Char[i32HowMany];
            for (i = 0; i < i32HowMany; i++)
            {
                UInt16 s = br.ReadUInt16();
                try
                {
                    str[i] = Convert.ToChar(s);
                }
                catch (ArgumentException)
                {
                    str[i] = '\0';
                }
            }
            return str;
        }

        internal void ReadFrom2002File(BinaryReader br)
        {
            this.refWin = br.ReadUInt32();
            this.refWinType = br.ReadInt16();
            this.nonRefWin = br.ReadUInt32();
            this.nonRefWinType = br.ReadInt16();
            this.corrWin = br.ReadUInt32();
            this.multiplier = br.ReadDouble();
            this.defSampleAmt = br.ReadDouble();
            this.internalVersionNum = br.ReadInt16(); 
            this.outputType = br.ReadInt16(); 
            this.toScreen = br.ReadUInt16(); 
            this.toPrinter = br.ReadUInt16(); 
            this.toFile = br.ReadUInt16();
            this.runMethod = br.ReadUInt16();

            this.rptFileName = ReadShorts(br, this.rptFileName.Length);
            this.singleCpndNum = br.ReadInt16();

            for (int i = 0; i < this.level_id.Length; i++)
            {
                this.level_id[i].Read2002File(br);
            }
            this.quantByHeight = br.ReadInt16();
            this.title = ReadShorts(br, this.title.Length);
            this.db_timestamp = ReadShorts(br, this.db_timestamp.Length);
            this.defUnitsStr = ReadShorts(br, this.defUnitsStr.Length);
            this.defCurveFit = br.ReadInt16();
            for (int i = 0; i < this.calStdFileName.Length; i++)
            {
                this.calStdFileName[i] = ReadShorts(br, calStdFileName[i].Length);
            }
            this.rteint = br.ReadUInt16();
            this.rt_radius = br.ReadUInt32();
            this.paramFile = ReadShorts(br, this.paramFile.Length);
            this.defIstdConc = br.ReadDouble();
            for (int i = 0; i < this.unusedLvlConc.Length; i++)
            {
                this.unusedLvlConc[i] = br.ReadDouble();
            }
            this.calStdDirName = ReadShorts(br, this.calStdDirName.Length);
        }

        internal UInt32 refWin;
        internal Int16 refWinType;
        internal UInt32 nonRefWin;
        internal Int16 nonRefWinType;
        internal UInt32 corrWin;
        internal double multiplier;
        internal double defSampleAmt;
        internal Int16 internalVersionNum;
        internal Char[] rptFileName = new Char[_MAX_PATH + 1]; /* Output Rpt File Name */
        internal Int16 singleCpndNum;
        internal QUANT_LEVEL_ID[] level_id = new QUANT_LEVEL_ID[20];
        internal Int16 quantByHeight;
        internal Int16 outputType;          /* BOTH, GRAPHICS or TEXT */
        internal UInt16 toScreen;
        internal UInt16 toPrinter;
        internal UInt16 toFile;
        internal UInt16 runMethod;
        internal Char[] title = new Char[50];
        internal Char[] db_timestamp = new Char[26];
        internal Char[] defUnitsStr = new Char[QUANT_UNITS_STRLEN];
        internal Int16 defCurveFit;

        internal Char[][] calStdFileName = new Char[20][];       /* buffer for  calibration standard data files*/
        internal UInt16 rteint; /* Use Retention time as integers only (TRUE or FALSE)*/
        internal UInt32 rt_radius;
        internal Char[] paramFile = new Char[_MAX_PATH + 1];
        internal double defIstdConc;     /* default concentration of all internal standards or surrogate compounds */
        internal double[] unusedLvlConc = new double[20];      /* unused level concentrations.  Reserved for future use */
        internal Char[] calStdDirName = new Char[_MAX_PATH + 1];   /* buffer for calibration standards sub-directory */
        static internal Int64 GetSize()
        {
            return (2 * (_MAX_PATH + 1) +
                    4 +
                    2 +
                    4 +
                    2 +
                    4 +
                    8 +
                    8 +
                    2 +
                    2 +
                    2 +
                    2 +
                    2 +
                    2 +
                    2 +
                    QUANT_NUM_CALIB_LEVELS * QUANT_LEVEL_ID.GetSize() +
                    2 +
                    100 +
                    52 +
                    16 +
                    2 +
                    QUANT_NUM_CALIB_LEVELS * (_MAX_PATH + 1) * 2 +
                    2 +
                    4 +
                    (_MAX_PATH + 1) * 2 +
                    8 +
                    (QUANT_NUM_CALIB_LEVELS) * 8 +
                    (_MAX_PATH + 1) * 2);
        }
    }

        /// <summary>
    /// Internal Environment Record of the Quant DB
    /// </summary>
    public class QUANT_ENVIRONMENT
    {
        const int QUANT_NUM_CALIB_LEVELS = 20;
        bool m_bUseRTEINT;

        uint m_refWin;      // time range to search for peak/response 
        short m_refWinType;
        uint m_nonRefWin;   // time range to search for compound with no reference 
        short m_nonRefWinType;
        uint m_corrWin;     // window for correct compound in retention time
        double m_multiplier;
        double m_defIstdConc;
        double m_defSampleAmt;
        short m_internalVersionNum;
        short m_outputType;
        ushort m_toPrinter;
        ushort m_toFile;
        ushort m_toScreen;
        string m_rptFileName;
        ushort m_runMethod;
        short m_singleCpndNum;
        short m_quantByHeight;
        ushort m_defCurveFit;
        uint m_rt_radius;

        public bool UseRTEINT
        {
            get { return m_bUseRTEINT; }
            set { m_bUseRTEINT = value; }
        }

        public uint refWin
        {
            get { return m_refWin; }
            set { m_refWin = value; }
        }
        public short refWinType
        {
            get { return m_refWinType;}
            set { m_refWinType = (short)((value == 0) ? 0 : 1); } 
        }
        public uint nonRefWin
        {
            get {return m_nonRefWin;}
            set { m_nonRefWin = value; } 
        }
        public short nonRefWinType
        {
            get { return m_nonRefWinType; }
            set { m_nonRefWinType = (short)((value != 0) ? 1 : 0); }
        }
        public uint corrWin
        {
            get { return m_corrWin; }
            set { m_corrWin = value; }
        }
        public double multiplier
        {
            get { return m_multiplier; } 
            set { m_multiplier = value; }
        }
        public double defIstdConc
        {
            get { return m_defIstdConc; }
            set { m_defIstdConc = value; }
        }
        public double defSampleAmt
        {
            get { return m_defSampleAmt; }
            set { m_defSampleAmt = value; }
        }
        public short internalVersionNum
        {
            get { return m_internalVersionNum; }
            set { m_internalVersionNum = value; }
        }
        public short outputType
        {
            get { return m_outputType; }
            set { m_outputType = Math.Min((short)4,
                value); m_outputType = Math.Max((short)0,
                m_outputType); }
        }
        public ushort toPrinter
        {
            get { return m_toPrinter; }
            set { m_toPrinter = (ushort)((value == 0) ? 0 : 1); }
        }
        public ushort toFile
        {
            get { return m_toFile; }
            set { m_toFile = (ushort)((value == 0) ? 0 : 1); }
        }
        public ushort toScreen
        {
            get{return m_toScreen;}
            set { m_toScreen = (ushort)((value == 0) ? 0 : 1); }
        }
        public string rptFileName
        {
            get { return m_rptFileName; }
            set {m_rptFileName = value;}
        }
        public ushort runMethod
        {
            get { return m_runMethod; }
            set { m_runMethod = (ushort)((value == 0) ? 0 : 1); }
        }
        public short singleCpndNum
        {
            get { return m_singleCpndNum; }
            set { m_singleCpndNum = value; }
        }
        public string[] level_id = new string[20];
        public short quantByHeight
        {
            get { return m_quantByHeight; }
            set { m_quantByHeight = (short)((value == 0) ? 0 : 1); }
        }
        public string title = string.Empty;
        public string db_timestamp = string.Empty;
        public string defUnitsStr = string.Empty;
        public ushort defCurveFit
        {
            get { return m_defCurveFit; }
            set { short val = (short)Math.Min((ushort)4,
                value); val = (short)Math.Max((short)0, val); m_defCurveFit = (ushort)val;}
        }
        public string[] calStdFileName = new string[QUANT_NUM_CALIB_LEVELS];
        public uint rt_radius
        {
            get { return m_rt_radius; }
            set { m_rt_radius = value; }
        }
        public string paramFile = string.Empty;
        public double[] unusedLvlConc = new double[20];
        public string calStdDirName = string.Empty;
        public QUANT_ENVIRONMENT()
        {
            for (int i=0; i<this.unusedLvlConc.Length; i++)
            {
                unusedLvlConc[i] = 0.0;
            }
        }
        /// <summary>
        /// copy constructor
        /// </summary>
        private QUANT_ENVIRONMENT(QUANT_ENVIRONMENT other)
        {
            Clone(other);
        }
        public void Serialize(object archive, Int32 nVersion)
        {
            if (archive is BinaryWriter)
            {
                BinaryWriter writer = archive as BinaryWriter;
                writer.Write(this.refWin);
                writer.Write(this.refWinType);
                writer.Write(this.nonRefWin);
                writer.Write(this.nonRefWinType);
                writer.Write(this.corrWin);
                writer.Write(this.multiplier);
                writer.Write(this.defSampleAmt);
                writer.Write(this.internalVersionNum);
                writer.Write(this.outputType);
                writer.Write(this.toScreen); 
                writer.Write(this.toPrinter);
                writer.Write(this.toFile);
                writer.Write(this.runMethod);
                QDB.WriteCStringW(writer, this.rptFileName);
                writer.Write(this.singleCpndNum);
                for (int i = 0; i < this.level_id.Length; i++)
                {
                    QDB.WriteCStringW(writer, this.level_id[i]);
                }
                writer.Write(this.quantByHeight);
                QDB.WriteCStringW(writer, this.title);
                QDB.WriteCStringW(writer, this.db_timestamp);
                QDB.WriteCStringW(writer, this.defUnitsStr);
                writer.Write(this.defCurveFit);
                for (int i = 0; i < this.calStdFileName.Length; i++)
                {
                    QDB.WriteCStringW(writer, this.calStdFileName[i]);
                }
                UInt16 uTemp = (UInt16)(this.m_bUseRTEINT ? 1 : 0);
                writer.Write(uTemp);
                writer.Write(this.rt_radius);
                    QDB.WriteCStringW(writer, this.paramFile);
                writer.Write(this.defIstdConc);
                for (int i = 0; i < this.unusedLvlConc.Length; i++)
                {
                    writer.Write(this.unusedLvlConc[i]);
                }
                QDB.WriteCStringW(writer, this.calStdDirName);
            }
            else if (archive is BinaryReader)
            {
                BinaryReader reader = archive as BinaryReader;
                this.refWin = reader.ReadUInt32();
                this.refWinType = reader.ReadInt16();
                this.nonRefWin = reader.ReadUInt32();
                this.nonRefWinType = reader.ReadInt16();
                this.corrWin = reader.ReadUInt32();
                this.multiplier = reader.ReadDouble();
                this.defSampleAmt = reader.ReadDouble();
                this.internalVersionNum = reader.ReadInt16();
                this.outputType = reader.ReadInt16();
                this.toScreen = reader.ReadUInt16();
                this.toPrinter = reader.ReadUInt16();
                this.toFile = reader.ReadUInt16();
                this.runMethod = reader.ReadUInt16();
                this.rptFileName = QDB.ReadCStringW(reader);
                this.singleCpndNum = reader.ReadInt16();
                for (int i = 0; i < this.level_id.Length; i++)
                {
                    this.level_id[i] = QDB.ReadCStringW(reader);
                }
                this.quantByHeight = reader.ReadInt16();
                this.title = QDB.ReadCStringW(reader);
                this.db_timestamp = QDB.ReadCStringW(reader);
                this.defUnitsStr = QDB.ReadCStringW(reader);
                this.defCurveFit = reader.ReadUInt16();
                for (int i = 0; i < this.calStdFileName.Length; i++)
                {
                    this.calStdFileName[i] = QDB.ReadCStringW(reader);
                }
                UInt16 uTemp;
                uTemp= reader.ReadUInt16();
                this.m_bUseRTEINT = (0 == uTemp) ? false : true;
                this.rt_radius = reader.ReadUInt32();
                this.paramFile = QDB.ReadCStringW(reader);
                this.defIstdConc = reader.ReadDouble();
                for (int i = 0; i < this.unusedLvlConc.Length; i++)
                {
                    this.unusedLvlConc[i] = reader.ReadDouble();
                }
                this.calStdDirName = QDB.ReadCStringW(reader);
            }
        }
        string GetStringUpToNullCharacter(System.Text.Encoding encoding, byte[] charBuffer)
        {

            int zeroIndex;

            
            for (zeroIndex = 0; zeroIndex < charBuffer.Length; zeroIndex++)
            {   if ( 0 == charBuffer[zeroIndex])
                    break;
            }

            int numEncodedBytes = zeroIndex;

            if ( 0 < numEncodedBytes)
                return encoding.GetString(charBuffer, 0, numEncodedBytes);
            else 
                return string.Empty;

        }

        string GetStringUpToNullCharacter(char[] charBuffer)
        {
            System.Text.StringBuilder sb = new StringBuilder(40);
            for (int i=0; i<charBuffer.Length; i++)
            {   if ( 0 == charBuffer[i])
                    break;
                sb.Append(charBuffer[i]);
            }
            return sb.ToString();
        }
        public void ConvertQuantEnvironment(QUANT_ENVIRONMENT_PRE_D_00_00 pOldEnv)
        {
            int i;
            string sID;
            System.Text.Encoding encoding = new ASCIIEncoding();
            this.refWin = pOldEnv.refWin;
            this.refWinType = pOldEnv.refWinType;
            this.nonRefWin = pOldEnv.nonRefWin;
            this.nonRefWinType = pOldEnv.nonRefWinType;
            this.corrWin = pOldEnv.corrWin;
            this.multiplier = pOldEnv.multiplier;
            this.defSampleAmt = pOldEnv.defSampleAmt;
            this.outputType = pOldEnv.outputType;
            this.toScreen = pOldEnv.toScreen;
            this.toPrinter = pOldEnv.toPrinter;
            this.toFile = pOldEnv.toFile;
            this.runMethod = pOldEnv.runMethod;
            this.rptFileName = GetStringUpToNullCharacter(encoding, pOldEnv.rptFileName);
            this.singleCpndNum = pOldEnv.singleCpndNum;
            this.quantByHeight = pOldEnv.quantByHeight;
            this.title = GetStringUpToNullCharacter(encoding, pOldEnv.title);
            this.db_timestamp = GetStringUpToNullCharacter(encoding, pOldEnv.db_timestamp);
            this.defUnitsStr = GetStringUpToNullCharacter(encoding, pOldEnv.defUnitsStr);
            this.defCurveFit = (ushort)pOldEnv.defCurveFit;
            for (i = 0; i < QUANT_NUM_CALIB_LEVELS; i++)
            {
                this.calStdFileName[i] = GetStringUpToNullCharacter(encoding, pOldEnv.calStdFileName[i]);
                pOldEnv.level_id[i].GetID(out sID);
                this.level_id[i] = sID;
            }
            this.m_bUseRTEINT = (0 == pOldEnv.rteint) ? false : true;
            this.rt_radius = pOldEnv.rt_radius;
            this.paramFile = GetStringUpToNullCharacter(encoding, pOldEnv.paramFile);
            this.defIstdConc = pOldEnv.defIstdConc;
            this.calStdDirName = GetStringUpToNullCharacter(encoding, pOldEnv.calStdDirName);
            this.internalVersionNum = QDB.QUANT_DB_4_VERSION_CODE;
        }
        public void ConvertQuantEnvironment(QUANT_ENVIRONMENT_2002 pOldEnv)
        {
            this.refWin = pOldEnv.refWin;
            this.refWinType = pOldEnv.refWinType;
            this.nonRefWin = pOldEnv.nonRefWin;
            this.nonRefWinType = pOldEnv.nonRefWinType;
            this.corrWin = pOldEnv.corrWin;
            this.multiplier = pOldEnv.multiplier;
            this.defSampleAmt = pOldEnv.defSampleAmt;
            this.outputType = pOldEnv.outputType;
            this.toScreen = pOldEnv.toScreen;
            this.toPrinter = pOldEnv.toPrinter;
            this.toFile = pOldEnv.toFile;
            this.runMethod = pOldEnv.runMethod;
            this.rptFileName = new string(pOldEnv.rptFileName);
            this.singleCpndNum = pOldEnv.singleCpndNum;
            this.quantByHeight = pOldEnv.quantByHeight;
            this.title = new string(pOldEnv.title);
            this.db_timestamp = new string(pOldEnv.db_timestamp);
            this.defUnitsStr = new string(pOldEnv.defUnitsStr);
            this.defCurveFit = (ushort)pOldEnv.defCurveFit;
            for (int i = 0; i < QUANT_NUM_CALIB_LEVELS; i++)
            {
                this.calStdFileName[i] = GetStringUpToNullCharacter(pOldEnv.calStdFileName[i]);
                string sID;
                pOldEnv.level_id[i].GetID(out sID);
                this.level_id[i] = sID;
            }
            this.m_bUseRTEINT = (0 == pOldEnv.rteint) ? false : true;
            this.rt_radius = pOldEnv.rt_radius;
            this.paramFile = new string(pOldEnv.paramFile);
            this.defIstdConc = pOldEnv.defIstdConc;
            this.calStdDirName = new string(pOldEnv.calStdDirName);
            this.internalVersionNum = QDB.QUANT_DB_4_VERSION_CODE;
        }
        private void Clone(QUANT_ENVIRONMENT source)
        {
            this.refWin = source.refWin;
            this.refWinType = source.refWinType;
            this.nonRefWin = source.nonRefWin;
            this.nonRefWinType = source.nonRefWinType;
            this.corrWin = source.corrWin;
            this.multiplier = source.multiplier;
            this.defSampleAmt = source.defSampleAmt;
            this.internalVersionNum = source.internalVersionNum;
            this.outputType = source.outputType;
            this.toScreen = source.toScreen;
            this.toPrinter = source.toPrinter;
            this.toFile = source.toFile;
            this.runMethod = source.runMethod;
            this.rptFileName = source.rptFileName;
            this.singleCpndNum = source.singleCpndNum;
            for (int i = 0; i < this.level_id.Length; i++)
            {
                this.level_id[i] = source.level_id[i];
            }
            this.quantByHeight = source.quantByHeight;
            this.title = source.title;
            this.db_timestamp = source.db_timestamp;
            this.defUnitsStr = source.defUnitsStr;
            this.defCurveFit = source.defCurveFit;
            for (int i = 0; i < this.calStdFileName.Length; i++)
            {
                this.calStdFileName[i] = source.calStdFileName[i];
            }
            this.UseRTEINT = source.UseRTEINT;
            this.rt_radius = source.rt_radius;
            this.paramFile = source.paramFile;
            this.defIstdConc = source.defIstdConc;
            for (int i = 0; i < this.unusedLvlConc.Length; i++)
            {
                this.unusedLvlConc[i] = source.unusedLvlConc[i];
            }
            this.calStdDirName = source.calStdDirName;
        }

    }

    /// <summary>
    /// QUANT_TARGET_ADDITIONAL_INFO structure stripped of inactive qualifier fields.
    /// </summary>
    class QUANT_TARGET_ADDITIONAL_INFO_PRE_D_00_00
    {
        internal UInt16 unused;
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        {
            this.unused = br.ReadUInt16();
            this.paramFile = br.ReadBytes(this.paramFile.Length);
        }

        internal Byte[] paramFile = new Byte[QDB.QUANT_INT_PARAM_FILE_LENGTH + 1];
    }
    /// <summary>
    /// QUANT_QUALIFIER_ADDITIONAL_INFO structure stripped of inactive qualifier fields.
    /// </summary>
    class QUANT_QUALIFIER_ADDITIONAL_INFO_PRE_D_00_00
    {
        internal UInt16 areaSum;
        internal UInt16 pct_uncertain;
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        {
            this.areaSum = br.ReadUInt16();
            this.paramFile = br.ReadBytes(this.paramFile.Length);
            this.pct_uncertain = br.ReadUInt16();
        }
        internal Byte[] paramFile = new Byte[QDB.QUANT_INT_PARAM_FILE_LENGTH + 1];
    }

    class QUANT_AUX_REPORTING_INFO_PRE_D_00_00
    {
        internal QUANT_AUX_REPORTING_INFO_PRE_D_00_00()
        {
            for (int i = 0; i < this.userDefString.Length; i++)
            {
                this.userDefString[i] = new Byte[(int)QDB.QUANT_USER_STRING_MAX];
            }
        }
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        { 
            for (int i=0; i<this.auxRep.Length; i++)
            {
                this.auxRep[i] = br.ReadDouble();
            }
            this.cpndType = br.ReadBytes(this.cpndType.Length);
            this.casNo = br.ReadBytes(this.casNo.Length);
            this.msDBname = br.ReadBytes(this.msDBname.Length);
            this.entryNo = br.ReadInt32();
            for (int i=0; i<this.userDefString.Length; i++)
            {
                for (int i2 = 0; i2 < this.userDefString[i].Length; i2++)
                {
                    this.userDefString[i][i2] = br.ReadByte();
                }
            }
        }

        internal Int32 entryNo;
        internal double[] auxRep = new double[18];
        internal Byte[] cpndType = new Byte[8];
        internal Byte[] casNo = new Byte[12];
        internal Byte[] msDBname = new Byte[12];
        internal Byte[][] userDefString = new Byte[3][];
    }
    class QUANT_QUALIFIER_ION_PRE_D_00_00
    {
        internal UInt16 mz;
        internal UInt16 rel_response;
        internal void Read2002Format(BinaryReader br)
        {
            this.ReadPre_D_00_00_Format(br);
        }
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        {
            this.mz = br.ReadUInt16();
            this.rel_response = br.ReadUInt16();
        }
        static internal Int16 GetSize()
        {
            return (2 + 2);
        }
    }
    class QUANT_TARGET_SIGNAL_PRE_D_00_00
    {
        internal Int16 mz;
        internal UInt32 actual_rt;
        internal void Read2002Format(BinaryReader br)
        {
            this.ReadPre_D_00_00_Format(br);
        }
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        {
            this.mz = br.ReadInt16();
            this.actual_rt = br.ReadUInt32();
        }
        static internal Int32 GetSize()
        {
            return (2 + 4);
        }
    }
    class QUANT_CALIB_LEVEL_INFO_PRE_D_00_00
    {
        internal double conc;
        internal double response;
        internal UInt16 avg_counter;
        internal void Read2002Format(BinaryReader br)
        {
            this.ReadPre_D_00_00_Format(br);
        }
        internal void ReadPre_D_00_00_Format(BinaryReader br)
        {
            this.conc = br.ReadDouble();
            this.response = br.ReadDouble();
            this.avg_counter = br.ReadUInt16();
        }
        static internal Int32 GetSize()
        {
            return (8 + 8 + 2);
        }
    }

}
