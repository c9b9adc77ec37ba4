/*
 * Holds five values: an IsAppending flag, a main row and column, and appending start and clear
 * locations. The four ints start at -1 until assigned and the flag starts false. Each property
 * only reads or writes its value, with no checks.
 */
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class AppendingParamInfo
    {
        public int RowMain 
        {
            get 
            {
                return this.rowMain;
            }
            set 
            {
                this.rowMain = value;
            }
        }
        public int ColumnMain
        {
            get
            {
                return this.columnMain;
            }
            set
            {
                this.columnMain = value;
            }
        }

        public int AppendingStartLocation
        {
            get
            {
                return this.appendingStartPosisition;
            }
            set
            {
                this.appendingStartPosisition = value;
            }
        }
        /// <summary>
        /// This one is an auto-property rather than field-backed, but it also starts at -1.
        /// </summary>
        public int AppendingClearLocation
        {
            get;
            set;
        } = -1;

        private bool isAppending;

        public bool IsAppending
        {
            get { return isAppending; }
            set { isAppending = value; }
        }

        private int appendingStartPosisition = -1;
        private int rowMain = -1;
        private int columnMain = -1;

    }
}
