/*
 * Carries the worksheet and a flat array of row or column indexes whose size changed. BelnoRex
 * fills Indexes from GetArrIndex when it raises its row-height and column-width events.
 */
using System;
using System.Windows;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class AxisSizeChangedEventArgs:EventArgs
    {
        IWorksheet _worksheet;
        internal AxisSizeChangedEventArgs(IWorksheet worksheet,int[] indexes)
        {
            this.Indexes = indexes;
            _worksheet = worksheet;
        }
        public int[] Indexes { get; }

        public IWorksheet Worksheet
        {
            get { return _worksheet; }
        }
    }
}
