/*
 * Builds a FilterCommand for an AutoFilter in one of several modes chosen by constructor. The
 * modes are: reapply filters, clear a column, toggle AutoFilter on a range, apply-and-replace with
 * value criteria on a range, or filter a column by value, fill, color or conditional-format icon.
 * Each constructor sets at most one mode flag, and GetCommand checks the flags in a fixed order
 * before falling back to the base class's sortOn for plain filters. The Worksheet override uses
 * the AutoFilter's own sheet when there is one.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class RangeFilterCommand : FilterSortBaseCommand
    {
        private Worksheet _worksheet;
        private bool _isToggleAutoFilter;
        private bool _isReplace;
        private bool _isReApply;
        internal object ValueFilterCreteria { get; set; }
        internal object ValueFilterCreteria2 { get; set; }
        internal AutoFilterOperator AutoFilterOperator { get; set; }
        internal bool IsCleared { get; set; }
        internal Reference Range { get; set; }

        internal RangeFilterCommand(AutoFilter autoFilter, int columnindex, Fill fill) : base(autoFilter, columnindex, fill) { }

        internal RangeFilterCommand(AutoFilter autoFilter, int columnindex, Color color) : base(autoFilter, columnindex, color) { }

        internal RangeFilterCommand(AutoFilter autoFilter, int columnindex, CfIcon icon) : base(autoFilter, columnindex, icon) { }

        internal RangeFilterCommand(AutoFilter autoFilter, int columnindex, bool isClear = false) : base(autoFilter, columnindex)
        {
            this.IsCleared = isClear;
        }

        /// <summary>
        /// Uses column index -1; GetCommand also passes -1 for this mode regardless of sortIndex.
        /// </summary>
        internal RangeFilterCommand(AutoFilter autoFilter) : base(autoFilter, -1)
        {
            this._isReApply = true;
        }

        internal RangeFilterCommand(AutoFilter autoFilter, int columnindex, object criteria1, AutoFilterOperator autoFilterOperator, object criteria2) : base(autoFilter, columnindex)
        {
            ValueFilterCreteria = criteria1;
            ValueFilterCreteria2 = criteria2;
            this.AutoFilterOperator = autoFilterOperator;
        }

        internal RangeFilterCommand(AutoFilter autoFilter, Worksheet worksheet, Reference range, int columnindex, object criteria1, AutoFilterOperator autoFilterOperator, object criteria2) : base(autoFilter, columnindex)
        {
            ValueFilterCreteria = criteria1;
            ValueFilterCreteria2 = criteria2;
            this.AutoFilterOperator = autoFilterOperator;
            this._worksheet = worksheet;
            this.Range = range;
            this._isReplace = true;
        }

        /// <summary>
        /// The stored worksheet is what the Worksheet getter returns when AutoFilter is null, and
        /// together with Range it feeds the Toggle action.
        /// </summary>
        internal RangeFilterCommand(AutoFilter autoFilter, Worksheet worksheet, Reference range) : base(autoFilter, -1)
        {
            this._worksheet = worksheet;
            this.Range = range;
            this._isToggleAutoFilter = true;
        }

        /// <summary>
        /// Prefers the AutoFilter's own worksheet. The _worksheet field is set only by the replace
        /// and toggle constructors and is the fallback when AutoFilter is null; otherwise the
        /// result is null.
        /// </summary>
        protected override Worksheet Worksheet
        {
            get
            {
                if (this.AutoFilter == null)
                {
                    return this._worksheet;
                }

                return this.AutoFilter.Worksheet;
            }
        }

        /// <summary>
        /// Mode flags are checked in the priority order reapply, clear, toggle, replace, so if
        /// several were set the earliest wins; only when none is set does sortOn pick the filter
        /// kind. Reapply and clear pass an empty Reference and no worksheet, whereas toggle and
        /// replace pass Worksheet and Range.
        /// </summary>
        internal override Command GetCommand()
        {
            FilterCommand command;
            if (this._isReApply)
            {
                command = new FilterCommand(this.AutoFilter, -1, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ReApply, null, AutoFilterOperator.And, null, null, new Reference());
            }
            else if (this.IsCleared)
            {
                command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.Clear, null, AutoFilterOperator.And, null, null, new Reference());
            }
            else if (this._isToggleAutoFilter)
            {
                command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.Toggle, null, AutoFilterOperator.And, null, this.Worksheet, this.Range);
            }
            else if (this._isReplace)
            {
                command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ApplyAndReplace, this.ValueFilterCreteria, this.AutoFilterOperator, this.ValueFilterCreteria2, this.Worksheet, this.Range);
            }
            else
            {
                // Value uses the stored criteria and operator. Fill, Color and CFIcon pass the
                // base class's stored value with ByColor, ByCellColor or ByCellIcon respectively.
                // Any other sortOn yields null, so the caller gets no command.
                switch (this.sortOn)
                {
                    case SortOn.Value:
                        command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ApplyFilter, this.ValueFilterCreteria, this.AutoFilterOperator, this.ValueFilterCreteria2);
                        break;
                    case SortOn.Fill:
                        command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ApplyFilter, fill, AutoFilterOperator.ByColor);
                        break;
                    case SortOn.Color:
                        command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ApplyFilter, color, AutoFilterOperator.ByCellColor);
                        break;
                    case SortOn.CFIcon:
                        command = new FilterCommand(this.AutoFilter, this.sortIndex, GrapeCity.Spreadsheet.Commands.AutoFilterActions.ApplyFilter, cfIcon, AutoFilterOperator.ByCellIcon);
                        break;
                    default:
                        return null;
                }
            }
            return command;
        }
    }
}
