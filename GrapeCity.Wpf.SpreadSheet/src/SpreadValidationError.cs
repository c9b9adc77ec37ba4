/*
 * Holds one validation failure: its message, an optional exception and the cell it belongs to. Row
 * and column are -1 when not supplied. Only this assembly can change them or set MemberNames.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Wpf.SpreadSheet
{
    class SpreadValidationError
    {
        public SpreadValidationError(string errorContent, Exception exception, 
            int rowIndex = -1, int columnIndex = -1)
        {
            _errorContent = errorContent;
            _exception = exception;
            _rowIndex = rowIndex;
            _columnIndex = columnIndex;
        }

        string _errorContent;
        Exception _exception;
        /// <summary>
        /// The constructor always overwrites these initializers.
        /// </summary>
        int _rowIndex = -1;
        int _columnIndex = -1;


        public string ErrorContent => _errorContent;

        public Exception Exception => _exception;

        public int RowIndex
        {
            get => _rowIndex;
            internal set => _rowIndex = value;
        }

        public int ColumnIndex
        {
            get => _columnIndex;
            internal set => _columnIndex = value;
        }

        internal List<string> MemberNames { get; set; }
    }
}
