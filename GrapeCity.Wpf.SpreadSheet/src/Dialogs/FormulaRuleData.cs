/*
 * Holds the choices a conditional-formatting dialog collects for each kind of rule and turns them
 * into a worksheet command and a display name. The classes derived from CfRuleData override
 * CreateCFRule and GetRuleName, while the data bar, color scale and icon set classes implement
 * ICfRuleData's Create and RuleName explicitly. In each case the stored fields go unchanged to a
 * matching FormatConditionalCommand factory, together with the worksheet, the target references
 * and, for the CfRuleData classes, the inherited Format. Names come from
 * ResourceManagers.ConditionalFormatting strings, some filled in with the stored values. Several
 * classes leave public fields at their defaults in the constructor, so callers must set them
 * before asking for the command or the name.
 */
using System;
using System.ComponentModel;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Rule that applies the format where a user formula holds; the formula text is stored as
    /// entered, including any leading '='.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class FormulaRuleData : CfRuleData
    {
        public string _formula;
        public FormulaRuleData(string formula)
        {
            _formula = formula;
        }

        internal override Command CreateCFRule(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // The formula goes to the command untouched; only the display name strips the '='
            // prefix.
            return FormatConditionalCommand.CreateFormulaRuleCommand(worksheet, references, _formula, Format);
        }

        internal override string GetRuleName()
        {
            // TrimStart removes every leading '=', so "=A1>5" becomes "A1>5" before it fills the
            // resource placeholder. A null _formula throws here, though CreateCFRule would still
            // pass it on.
            return string.Format(ResourceManagers.ConditionalFormatting.GetString("FormulaConditionalFormattingRule.Name"), _formula.TrimStart('='));
        }
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class DuplicateRuleData : CfRuleData
    {
        /// <summary>
        /// Chooses whether the rule marks unique or duplicated values; the same value picks both
        /// the command and the name.
        /// </summary>
        public DupeUnique _dupeUnique;

        public DuplicateRuleData(DupeUnique dupeUnique)
        {
            _dupeUnique = dupeUnique;
        }
        internal override string GetRuleName()
        {
            // Only Unique gets the unique name; every other DupeUnique value falls through to the
            // duplicate name.
            if (_dupeUnique == DupeUnique.Unique)
                return ResourceManagers.ConditionalFormatting.GetString("UniqueOrDuplicatedConditionalFormattingRule.UniqueName");

            return ResourceManagers.ConditionalFormatting.GetString("UniqueOrDuplicatedConditionalFormattingRule.DuplicateName");
        }

        internal override Command CreateCFRule(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            return FormatConditionalCommand.CreateUniqueValuesRuleCommand(worksheet, references, _dupeUnique, Format);
        }
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class AverageRuleData : CfRuleData
    {
        /// <summary>
        /// Neither constructor sets this, so it stays 0 unless a caller assigns it; it only affects
        /// the standard-deviation variants.
        /// </summary>
        public int _numberStdDev;
        public AboveBelow _aboveBellow;

        internal AverageRuleData(ClassicCfRule rule)
        {
        }
        public AverageRuleData(AboveBelow aboveBellow)
        {
            _aboveBellow = aboveBellow;
        }

        internal override Command CreateCFRule(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // The deviation count is passed even for the plain above/below variants, where
            // GetRuleName ignores it.
            return FormatConditionalCommand.CreateAverageRuleCommand(worksheet, references, _aboveBellow, _numberStdDev, Format);
        }

        internal override string GetRuleName()
        {
            string name = string.Empty;
            switch (_aboveBellow)
            {
                case AboveBelow.AboveStdDev:
                    // Only 1 and 2 have their own strings; any other count goes to the default
                    // branch. With the unset value 0, for example, AboveStdDev yields the
                    // three-deviation name.
                    switch (_numberStdDev)
                    {
                        case 1:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.OneStdDevAboveString");
                            break;
                        case 2:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.TwoStdDevAboveString");
                            break;
                        default:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.ThreeStdDevAboveString");
                            break;
                    }
                    break;
                case AboveBelow.Above:
                    name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.AboveString");
                    break;
                case AboveBelow.BelowStdDev:
                    // Mirrors the above branch: 1 and 2 map to their strings and every other
                    // count, 0 included, maps to the three-deviation string.
                    switch (_numberStdDev)
                    {
                        case 1:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.OneStdDevBelowString");
                            break;
                        case 2:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.TwoStdDevBelowString");
                            break;
                        default:
                            name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.ThreeStdDevBelowString");
                            break;
                    }
                    break;
                case AboveBelow.Below:
                    name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.BelowString");
                    break;
                case AboveBelow.EqualAboveAverage:
                    name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.EqualsAboveString");
                    break;
                case AboveBelow.EqualBelowAverage:
                    name = ResourceManagers.ConditionalFormatting.GetString("CFOnlyAboveBelowRuleEditor.EqualsBelowString");
                    break;
                // An AboveBelow value not listed here keeps name empty, so the method returns an
                // empty string.
                default:
                    break;
            }

            return name;
        }
    }
 
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class TopBotomRuleData : CfRuleData
    {
        /// <summary>
        /// Top or bottom ranking; GetRuleName treats any value other than Bottom as top.
        /// </summary>
        public TopBottom _type;
        /// <summary>
        /// Rank count, or a percentage when _isPercent is set; it is passed as given and shown as
        /// given.
        /// </summary>
        public int _rank;
        public bool _isPercent;
        public TopBotomRuleData(TopBottom type, bool isPercent, int rank)
        {
            _type = type;
            _isPercent = isPercent;
            _rank = rank;
        }

        internal override Command CreateCFRule(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            return FormatConditionalCommand.CreateTopBotomRuleCommand(worksheet, references, _type, _isPercent, _rank, Format);
        }

        internal override string GetRuleName()
        {
            // Picks the bottom resource text only for Bottom; anything else gets the top text.
            string price = ResourceManagers.ConditionalFormatting.GetString(_type == TopBottom.Bottom ? "TopRankedValuesConditionalFormattingRule.BottomName": "TopRankedValuesConditionalFormattingRule.TopName");
            string percentSymbol = _isPercent ? "%" : string.Empty;
            // The name is the resource text, a space, the rank and an optional percent sign. With
            // text "Top", rank 10 and _isPercent true, the result is "Top 10%".
            return price + " " + _rank.ToString() + percentSymbol;
            
        }
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class CellValueRuleData : CfRuleData
    {
        /// <summary>
        /// Selects which of the other fields matter: values and _operator for CellValue, _value1
        /// and textOperator for TextString, dateOperator for TimePeriod, and none for blank or
        /// error checks.
        /// </summary>
        public FormatConditionType _CfType;
        public string _value1;
        public string _value2;
        public FormatConditionOperator _operator;
        public ContainsOperator textOperator;
        public TimePeriods dateOperator;

        /// <summary>
        /// Sets the comparison to Equal and the text test to Contains; the values stay null and
        /// dateOperator keeps its enum default until a caller sets them.
        /// </summary>
        public CellValueRuleData(FormatConditionType cfType)
        {
            _CfType = cfType;
            _operator = FormatConditionOperator.Equal;
            textOperator = ContainsOperator.Contains;
        }

        internal override Command CreateCFRule(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // All fields are passed whatever _CfType is, so the factory must ignore the ones that
            // do not apply to the chosen type.
            return FormatConditionalCommand.CreateCellValueCfRuleCommand(worksheet, references, _CfType, _operator, _value1, _value2, textOperator, dateOperator, Format);
        }

        internal override string GetRuleName()
        {
            switch(_CfType)
            {
                case FormatConditionType.Blanks:
                    return ResourceManagers.ConditionalFormatting.GetString("BlankConditionalFormattingRule.BlankName");
                case FormatConditionType.CellValue:
                    switch (_operator)
                    {
                        case FormatConditionOperator.Between:
                            // The null-conditional calls keep a null value from throwing;
                            // string.Format renders a null argument as an empty string. Leading
                            // '=' signs are stripped for display only.
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("BetweenValuesConditionalFormattingRule.BetweenRuleName"), _value1?.TrimStart('='), _value2?.TrimStart('='));
                        case FormatConditionOperator.Equal:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.EqualName"), _value1?.TrimStart('='));
                        case FormatConditionOperator.Greater:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.GreaterThanName"), _value1?.TrimStart('='));
                        case FormatConditionOperator.EqualOrGreater:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.GreaterEqualName"), _value1?.TrimStart('='));
                        case FormatConditionOperator.Less:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.LessThanName"), _value1?.TrimStart('='));
                        case FormatConditionOperator.EqualOrLess:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.LessEqualName"), _value1?.TrimStart('='));
                        case FormatConditionOperator.NotBetween:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("BetweenValuesConditionalFormattingRule.NotBetweenRuleName"), _value1?.TrimStart('='), _value2?.TrimStart('='));
                        case FormatConditionOperator.NotEqual:
                            return string.Format(ResourceManagers.ConditionalFormatting.GetString("UnaryComparisonConditionalFormattingRule.DifferentName"), _value1?.TrimStart('='));
                        // An operator not listed breaks out of both switches and ends at the
                        // empty-string return.
                        default:
                                break;

                    }
                    break;
                case FormatConditionType.Errors:
                    return ResourceManagers.ConditionalFormatting.GetString("ErrorConditionalFormattingRule.ErrorName");

                case FormatConditionType.NoBlanks:
                    return ResourceManagers.ConditionalFormatting.GetString("BlankConditionalFormattingRule.NotBlankName");
                case FormatConditionType.NoErrors:
                    return ResourceManagers.ConditionalFormatting.GetString("ErrorConditionalFormattingRule.NotErrorName");
                case FormatConditionType.TextString:
                    string name = string.Empty;
                    switch (textOperator)
                    {
                        case ContainsOperator.BeginsWith:
                            // Text rule names use _value1 as stored, without stripping '='.
                            name = string.Format(ResourceManagers.ConditionalFormatting.GetString("TextConditionalFormattingRule.BeginWithName"), _value1);
                            break;
                        case ContainsOperator.Contains:
                            // A value beginning with '=' picks the formula wording, so "=B2" and
                            // "abc" get different templates. _value1 must not be null here,
                            // because StartsWith is called on it directly.
                            name = string.Format(
                                _value1.StartsWith("=")
                                ? ResourceManagers.ConditionalFormatting.GetString("TextConditionalFormattingRule.ContainNameFormula")
                                : ResourceManagers.ConditionalFormatting.GetString("TextConditionalFormattingRule.ContainName"), _value1);
                            break;
                        case ContainsOperator.EndsWith:
                            name = string.Format(ResourceManagers.ConditionalFormatting.GetString("TextConditionalFormattingRule.EndWithName"), _value1);
                            break;
                        case ContainsOperator.NotContains:
                            name = string.Format(ResourceManagers.ConditionalFormatting.GetString("TextConditionalFormattingRule.NotContainName"), _value1);
                            break;
                        default:
                            break;
                    }
                    // A text operator not listed leaves name empty, so an empty string is
                    // returned.
                    return name;
                case FormatConditionType.TimePeriod:
                    // Each listed period maps to a fixed name that takes no values; other periods
                    // fall through to the empty-string return.
                    switch (dateOperator)
                    {
                        case TimePeriods.Today:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.TodayName");
                        case TimePeriods.Yesterday:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.YesterdayName");
                        case TimePeriods.Last7Days:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.LastSevenDayName");
                        case TimePeriods.ThisWeek:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.ThisWeekName");
                        case TimePeriods.LastWeek:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.LastWeekName");
                        case TimePeriods.LastMonth:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.LastMonthName");
                        case TimePeriods.Tomorrow:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.TomorrowName");
                        case TimePeriods.NextWeek:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.NextWeekName");
                        case TimePeriods.NextMonth:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.NextMonthName");
                        case TimePeriods.ThisMonth:
                            return ResourceManagers.ConditionalFormatting.GetString("TimePeriodConditionalFormattingRule.ThisMonthName");
                        default:
                            break;
                    }
                    break;
                default:
                    break;

            }

            // Reached for any type or operator combination with no name of its own.
            return "";
        }
    }

    /// <summary>
    /// Data bar settings; unlike the classes above, it implements ICfRuleData directly and has no
    /// inherited Format.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class DatabarCfRuleData : ICfRuleData
    {
        /// <summary>
        /// Lower and upper bound values, each read together with its CfValueType below.
        /// </summary>
        public string _minValue;
        public string _maxValue;
        public CfValueType _minValueType;
        public CfValueType _maxValueType;
        public DatabarFillType _barFillType;
        public DatabarBorderType _borderType;
        public bool _showValue;
        public DatabarDirection _direction;

        public Color _barColor { get; set; }
        public Color _borderColor { get; set; }

        public DatabarNegativeColorType _negativeColorType;
        public DatabarNegativeColorType _negativeBorderColorType;
        public DatabarAxisPosition _axisPosition;
        public Color _axisColor;


        /// <summary>
        /// Leaves every setting at its default; the dialog fills the public fields afterwards.
        /// </summary>
        internal DatabarCfRuleData()
        {
        }

        public DatabarDirection Direction { get { return _direction; } }


        /// <summary>
        /// True only for the Gradient fill; every other fill type counts as non-gradient.
        /// </summary>
        public bool IsGradient
        {
            get { return _barFillType == DatabarFillType.Gradient; }
        }

        public bool ShowBorder
        {
            // Any border type other than None counts as a shown border.
            get { return _borderType != DatabarBorderType.None; }
        }
        #region ICfRuleData メンバ

        Command ICfRuleData.Create(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // Bounds go as two-element arrays in min, max order, and the value types follow the
            // same order. The negative colors are declared further down but are passed here like
            // the rest.
            return FormatConditionalCommand.CreateDatabarCfRuleCommand(worksheet, references, new string[] { _minValue, _maxValue }, new CfValueType[] { _minValueType, _maxValueType },
                _barFillType, _barColor, _borderType, _borderColor, _negativeColorType, _negativeFillColor, _negativeBorderColorType, _negativeBorderColor,_axisPosition,_axisColor,_showValue,_direction);
        }


        /// <summary>
        /// Fixed name; it does not depend on any setting.
        /// </summary>
        string ICfRuleData.RuleName
        {
            get { return ResourceManagers.ConditionalFormatting.GetString("DatabarConditionalFormattingRule.Name"); }
        }

        public Color _negativeFillColor;
        public Color _negativeBorderColor;

        #endregion
    }
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class ColorScaleCfRuleData : ICfRuleData
    {
        /// <summary>
        /// Decides whether the middle-point properties are used at all.
        /// </summary>
        public bool IsThreeColor { get; set; }
        public Color _minColor { get; set; }
        public Color _maxColor { get; set; }
        public Color _middleColor { get; set; }
        public CfValueType _minType { get; set; }
        public CfValueType _maxType { get; set; }
        public CfValueType _middleType { get; set; }
        public string _minValue { get; set; }
        public string _maxValue { get; set; }
        public string _middleValue { get; set; }

        internal ColorScaleCfRuleData(bool isThreeColor)
        {
            this.IsThreeColor = isThreeColor;
        }
        #region ICfRuleData メンバ

        Command ICfRuleData.Create(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // Builds parallel arrays of length 2 or 3, and index i of values, types and colors
            // describes the same point.
            int valueCnt = IsThreeColor ? 3 : 2;
            string[] values = new string[valueCnt];
            CfValueType[] valueTypes = new CfValueType[valueCnt];
            Color[] cfcolors = new Color[valueCnt];

            values[0] = _minValue;
            valueTypes[0] = _minType;
            cfcolors[0] = _minColor;

            // Three-color order is min, middle, max. For example, index 1 holds _middleValue,
            // _middleType and _middleColor.
            if (IsThreeColor)
            {
                values[1] = _middleValue;
                valueTypes[1] = _middleType;
                cfcolors[1] = _middleColor;

                values[2] = _maxValue;
                valueTypes[2] = _maxType;
                cfcolors[2] = _maxColor;
            }
            else
            {

                // In two-color mode the max point takes index 1 and the middle properties are
                // ignored.
                values[1] = _maxValue;
                valueTypes[1] = _maxType;
                cfcolors[1] = _maxColor;
            }

            return FormatConditionalCommand.CreateColorScaleCfRuleCommand(worksheet, references, IsThreeColor, values, valueTypes, cfcolors);
        }

        string ICfRuleData.RuleName
        {
            // The same resource key is used for both two- and three-color scales.
            get { return ResourceManagers.ConditionalFormatting.GetString("TwoColorScaleConditionalFormattingRule.Name"); }
        }

        #endregion
    }
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class IconSetCfRuleData : ICfRuleData
    {
        public IconSetType _iconType;
        public bool _showIconOnly;
        public bool _reverseIconOrder;
        /// <summary>
        /// Icons in the order they are passed to the command; PreviewIcons shows them reversed.
        /// </summary>
        public CfIcon[] _icons { get; set; }
        /// <summary>
        /// Passed unchanged with _valueTypes, _isGreaterThans and _icons; their lengths are not
        /// checked against each other here.
        /// </summary>
        public string[] _values;
        public CfValueType[] _valueTypes;
        public bool[] _isGreaterThans;

        public string[] Values
        {
            get { return _values; }
        }

        public CfIcon[] PreviewIcons
        {
            get
            {
                // Reverses a copy of the array, so _icons keeps the order that Create sends. This
                // throws if _icons is still null.
                var serials =  _icons.Clone() as CfIcon[];
                Array.Reverse(serials);
                return serials;
            }
        }

        /// <summary>
        /// Sets only the display options; the icons, values, types and comparison flags must be
        /// assigned before Create or PreviewIcons.
        /// </summary>
        public IconSetCfRuleData(IconSetType iconType,bool showIconOnly,bool reverseIconOrder)
        {
            this._iconType = iconType;
            this._showIconOnly = showIconOnly;
            this._reverseIconOrder = reverseIconOrder;
        }
        #region ICfRuleData メンバ

        Command ICfRuleData.Create(GrapeCity.Spreadsheet.Worksheet worksheet, params GrapeCity.Spreadsheet.Reference[] references)
        {
            // Every array is handed over by reference as stored, null or not.
            return FormatConditionalCommand.CreateIconSetCfRuleCommand(worksheet, references, _iconType, _showIconOnly, _reverseIconOrder, _values, _valueTypes, _icons, _isGreaterThans);
        }

        string ICfRuleData.RuleName
        {
            get { return ResourceManagers.ConditionalFormatting.GetString("IconSetConditionalFormattingRule.Name"); }
        }

        #endregion
    }

    /// <summary>
    /// Pairs one icon with its threshold value, the value's type and whether the comparison is
    /// greater-than.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal class IconItem
    {
        public CfIcon _icon;
        public string _value;
        public bool _isGreaterThan;
        public CfValueType _valueType;

        public IconItem(CfIcon icon,string value,CfValueType valueType,bool isGreaterThan)
        {
            this._icon = icon;
            this._value = value;
            this._isGreaterThan = isGreaterThan;
            this._valueType = valueType;
        }
    }
}
