/*
 * Wraps one conditional formatting rule for display and editing in a dialog, pairing the rule data
 * with the ranges it covers, its priority and its stop-if-true flag. GetApplyRange turns the
 * Reference array into text in the calculation engine's current A1 or R1C1 style, and the
 * AppliedRanges getter caches that text in _appliedRanges. Setting AppliedRanges goes the other
 * way, parsing the text back into References.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.OpenXml;
using System;
using System.Linq;
using System.Text;
using CellReference = GrapeCity.CalcEngine.CellReference;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class ConditionalFormatInfoItem
    {
        /// <summary>
        /// Rule data shown by this item; Rule, DataBar, RuleDescription and IsStopIfTrueEnable all
        /// read it.
        /// </summary>
        internal ICfRuleData _rule;
        /// <summary>
        /// Cached range text; when null or empty it is rebuilt from References on the next read of
        /// AppliedRanges.
        /// </summary>
        string _appliedRanges;
        int _priority;
        bool _stopIfTrue;
        /// <summary>
        /// Ranges the rule covers, replaced whenever AppliedRanges is set; assigning this field
        /// directly does not touch _appliedRanges.
        /// </summary>
        internal Reference[] References;
        private Worksheet _worksheet;

        public ConditionalFormatInfoItem(ICfRuleData rule, Reference[] references, int priority, bool stopIfTrue, Worksheet worksheet)
        {
            _rule = rule;
            _worksheet = worksheet;
            _priority = priority;
            _stopIfTrue = stopIfTrue;
            this.References = references;
        }

        /// <summary>
        /// Stop-if-true is offered only for rules that are not data bars, icon sets or color
        /// scales.
        /// </summary>
        public bool IsStopIfTrueEnable => !(_rule is DatabarCfRuleData) && !(_rule is IconSetCfRuleData) && !(_rule is ColorScaleCfRuleData);
        public bool StopIfTrue { get => _stopIfTrue; set => _stopIfTrue = value; }
        public int Priority { get => _priority; set => _priority = value; }

        /// <summary>
        /// Joins the references with commas and puts the optional equal sign before the first one
        /// only. The array must hold at least one entry, since references[0] is read
        /// unconditionally, and a multi-cell first entry must be a RangeReference for the cast
        /// below.
        /// </summary>
        internal static string GetApplyRange(Reference[] references, Worksheet worksheet, bool includeEqualSign = true)
        {
            // The style is read from the shared calculation engine at call time, so the same
            // references come out differently after the reference style changes.
            bool isA1Style = worksheet.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1;
            IReferenceSource relatedSheet;
            // The unparse calls receive a sheet only when this worksheet is not the workbook's
            // active sheet; for the active sheet they get null.
            if (worksheet == worksheet.Workbook.ActiveSheet)
            {
                relatedSheet = null;
            }
            else
            {
                relatedSheet = worksheet;
            }
            int len = references.Length;
            StringBuilder builder = new StringBuilder();
            if (references[0].IsOneCell())
            {
                var cellReference = new CellReference(references[0].Row, references[0].Column);
                if (includeEqualSign)
                {
                    builder.Append("=");
                }
                if (isA1Style)
                {
                    cellReference.UnparseA1Reference(builder, relatedSheet, null);
                }
                else
                {
                    cellReference.UnparseR1C1Reference(builder, relatedSheet, null);
                }
            }
            else
            {
                if (includeEqualSign)
                {
                    builder.Append("=");
                }
                var ro = (RangeReference)references[0];
                // Ranges already flagged as whole rows or whole columns are unparsed as they are;
                // other ranges are tested for spanning the full sheet.
                if (!ro.IsWholeRow && !ro.IsWholeColumn)
                {
                    // isWholeCol is true when the range covers every column index, and isWholeRow
                    // when it covers every row index. For example, with ColumnCount 100, rows 2 to
                    // 5 over columns 0 to 99 set only isWholeCol, and the range becomes
                    // RangeReference(2, -1, 5, -1).
                    var isWholeCol = (ro.Column == 0 && ro.Column2 == worksheet.ColumnCount - 1);
                    var isWholeRow = (ro.Row == 0 && ro.Row2 == worksheet.RowCount - 1);
                    if (isWholeCol)
                    {
                        if (isWholeRow)
                        {
                            ro = new RangeReference(0, -1, worksheet.RowCount - 1, -1);
                        }
                        else
                        {
                            ro = new RangeReference(ro.Row, -1, ro.Row2, -1);
                        }
                    }
                    else if (isWholeRow)
                    {
                        // Covering every row but not every column keeps the columns and sets both
                        // row indexes to -1.
                        ro = new RangeReference(-1, ro.Column, -1, ro.Column2);
                    }
                    else
                    {
                        ro = new RangeReference(references[0].Row, references[0].Column, references[0].Row2, references[0].Column2);
                    }
                }
                if (isA1Style)
                {
                    ro.UnparseA1Reference(builder, relatedSheet, null);
                }
                else
                {
                    ro.UnparseR1C1Reference(builder, relatedSheet, null);
                }
            }
            // Later references follow the same span tests, each preceded by a comma; unlike the
            // first entry, they are not checked for IsWholeRow or IsWholeColumn first.
            for (int i = 1; i < len; i++)
            {
                builder.Append(",");
                if (references[i].IsOneCell())
                {
                    var cellReference = new CellReference(references[i].Row, references[i].Column);
                    if (isA1Style)
                    {
                        cellReference.UnparseA1Reference(builder, relatedSheet, null);
                    }
                    else
                    {
                        cellReference.UnparseR1C1Reference(builder, relatedSheet, null);
                    }
                }
                else
                {
                    var isWholeCol = (references[i].Column == 0 && references[i].Column2 == worksheet.ColumnCount - 1);
                    var isWholeRow = (references[i].Row == 0 && references[i].Row2 == worksheet.RowCount - 1);
                    RangeReference ro;
                    if (isWholeCol)
                    {
                        if (isWholeRow)
                        {
                            ro = new RangeReference(0, -1, worksheet.RowCount - 1, -1);
                        }
                        else
                        {
                            ro = new RangeReference(references[i].Row, -1, references[i].Row2, -1);
                        }
                    }
                    else if (isWholeRow)
                    {
                        ro = new RangeReference(-1, references[i].Column, -1, references[i].Column2);
                    }
                    else
                    {
                        ro = new RangeReference(references[i].Row, references[i].Column, references[i].Row2, references[i].Column2);
                    }
                    if (isA1Style)
                    {
                        ro.UnparseA1Reference(builder, relatedSheet, null);
                    }
                    else
                    {
                        ro.UnparseR1C1Reference(builder, relatedSheet, null);
                    }
                }

            }
            return builder.ToString();

        }
        public string RuleDescription => _rule.RuleName;
        public string AppliedRanges
        {
            get
            {
                if (string.IsNullOrEmpty(_appliedRanges))
                {
                    _appliedRanges = GetApplyRange(References, _worksheet, true);
                }
                return _appliedRanges;
            }
            set
            {
                // A leading equal sign is stripped before parsing, and the text is split on commas
                // in the engine's current reference style.
                this.References = OpenXmlHelper.ParseSequenceReferences(value.StartsWith("=") ? value.Substring(1) : value, ',', _worksheet.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1, true);
                // This comparison goes through the getter, so an empty cache is first rebuilt from
                // the just-parsed References; the cache is overwritten only when it differs from
                // the given text, which is then stored with a leading equal sign.
                if (AppliedRanges != value)
                {
                    _appliedRanges = value.StartsWith("=") ? value : "=" + value;
                }
            }
        }
        public object Rule => _rule;

        /// <summary>
        /// Null unless the rule is a data bar.
        /// </summary>
        public DatabarCfRuleData DataBar => _rule as DatabarCfRuleData;

        protected virtual string GetRuleDescription()
        {
            return string.Empty;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
