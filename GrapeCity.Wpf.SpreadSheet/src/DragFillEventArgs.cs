/*
 * Event data for the drag-fill starting and started events. Both ranges start as Reference.Empty
 * and can only be set from this assembly, while handlers may set Cancel and ShowContextMenu.
 */
using System;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class DragFillEventArgs : EventArgs
    {
        internal DragFillEventArgs()
        {
            this.FillRange = this.SourceRange = Reference.Empty;
        }

        public bool Cancel { get; set; }

        public bool ShowContextMenu { get; set; }

        public Reference SourceRange { get; internal set; }

        public Reference FillRange { get; internal set; }
    }
}
