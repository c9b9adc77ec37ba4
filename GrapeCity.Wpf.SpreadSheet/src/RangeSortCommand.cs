/*
 * Turns a sort request into a SortCommand, either against an existing Sort object or against a
 * bare worksheet range. Each RangeSortCommand constructor records one of three things: a single
 * sort key (index, key kind, key value, order and orientation), a clear request, or, with index
 * -1, only the match-case, header and orientation options. GetCommand picks the SortCommand
 * factory from whether a Sort is held and whether the index is -1. RangeMultiSortCommand combines
 * an array of these into one multi-key SortCommand, taking the worksheet and Sort from the first
 * element.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class RangeSortCommand : FilterSortBaseCommand
    {
        protected internal SortOrder sortOrder;
        protected internal Sort sort;
        protected internal bool replace;
        protected internal bool matchCase;
        protected internal Reference range;
        protected internal SortOrientation sortOrientation;

        /// <summary>
        /// Indicates whether to cancel the sort.
        /// </summary>
        protected internal bool _clear;

        protected internal Worksheet _worksheet;
        protected internal bool hasHeader;

        /// <summary>
        /// Leaves every field at its default, so sort is null and _clear false unless a derived
        /// constructor such as RangeMultiSortCommand fills them.
        /// </summary>
        private protected RangeSortCommand()
        {
        }

        /// <summary>
        /// Marks the command as a clear request; GetCommand then returns SortCommand.Clear for this
        /// Sort and ignores every other field.
        /// </summary>
        public RangeSortCommand(Sort sort) : this()
        {
            _worksheet = sort.Worksheet;
            this.sort = sort;
            _clear = true;
            range = sort.Range;
        }

        /// <summary>
        /// The Sort-based constructors copy the worksheet and range from the Sort and set sortOn
        /// according to which overload was chosen; this one sorts by cell value.
        /// </summary>
        public RangeSortCommand(Sort sort, int sortIndex, SortOrder sortOrder, bool replace = true, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = sort.Worksheet;
            this.sort = sort;
            this.sortOn = SortOn.Value;
            this.sortOrder = sortOrder;
            this.sortIndex = sortIndex;
            this.replace = replace;
            range = sort.Range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Sort sort, int sortIndex, Fill fill, SortOrder sortOrder = SortOrder.Ascending, bool replace = true, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = sort.Worksheet;
            this.sort = sort;
            this.sortOn = SortOn.Fill;
            this.fill = fill;
            this.sortIndex = sortIndex;
            this.replace = replace;
            this.sortOrder = sortOrder;
            range = sort.Range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Sort sort, int sortIndex, Color color, SortOrder sortOrder = SortOrder.Ascending, bool replace = true, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = sort.Worksheet;
            this.sort = sort;
            this.sortOn = SortOn.Color;
            this.color = color;
            this.sortIndex = sortIndex;
            this.replace = replace;
            this.sortOrder = sortOrder;
            range = sort.Range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Sort sort, int sortIndex, CfIcon cfIcon, SortOrder sortOrder = SortOrder.Ascending, bool replace = true, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = sort.Worksheet;
            this.sort = sort;
            this.sortOn = SortOn.CFIcon;
            this.cfIcon = cfIcon;
            this.sortIndex = sortIndex;
            this.replace = replace;
            this.sortOrder = sortOrder;
            range = sort.Range;
            this.sortOrientation = sortOrientation;
        }

        /// <summary>
        /// Range-based constructors hold no Sort, so GetCommand uses the worksheet-and-range
        /// SortCommand factories; replace is always true here.
        /// </summary>
        public RangeSortCommand(Worksheet worksheet, Reference range, int sortIndex, SortOrder sortOrder, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = worksheet;
            this.sortOn = SortOn.Value;
            this.sortOrder = sortOrder;
            this.sortIndex = sortIndex;
            replace = true;
            this.range = range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Worksheet worksheet, Reference range, int sortIndex, Fill fill, SortOrder sortOrder = SortOrder.Ascending, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = worksheet;
            this.sortOn = SortOn.Fill;
            this.fill = fill;
            this.sortIndex = sortIndex;
            replace = true;
            this.sortOrder = sortOrder;
            this.range = range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Worksheet worksheet, Reference range, int sortIndex, Color color, SortOrder sortOrder = SortOrder.Ascending, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = worksheet;
            this.sortOn = SortOn.Color;
            this.color = color;
            this.sortIndex = sortIndex;
            replace = true;
            this.sortOrder = sortOrder;
            this.range = range;
            this.sortOrientation = sortOrientation;
        }

        public RangeSortCommand(Worksheet worksheet, Reference range, int sortIndex, CfIcon cfIcon, SortOrder sortOrder = SortOrder.Ascending, SortOrientation sortOrientation = SortOrientation.Row)
            : this()
        {
            _worksheet = worksheet;
            this.sortOn = SortOn.CFIcon;
            this.cfIcon = cfIcon;
            this.sortIndex = sortIndex;
            replace = true;
            this.sortOrder = sortOrder;
            this.range = range;
            this.sortOrientation = sortOrientation;
        }

        /// <summary>
        /// Index -1 marks an options-only entry: match case, header and orientation are kept while
        /// sortOn stays at the base default. Inside RangeMultiSortCommand this entry supplies those
        /// options. Executed alone with a Sort, it calls SortBy with index -1, the default sortOn
        /// and a null value.
        /// </summary>
        public RangeSortCommand(Worksheet worksheet, Sort sort, bool isMatchCase, SortOrientation sortOrientation, bool hasHeader)
            : this()
        {
            _worksheet = worksheet;
            this.sort = sort;
            matchCase = isMatchCase;
            this.sortIndex = -1;
            this.hasHeader = hasHeader;
            this.sortOrientation = sortOrientation;
        }

        /// <summary>
        /// Same options-only entry for a bare range; GetCommand on its own produces no command for
        /// it, because the range branch requires an index other than -1.
        /// </summary>
        public RangeSortCommand(Worksheet worksheet, Reference range, bool isMatchCase, SortOrientation sortOrientation, bool hasHeader)
            : this()
        {
            _worksheet = worksheet;
            this.range = range;
            matchCase = isMatchCase;
            this.sortIndex = -1;
            this.hasHeader = hasHeader;
            this.sortOrientation = sortOrientation;
        }

        protected override Worksheet Worksheet
        {
            get
            {
                return _worksheet;
            }
        }

        /// <summary>
        /// Returns the key value that matches sortOn, e.g. the Fill for SortOn.Fill. A value sort
        /// or any other kind yields null, which is what SortBy receives as the value for value
        /// keys.
        /// </summary>
        protected internal object GetValue()
        {
            switch (this.sortOn)
            {
                case SortOn.Fill:
                    return this.fill;
                case SortOn.Color:
                    return this.color;
                case SortOn.CFIcon:
                    return this.cfIcon;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A clear request short-circuits everything else. With a Sort, a real index forwards
        /// sortOn plus its matching value (null for value sorts), the order and the orientation,
        /// while index -1 forwards a null value. Without a Sort, fill, color and icon sorts pass
        /// only the worksheet, range and value, leaving sortIndex, sortOrder and orientation out. A
        /// value sort builds single-element arrays and adds hasHeader and matchCase. Index -1
        /// leaves the result null.
        /// </summary>
        internal override Command GetCommand()
        {
            if (_clear)
            {
                return SortCommand.Clear(sort);
            }

            SortCommand sortCommand = null;
            if (sort != null)
            {
                if (this.sortIndex != -1)
                {
                    switch (sortOn)
                    {
                        case SortOn.Fill:
                            sortCommand = SortCommand.SortBy(sort, sortIndex, sortOn, fill, sortOrder, sortOrientation);
                            break;
                        case SortOn.Color:
                            sortCommand = SortCommand.SortBy(sort, sortIndex, sortOn, color, sortOrder, sortOrientation);
                            break;
                        case SortOn.CFIcon:
                            sortCommand = SortCommand.SortBy(sort, sortIndex, sortOn, cfIcon, sortOrder, sortOrientation);
                            break;
                        default:
                            sortCommand = SortCommand.SortBy(sort, sortIndex, sortOn, null, sortOrder, sortOrientation);
                            break;
                    }
                }
                else
                {
                    ////not support sub sort but no sortindex owing to replace
                    sortCommand = SortCommand.SortBy(sort, sortIndex, sortOn, null, sortOrder, sortOrientation);
                }

            }
            else
            {
                if (this.sortIndex != -1)
                {
                    switch (sortOn)
                    {
                        case SortOn.Fill:
                            sortCommand = SortCommand.SortBy(_worksheet, range, fill);
                            break;
                        case SortOn.Color:
                            sortCommand = SortCommand.SortBy(_worksheet, range, color);
                            break;
                        case SortOn.CFIcon:
                            sortCommand = SortCommand.SortBy(_worksheet, range, cfIcon);
                            break;
                        default:
                            // Example: sortIndex 2 with Ascending gives indexes {2}, sortOn
                            // {Value}, orders {Ascending} and a null values array.
                            sortCommand = SortCommand.SortBy(_worksheet, range, new int[] { sortIndex }, new SortOn[] { sortOn }, null, new SortOrder[] { sortOrder }, this.hasHeader, matchCase, sortOrientation);
                            break;
                    }
                }
            }
            
            return sortCommand;
        }
    }

    /// <summary>
    /// Combines several RangeSortCommand keys into one SortCommand. The parameterless base
    /// constructor leaves everything at its default, and only the worksheet and Sort are copied
    /// from the first element, so a null or empty array leaves both unset.
    /// </summary>
    internal class RangeMultiSortCommand : RangeSortCommand
    {
        private RangeSortCommand[] commands;
        public RangeMultiSortCommand(RangeSortCommand[] commands)
        {
            this.commands = commands;
            if(commands != null && commands.Length > 0)
            {
                this._worksheet = commands[0]._worksheet;
                this.sort = commands[0].sort;
            }
        }

        /// <summary>
        /// Builds parallel arrays with one slot per command, in array order, which is the key order
        /// passed to SortBy. For {key 1 Ascending, key 3 Descending, options-only}, indexes becomes
        /// {1, 3, -1} and orders {Ascending, Descending, default}, and the options come from the
        /// third entry. Null or empty input returns null.
        /// </summary>
        internal override Command GetCommand()
        {
            if(commands != null)
            {
                int count;
                if((count = commands.Length) > 0)
                {
                    var indexes = new int[count];
                    var sorteds = new SortOn[count];
                    var orders = new SortOrder[count];
                    var values = new object[count];
                    var orientation = SortOrientation.Row;
                    var matchCase = false;
                    // Defaults used when no options-only entry is present: row orientation, no
                    // case matching, and a header row.
                    var hasHeader = true;

                    for(int i = 0; i < commands.Length; i++)
                    {
                        var command = commands[i];
                        if (command.sortIndex != -1)
                        {
                            indexes[i] = command.sortIndex;
                            sorteds[i] = command.sortOn;
                            orders[i] = command.sortOrder;
                            values[i] = command.GetValue();
                        }
                        else
                        {
                            // for clear sort, there is only one sort clear command
                            indexes[i] = -1;
                            // If more than one entry has index -1, the last one's options win,
                            // since each entry overwrites these three values.
                            orientation = command.sortOrientation;
                            matchCase = command.matchCase;
                            hasHeader = command.hasHeader;
                        }
                    }
                    SortCommand sortCommand;
                    // A held Sort uses its own Range; otherwise the first command's range is used,
                    // so keys taken from the other commands are applied to that range.
                    if (this.sort != null)
                    {
                        sortCommand = SortCommand.SortBy(sort, sort.Range, indexes, sorteds, values, orders, hasHeader, matchCase, orientation);
                    }
                    else
                    {
                        sortCommand = SortCommand.SortBy(_worksheet, commands[0].range, indexes, sorteds, values, orders, hasHeader, matchCase, orientation);
                    }
                    return sortCommand;
                }
            }
            return null;
        }
    }
}
