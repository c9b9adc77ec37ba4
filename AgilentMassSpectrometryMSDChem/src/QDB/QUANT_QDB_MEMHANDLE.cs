using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// Quant Data Base Memory Address
    /// </summary>
    public class QUANT_QDB_MEMHANDLE
    {
        /// <summary>
        /// Stays null until a load succeeds; StoreQuantDatabase does nothing while it is null.
        /// </summary>
        private QUANT_QDB_MEMMAP pQDBBody;

        /// <summary>
        /// Load Quantitative Database(Method) from file
        /// </summary>
        /// <param name="pDatabaseContainer">Directory path string</param>
        /// <param name="pDatabaseComponent">file name</param>
        public void LoadQuantDatabase(string pDatabaseContainer, string pDatabaseComponent)
        {

            string pQuantDatabaseName;
            // The path is plain concatenation, so the directory must already end with a separator.
            GetQuantDBName(out pQuantDatabaseName, pDatabaseContainer, pDatabaseComponent);
            BinaryReader inFile;
            Int16 version = 0;

            try
            {
                // The stream opened here is not closed if the following seek or read throws.
                FileStream fs = new FileStream(pQuantDatabaseName, FileMode.Open, FileAccess.Read);
                inFile = new BinaryReader(fs, Encoding.Unicode);

                // The format version is a 16-bit value at byte offset 32; each reader rewinds to
                // offset 0 afterwards.
                inFile.BaseStream.Seek(32, System.IO.SeekOrigin.Begin);
                version = inFile.ReadInt16();
            }
            catch (IOException )
            {
                // Trace.WriteLine(string, string) treats the second argument as a category, so the
                // {0} placeholder is not filled in.
                Trace.WriteLine("Cannot Open Quant Database File: {0}", pQuantDatabaseName);
                throw;
            }

            // The old body is dropped before the reader is chosen, so if the reader throws the
            // handle keeps no database.
            if (this.pQDBBody != null)
            {
                this.pQDBBody = null;
            }

            // Handle Backward Compatibility
            if (Agilent.MassSpectrometry.MSDChem.QDB.QDB.QUANT_DB_3_7_VERSION_CODE == version)
            {
                pQDBBody = QUANT_QDB_MEMMAP.ReadFromPre_D_00_00_File(inFile); // HP ChemStation
            }
            else if (Agilent.MassSpectrometry.MSDChem.QDB.QDB.QUANT_DB_3_75_VERSION_CODE == version)
            {
                pQDBBody = QUANT_QDB_MEMMAP.ReadFromD_00_00_File(inFile); // Performance Edition
            }
            else if (Agilent.MassSpectrometry.MSDChem.QDB.QDB.QUANT_DB_4_VERSION_CODE == version)
            {
                pQDBBody = QUANT_QDB_MEMMAP.ReadFrom2002File(inFile);
            }
            else
            {
                //Read Quant data base file
                pQDBBody = QUANT_QDB_MEMMAP.ReadFrom2009File(inFile);
            }

            if (pQDBBody == null)
            {
                Trace.WriteLine( string.Format("Quant Database File Operation Failed in {0}",pQuantDatabaseName));
                // When no body is returned the file is left open.
                return;
            }
            else
            {
                inFile.Close();
            }
        }

        /// <summary>
        /// Get qunatitative database file name from its directory and file name
        /// </summary>
        /// <param name="quantDbName">out parameter for quantitative database name</param>
        /// <param name="pDatabaseContainer"> database file directory path string</param>
        /// <param name="pDatabaseComponent"> reference a file name</param>
        private void GetQuantDBName(out string quantDbName, string pDatabaseContainer, string pDatabaseComponent)
        {
            quantDbName = pDatabaseContainer + pDatabaseComponent;
        }

        // Store the quant database to file
        // 
        // @param pDatabaseContainer: reference a directory path string
        // @param pDatabaseComponent: reference a file name
        // @return: none
        public void StoreQuantDatabase(string pDatabaseContainer, string pDatabaseComponent)
        {
            if (null == this.pQDBBody)
            {
                return;
            }
            string pQuantDatabaseName;
            GetQuantDBName(out pQuantDatabaseName, pDatabaseContainer, pDatabaseComponent);
            BinaryWriter outFile;
            try
            {
                // Create truncates an existing file, so saving a smaller database over a larger file
                // leaves no old trailing bytes in place.
                FileStream theFs = new FileStream(pQuantDatabaseName, FileMode.Create, FileAccess.Write);
                outFile = new BinaryWriter(theFs, Encoding.Unicode);
            }
            catch (IOException)
            {
                Trace.WriteLine(string.Format("Cannot Open Quant Database File For Write: {0}", pQuantDatabaseName));
                return;
            }

            // The writer is not closed if Serialize throws, so the file stays open.
            pQDBBody.Serialize(outFile, Agilent.MassSpectrometry.MSDChem.QDB.QDB.QDB_CURRENT_VERSION_NUMBER);
            outFile.Close();
        }

        /// <summary>
        /// Read-only property for Quantitation database in memory
        /// </summary>
        public QUANT_QDB_MEMMAP GetQuantDB
        {
            get { return this.pQDBBody; }
        }
    }
}
