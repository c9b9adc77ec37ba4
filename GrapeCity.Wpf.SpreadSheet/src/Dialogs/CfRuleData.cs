/*
 * Holds the shared base for the dialogs' conditional-format rule data and converts between that
 * data and the engine's rules in both directions. Subclasses implement CreateCFRule, and the
 * explicit ICfRuleData.Create forwards to it, so a caller that holds only the interface still gets
 * a command built from the subclass's fields. CreateRuleData goes the other way: it inspects a
 * CfRule, picks the matching subclass by rule kind, and copies operators, thresholds read through
 * FormatConditionalHelper.GetFormula, colors and the differential format into that subclass's
 * internal fields. ApplyFormat copies the stored Format onto an IFormatCondition, and CorrectValue
 * turns typed threshold text into the form a rule value needs. The static members build new preset
 * icon-set, color-scale and data-bar rules on each call.
 */
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    using GrapeCity.Spreadsheet;
    using GrapeCity.Spreadsheet.UI;
    using System.ComponentModel;

    /// <summary>
    /// CFRule 维持数据的对象，用于定义条件格式的规则。
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class CfRuleData : ICfRuleData
    {
        /// <summary>
        /// Each subclass turns its stored fields into an engine command for the given sheet and
        /// ranges; the explicit ICfRuleData.Create below forwards its arguments here.
        /// </summary>
        internal abstract GrapeCity.Spreadsheet.Commands.Command CreateCFRule(Worksheet worksheet, params Reference[] references);

        /// <summary>
        /// The base returns the empty string; subclasses override this to supply the text exposed
        /// through ICfRuleData.RuleName.
        /// </summary>
        internal virtual string GetRuleName()
        {
            return string.Empty;
        }

        #region ICfRuleData
        /// <summary>
        /// Implemented explicitly, so RuleName is reachable only through the interface, while the
        /// virtual GetRuleName lets each subclass decide the text.
        /// </summary>
        string ICfRuleData.RuleName => this.GetRuleName();
        /// <summary>
        /// 获取或设置单元格样式。
        /// </summary>
        public GrapeCity.Spreadsheet.StyleFormat Format { get; set; }
        /// <summary>
        /// 为规则创建命令。
        /// </summary>
        /// <param name="worksheet">要应用条件格式的工作表。</param>
        /// <param name="references">表示条件格式应用范围的 Reference 数组。</param>
        /// <returns>为规则生成的命令。</returns>
        GrapeCity.Spreadsheet.Commands.Command ICfRuleData.Create(Worksheet worksheet, params Reference[] references)
        {
            // The params array is passed on as is, so every reference the caller supplies reaches
            // the subclass in a single call.
            return this.CreateCFRule(worksheet, references);
        }
        #endregion
        #region 解析
        /// <summary>
        /// Maps the engine's DifferentialFormat onto a StyleFormat field by field: border, fill,
        /// font, and the number format, which becomes NumberFormatCode. Only the classic branches
        /// of CreateRuleData call this; data bar, color scale and icon set data get no Format from
        /// it.
        /// </summary>
        private static StyleFormat GetStyleFormat(DifferentialFormat formatting)
        {
            return new StyleFormat() { Border = formatting.Border, Fill = formatting.Fill, Font = formatting.Font, NumberFormatCode = formatting.NumberFormat };
        }

        /// <summary>
        /// Builds dialog rule data from an existing engine rule. The worksheet and references are
        /// needed because threshold formulas are read through FormatConditionalHelper.GetFormula
        /// relative to the ranges the rule covers. Classic rules are dispatched on RuleType; data
        /// bar, color scale and icon set rules are matched by their concrete class. Any other rule
        /// class, or a classic type with no case below, reaches the final return null, so callers
        /// must handle a null result.
        /// </summary>
        internal static ICfRuleData CreateRuleData(Worksheet worksheet, Reference[] referenes, CfRule rule)
        {
            if (rule is ClassicCfRule cfRule)
            {
                // Every case below builds one subclass, fills its specific fields, and ends by
                // copying cfRule.Formatting into Format through GetStyleFormat.
                switch (cfRule.RuleType)
                {
                    case ClassicCfRuleType.AboveAverage:
                        {
                            // GetAboveBelow derives the direction from the classic rule; the
                            // constructor takes only that direction, so the standard deviation
                            // count is copied into _numberStdDev afterwards.
                            var aboveBelow = FormatConditionalHelper.GetAboveBelow(cfRule);
                            var ruledata = new AverageRuleData(aboveBelow);
                            ruledata._numberStdDev = cfRule.StdDev;
                            // The differential format is converted into a StyleFormat, the same
                            // step every classic case repeats before returning.
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.Top10:
                        {
                            // The Bottom flag selects TopBottom.Botom or TopBottom.Top, and
                            // IsPercent and Rank go straight to the constructor; for example
                            // Bottom true, IsPercent true and Rank 10 give a bottom-10-percent
                            // rule.
                            var ruledata = new TopBotomRuleData(cfRule.Bottom ? TopBottom.Botom : TopBottom.Top, cfRule.IsPercent, cfRule.Rank);
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.ContainsBlanks:
                        {
                            // Blank checks carry no values; the operator is fixed at Equal and the
                            // condition type alone says what is tested.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_blanks)
                            {
                                _operator = FormatConditionOperator.Equal,
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.NotContainsBlanks:
                        {
                            // Same shape as the blanks case, with the nonblanks condition type and
                            // no values.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_nonblanks)
                            {
                                _operator = FormatConditionOperator.Equal,
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    // CellIs rules all become a CellValue_between condition; the actual comparison
                    // lives in _operator, copied unchanged from the engine rule.
                    case ClassicCfRuleType.CellIs:
                        {
                            // Both formulas, index 0 and index 1, are read whatever the operator
                            // is, so for a single-value operator _value2 holds whatever GetFormula
                            // returns for index 1.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_between)
                            {
                                _operator = cfRule.Operator,
                                _value1 = FormatConditionalHelper.GetFormula(worksheet, referenes, cfRule, 0),
                                _value2 = FormatConditionalHelper.GetFormula(worksheet, referenes, cfRule, 1),
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.ContainsErrors:
                        {
                            // Error checks, like blank checks, store a fixed Equal operator and no
                            // values.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_error)
                            {
                                _operator = FormatConditionOperator.Equal,
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.NotContainsErrors:
                        {
                            // Mirror of the error case, using the noterror condition type.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_noterror)
                            {
                                _operator = FormatConditionOperator.Equal,
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    // Four text rule types share one branch. The RuleType itself is not stored;
                    // afterwards only the operator tells them apart. The cast keeps the numeric
                    // value of cfRule.Operator, so each ContainsOperator member must have the same
                    // value as the classic operator used for its text type.
                    case ClassicCfRuleType.BeginsWith:
                    case ClassicCfRuleType.EndsWith:
                    case ClassicCfRuleType.ContainsText:
                    case ClassicCfRuleType.NotContainsText:
                        {
                            // Only the first formula is read, since a text rule compares against a
                            // single value.
                            var ruledata = new CellValueRuleData(FormatConditionType.CellValue_text)
                            {
                                textOperator = (ContainsOperator)cfRule.Operator,
                                _value1 = FormatConditionalHelper.GetFormula(worksheet, referenes, cfRule, 0),
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.UniqueValues:
                    case ClassicCfRuleType.DuplicateValues:
                        {
                            // Unique and duplicate rules map to one class; the rule type picks
                            // DupeUnique.Unique or DupeUnique.Duplicate.
                            var ruledata = new DuplicateRuleData(cfRule.RuleType == ClassicCfRuleType.UniqueValues ? DupeUnique.Unique : DupeUnique.Duplicate);
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.Expression:
                        {
                            // Expression rules keep only their first formula, read at index 0
                            // relative to the references, and pass it straight to the constructor.
                            var ruledata = new FormulaRuleData(FormatConditionalHelper.GetFormula(worksheet, referenes, cfRule, 0));
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                    case ClassicCfRuleType.TimePeriod:
                        {
                            // Time period rules store only the date operator; no formulas or
                            // values are read.
                            var ruledata = new CellValueRuleData(FormatConditionType.DateTime)
                            {
                                dateOperator = cfRule.DateOperator,
                            };
                            ruledata.Format = GetStyleFormat(cfRule.Formatting);
                            return ruledata;
                        }
                }
            }
            else if (rule is DatabarCfRule dataRule)
            {
                // Data bar conversion: value index 0 is the minimum threshold and index 1 the
                // maximum, each kept as formula text plus its value type.
                var ruledata = new DatabarCfRuleData();
                ruledata._minValue = FormatConditionalHelper.GetFormula(worksheet, referenes, dataRule, 0);
                ruledata._minValueType = dataRule.GetValue(0).ValueType;
                ruledata._maxValue = FormatConditionalHelper.GetFormula(worksheet, referenes, dataRule, 1);
                ruledata._maxValueType = dataRule.GetValue(1).ValueType;
                // The bar color and the show-value flag are copied directly; the remaining
                // booleans are turned into the dialog's enums below.
                ruledata._barColor = dataRule.FillColor;
                ruledata._showValue = dataRule.ShowValue;
                // Gradient true gives DatabarFillType.Graident and false gives Solid; on the next
                // line ShowBorder true gives a Solid border and false gives No.
                ruledata._barFillType = dataRule.Gradient ? DatabarFillType.Graident : DatabarFillType.Solid;
                ruledata._borderType = dataRule.ShowBorder ? DatabarBorderType.Solid : DatabarBorderType.No;
                ruledata._direction = dataRule.Direction;
                ruledata._borderColor = dataRule.BorderColor;
                ruledata._negativeBorderColor = dataRule.NegativeBorderColor;
                ruledata._negativeFillColor = dataRule.NegativeFillColor;
                // UseNegativeFillColor and UseNegativeBorderColor map true to Color and false to
                // Fixed; the negative colors themselves are copied above either way.
                ruledata._negativeColorType = dataRule.UseNegativeFillColor ? DatabarNegativeColorType.Color : DatabarNegativeColorType.Fixed;
                ruledata._negativeBorderColorType = dataRule.UseNegativeBorderColor ? DatabarNegativeColorType.Color : DatabarNegativeColorType.Fixed;
                ruledata._axisPosition = dataRule.AxisPosition;
                ruledata._axisColor = dataRule.AxisColor;
                return ruledata;
            }
            else if (rule is ColorScaleCfRule colorRule)
            {
                // Exactly three stored values mean a three-color scale; any other count is read as
                // two-color. With ValuesCount 3, indexes 0, 1 and 2 become min, middle and max;
                // with ValuesCount 2, index 0 is min and index 1 is max, and the middle fields
                // keep their defaults.
                var ruledata = new ColorScaleCfRuleData(colorRule.ValuesCount == 3);
                ruledata._minValue = FormatConditionalHelper.GetFormula(worksheet, referenes, colorRule, 0);
                ruledata._minType = colorRule.GetValue(0).ValueType;
                ruledata._minColor = colorRule.GetColor(0);
                // IsThreeColor reflects the constructor argument, so this branch follows the same
                // count test as above.
                if (ruledata.IsThreeColor)
                {
                    ruledata._middleValue = FormatConditionalHelper.GetFormula(worksheet, referenes, colorRule, 1);
                    ruledata._middleType = colorRule.GetValue(1).ValueType;
                    ruledata._middleColor = colorRule.GetColor(1);
                    ruledata._maxValue = FormatConditionalHelper.GetFormula(worksheet, referenes, colorRule, 2);
                    ruledata._maxType = colorRule.GetValue(2).ValueType;
                    ruledata._maxColor = colorRule.GetColor(2);
                }
                else
                {
                    // In the two-color case the maximum sits at index 1, not 2, because there is
                    // no middle point.
                    ruledata._maxValue = FormatConditionalHelper.GetFormula(worksheet, referenes, colorRule, 1);
                    ruledata._maxType = colorRule.GetValue(1).ValueType;
                    ruledata._maxColor = colorRule.GetColor(1);
                }
                return ruledata;
            }
            else if (rule is IconSetCfRule iconRule)
            {
                // Icon set conversion: the icon type, the show-icon-only flag and the reversed
                // order go to the constructor; the arrays below hold one slot per icon.
                var ruledata = new IconSetCfRuleData(iconRule.IconSet, iconRule.ShowIconOnly, iconRule.IsReversed());
                // All four arrays are sized by this count, so index i in each array describes the
                // same icon.
                int cnt = iconRule.GetIconsCount();
                ruledata._values = new string[cnt];
                ruledata._valueTypes = new CfValueType[cnt];
                ruledata._icons = new CfIcon[cnt];
                ruledata._isGreaterThans = new bool[cnt];
                // Icon 0 is read outside the loop because its slot has no threshold: its value,
                // value type and flag keep the array defaults (null, the default CfValueType,
                // false). For a three-icon set, thresholds come only from indexes 1 and 2.
                ruledata._icons[0] = iconRule.GetIcon(0);
                for (int i = 1; i < cnt; i++)
                {
                    ruledata._icons[i] = iconRule.GetIcon(i);
                    // Each threshold is read as formula text relative to the references, just as
                    // for data bars and color scales.
                    ruledata._values[i] = FormatConditionalHelper.GetFormula(worksheet, referenes, iconRule, i);
                    ruledata._valueTypes[i] = iconRule.GetValue(i).ValueType;
                    // Stores the inverse of GreaterThanOrEquals: a threshold tested with
                    // greater-or-equal gives false, any other gives true.
                    ruledata._isGreaterThans[i] = !iconRule.GetValue(i).GreaterThanOrEquals;
                }
                return ruledata;
            }
            // Reached by classic types without a case and by any CfRule subclass not matched
            // above.
            return null;
        }

        /// <summary>
        /// Pushes the stored Format onto an engine format condition. A null condition, or a Format
        /// whose IsEmpty is true, leaves cf untouched. Each part is applied only when it is not
        /// empty, so parts left unset in the dialog don't overwrite what cf already has.
        /// </summary>
        internal void ApplyFormat(IFormatCondition cf)
        {
            if (cf != null)
            {
                if (!Format.IsEmpty())
                {
                    // The number format is tested by its code string; a null or empty code keeps
                    // cf's current number format.
                    if (!string.IsNullOrEmpty(Format.NumberFormat.FormatCode))
                        cf.NumberFormat = Format.NumberFormat.FormatCode;
                    // Font, border and fill each go through their own Apply helper on the matching
                    // member of cf, after the same emptiness check.
                    if (!Format.Font.IsEmpty())
                        cf.Font.ApplyFont(Format.Font);
                    if (!Format.Border.IsEmpty())
                        cf.Borders.ApplyBorder(Format.Border);
                    if (!Format.Fill.IsEmpty())
                        cf.Interior.ApplyInterior(Format.Fill);
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns threshold text typed by the user into the form a rule value needs. Null, empty, or
        /// text already starting with "=" comes back unchanged. Only the Number, Percent and
        /// Formula value types are adjusted; for any other type the text is returned as given.
        /// </summary>
        internal static string CorrectValue(Worksheet worksheet, Reference[] references, string value, CfValueType valueType)
        {
            if (string.IsNullOrEmpty(value) || value.StartsWith("="))
                return value;
            switch (valueType)
            {
                case CfValueType.Number:
                case CfValueType.Percent:
                case CfValueType.Formula:
                    {
                        int row, column;
                        // The text is parsed as if typed into the top-left cell of the references,
                        // so input that depends on position is read against that cell.
                        ArrayHelper.FindTopLeft(references, out row, out column);
                        if (!string.IsNullOrEmpty(value) && !value.StartsWith("="))
                        {
                            // Text that parses to a number stays plain for Number and Percent, and
                            // only Formula gets a leading "=": "5" with Formula becomes "=5",
                            // while "5" with Percent stays "5".
                            if (UIHelper.ParseInput(worksheet, value, null, row, column, out var result, out _, out _)
                                && result != null && result.ValueType == CalcEngine.PrimitiveValueType.Number) // 输入的文本为数字
                            {
                                if (valueType == CfValueType.Formula)
                                    value = "=" + value;
                            }
                            else if (value.StartsWith(@"""") && value.EndsWith(@"""")
                                && !value.StartsWith(@"""""") && !value.EndsWith(@""""""))
                                value = @"=""""" + value + @"""""";
                            else
                                value = @"=""" + value + @"""";
                        }
                        break;
                    }
            }
            // For value types outside the three cases, and for numbers that need no prefix, this
            // is the original text.
            return value;
        }

        #region
        /// <summary>
        /// 创建一个 IconSet 类型的规则。
        /// </summary>
        /// <param name="iconType">图标集的类型。</param>
        /// <param name="showIconOnly">是否只显示图标而不显示值。</param>
        /// <param name="reverseIconOrder">是否反转图标的排序。</param>
        /// <returns>返回 IconSet 类型的规则。</returns>
        public static ICfRuleData CreateIconSetRule(IconSetType iconType, bool showIconOnly, bool reverseIconOrder)
        {
            // Presets an icon set of the given type. Thresholds are percents that split the range
            // evenly, and slot 0 is left empty as in CreateRuleData: three icons use 33 and 67,
            // four use 25, 50 and 75, five use 20, 40, 60 and 80.
            IconSetCfRuleData ruleData = new IconSetCfRuleData(iconType, showIconOnly, reverseIconOrder);
            int cnt;
            // cnt is assigned inside each case; an IconSetType with no case leaves every array
            // null on the returned data.
            switch (iconType)
            {
                case IconSetType.ThreeArrows:
                case IconSetType.ThreeArrowsGray:
                case IconSetType.ThreeFlags:
                case IconSetType.ThreeTrafficLights1:
                case IconSetType.ThreeTrafficLights2:
                case IconSetType.ThreeSigns:
                case IconSetType.ThreeSymbols:
                case IconSetType.ThreeSymbols2:
                case IconSetType.ThreeStars:
                case IconSetType.ThreeTriangles:
                    // The _isGreaterThans entries all stay false, which under the mapping in
                    // CreateRuleData stands for greater-or-equal tests; the _icons entries stay at
                    // their default value.
                    cnt = 3;
                    ruleData._values = new string[cnt];
                    ruleData._isGreaterThans = new bool[cnt];
                    // Thresholds are stored as text without "=", matching what CorrectValue leaves
                    // unchanged for Percent values that parse as numbers.
                    ruleData._values[1] = "33";
                    ruleData._values[2] = "67";
                    ruleData._icons = new CfIcon[cnt];
                    ruleData._valueTypes = new CfValueType[cnt];
                    ruleData._valueTypes[1] = CfValueType.Percent;
                    ruleData._valueTypes[2] = CfValueType.Percent;
                    break;
                case IconSetType.FourArrows:
                case IconSetType.FourArrowsGray:
                case IconSetType.FourRedToBlack:
                case IconSetType.FourRating:
                case IconSetType.FourTrafficLights:
                    // Four-icon sets get three thresholds, at 25, 50 and 75 percent, in slots 1 to
                    // 3.
                    cnt = 4;
                    ruleData._values = new string[cnt];
                    ruleData._isGreaterThans = new bool[cnt];
                    ruleData._values[1] = "25";
                    ruleData._values[2] = "50";
                    ruleData._values[3] = "75";
                    ruleData._icons = new CfIcon[cnt];
                    ruleData._valueTypes = new CfValueType[cnt];
                    ruleData._valueTypes[1] = CfValueType.Percent;
                    ruleData._valueTypes[2] = CfValueType.Percent;
                    ruleData._valueTypes[3] = CfValueType.Percent;
                    break;
                case IconSetType.FiveArrows:
                case IconSetType.FiveArrowsGray:
                case IconSetType.FiveRating:
                case IconSetType.FiveQuarters:
                case IconSetType.FiveBoxes:
                    // Five-icon sets get four thresholds, at 20, 40, 60 and 80 percent, in slots 1
                    // to 4.
                    cnt = 5;
                    ruleData._values = new string[cnt];
                    ruleData._isGreaterThans = new bool[cnt];
                    ruleData._values[1] = "20";
                    ruleData._values[2] = "40";
                    ruleData._values[3] = "60";
                    ruleData._values[4] = "80";
                    ruleData._icons = new CfIcon[cnt];
                    ruleData._valueTypes = new CfValueType[cnt];
                    ruleData._valueTypes[1] = CfValueType.Percent;
                    ruleData._valueTypes[2] = CfValueType.Percent;
                    ruleData._valueTypes[3] = CfValueType.Percent;
                    ruleData._valueTypes[4] = CfValueType.Percent;
                    break;
            }
            // The returned object is new on each call, so callers may change its arrays freely.
            return ruleData;
        }
        /// <summary>
        /// 红黄绿色阶。
        /// </summary>
        public static ICfRuleData GYR_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _maxType = CfValueType.HighestValue,
            _middleValue = "50",
            _minColor = Color.FromArgb(248, 105, 107),
            _middleColor = Color.FromArgb(255, 235, 132),
            _maxColor = Color.FromArgb(99, 190, 123),
        };

        /// <summary>
        /// 绿黄红色阶。
        /// </summary>
        public static ICfRuleData RYG_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _maxType = CfValueType.HighestValue,
            _middleValue = "50",
            _minColor = Color.FromArgb(99, 190, 123),
            _middleColor = Color.FromArgb(255, 235, 132),
            _maxColor = Color.FromArgb(248, 105, 107),
        };

        /// <summary>
        /// 红白绿色阶。
        /// </summary>
        public static ICfRuleData GWR_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _maxType = CfValueType.HighestValue,
            _middleValue = "50",
            _minColor = Color.FromArgb(248, 105, 107),
            _middleColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(99, 190, 123),
        };

        /// <summary>
        /// 绿白红色阶。
        /// </summary>
        public static ICfRuleData RWG_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _maxType = CfValueType.HighestValue,
            _middleValue = "50",
            _minColor = Color.FromArgb(99, 190, 123),
            _middleColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(248, 105, 107),
        };

        /// <summary>
        /// 蓝白红色阶。
        /// </summary>
        public static ICfRuleData BWR_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _middleValue = "50",
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(248, 105, 107),
            _middleColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(90, 138, 198),
        };

        /// <summary>
        /// 红白蓝色阶。
        /// </summary>
        public static ICfRuleData RWB_SCALE_RULE => new ColorScaleCfRuleData(true)
        {
            _minType = CfValueType.LowestValue,
            _middleType = CfValueType.Percentile,
            _middleValue = "50",
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(90, 138, 198),
            _middleColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(248, 105, 107),
        };

        /// <summary>
        /// 白色到红色。
        /// </summary>
        public static ICfRuleData WR_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(248, 105, 107),
            _maxColor = Color.FromArgb(252, 252, 255),
        };

        /// <summary>
        /// 红色到白色。
        /// </summary>
        public static ICfRuleData RW_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(248, 105, 107),
        };

        /// <summary>
        /// 白色到绿色。
        /// </summary>
        public static ICfRuleData GW_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(252, 252, 255),
            _maxColor = Color.FromArgb(99, 190, 123),
        };

        /// <summary>
        /// 绿色到白色。
        /// </summary>
        public static ICfRuleData WG_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(99, 190, 123),
            _maxColor = Color.FromArgb(252, 252, 255),
        };

        /// <summary>
        /// 绿到黄色。
        /// </summary>
        public static ICfRuleData GY_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(255, 235, 132),
            _maxColor = Color.FromArgb(99, 190, 123),
        };

        /// <summary>
        /// 黄色到绿色。
        /// </summary>
        public static ICfRuleData YG_SCALE_RULE => new ColorScaleCfRuleData(false)
        {
            _minType = CfValueType.LowestValue,
            _maxType = CfValueType.HighestValue,
            _minColor = Color.FromArgb(99, 190, 123),
            _maxColor = Color.FromArgb(255, 235, 132),
        };

        /// <summary>
        /// 蓝填充样式。
        /// </summary>
        public static ICfRuleData GradienFillBlue
        {
            // Each read builds a new DatabarCfRuleData, so a caller can change the returned rule
            // without affecting the next caller; the same holds for every data bar preset below.
            get
            {
                // Gradient presets use AutoMin and AutoMax thresholds, a gradient fill, and a
                // solid border in the bar color, with colored negative fill and border;
                // _axisPosition is not set here, so it keeps its field default.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(99, 142, 198),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(99, 142, 198),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 绿填充样式。
        /// </summary>
        public static ICfRuleData GradienFillGreen
        {
            get
            {
                // Same settings as the blue gradient preset; only the bar and border color differ.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(99, 195, 132),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(99, 195, 132),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 红填充样式。
        /// </summary>
        public static ICfRuleData GradienFillRed
        {
            get
            {
                // Same settings as the other gradient presets, with its own bar and border color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(255, 85, 90),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(255, 85, 90),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 黄填充样式。
        /// </summary>
        public static ICfRuleData GradienFillYellow
        {
            get
            {
                // Same settings as the other gradient presets, with its own bar and border color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(255, 182, 40),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(255, 182, 40),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 浅蓝填充样式。
        /// </summary>
        public static ICfRuleData GradienFillLightBlue
        {
            get
            {
                // Same settings as the other gradient presets, with its own bar and border color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(0, 138, 239),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(0, 138, 239),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 紫填充样式。
        /// </summary>
        public static ICfRuleData GradienFillPurple
        {
            get
            {
                // Same settings as the other gradient presets, with its own bar and border color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Graident,
                    _barColor = Color.FromArgb(214, 0, 123),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.Solid,
                    _negativeBorderColorType = DatabarNegativeColorType.Color,
                    _borderColor = Color.FromArgb(214, 0, 123),
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _negativeBorderColor = Color.FromArgb(255, 0, 0),
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 蓝填充样式。
        /// </summary>
        public static ICfRuleData SolidFillBlue
        {
            get
            {
                // Solid presets fill with one color and draw no border, so no border color or
                // negative border settings are set; unlike the gradient presets, _axisPosition is
                // set to Automatic here.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(99, 142, 198),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 绿填充样式。
        /// </summary>
        public static ICfRuleData SolidFillGreen
        {
            get
            {
                // Same settings as the blue solid preset; only the bar color differs.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(99, 195, 132),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 红填充样式。
        /// </summary>
        public static ICfRuleData SolidFillRed
        {
            get
            {
                // Same settings as the other solid presets, with its own bar color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(255, 85, 90),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 黄填充样式。
        /// </summary>
        public static ICfRuleData SolidFillYellow
        {
            get
            {
                // Same settings as the other solid presets, with its own bar color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(255, 182, 40),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 浅蓝填充样式。
        /// </summary>
        public static ICfRuleData SolidFillLightBlue
        {
            get
            {
                // Same settings as the other solid presets, with its own bar color.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(0, 138, 239),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        /// <summary>
        /// 紫填充样式。
        /// </summary>
        public static ICfRuleData SolidFillPurple
        {
            get
            {
                // Same settings as the other solid presets, with its own bar color; like the rest,
                // it is built anew on each read.
                return new DatabarCfRuleData()
                {
                    _minValueType = CfValueType.AutoMin,
                    _maxValueType = CfValueType.AutoMax,
                    _showValue = true,
                    _barFillType = DatabarFillType.Solid,
                    _barColor = Color.FromArgb(214, 0, 123),
                    _direction = DatabarDirection.Context,
                    _negativeColorType = DatabarNegativeColorType.Color,
                    _borderType = DatabarBorderType.No,
                    _negativeFillColor = Color.FromArgb(255, 0, 0),
                    _axisPosition = DatabarAxisPosition.Automatic,
                    _axisColor = Color.FromArgb(0, 0, 0),
                };
            }
        }
        #endregion
    }
}
