/*
 * Supplies display data for a spreadsheet report designer's styling features. Three
 * conditional-format info classes each turn a rule into a localized description: a fixed text for
 * the outer class, an empty text for formula rules, and one text per date-occurring operator. The
 * alternating-row style gallery uses two cached static lookups. AlternatingRowItem.GetList yields
 * the gallery entries, and each entry's CommandParameter string has exactly the key format of the
 * color dictionary built by AlternatingRowsTable.GetList, so a chosen entry can be resolved to its
 * colors. PrintHeaderOption is a command-bearing gallery item whose icon opacity is a WPF
 * dependency property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using System.Windows.Media;

using Color = System.Windows.Media.Color;

namespace ReportDesign
{
    /// <summary>
    /// 条件付き複数の基底情報を表す。
    /// </summary>
    internal class UniqueRuleInfoItem : ConditionalFormatInfoItem
    {
        /// <summary>
        /// UniqueRuleInfoを初期化します。
        /// </summary>
        /// <param name="rule">ルール</param>
        public UniqueRuleInfoItem(FormattingRuleBase rule) : base(rule)
        {
        }

        /// <summary>
        /// 複数の値が存在するときのルールの説明内容を取得する。
        /// </summary>
        /// <returns></returns>
        protected override string GetRuleDescription()
        {
            // The text comes from one resource entry and does not read the rule passed to the
            // constructor, so every rule wrapped by this class, whatever its settings, gets the
            // same description.
            return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_UniqueRule;
        }

        #region class FormulaRuleInfoItem 数式の基底情報を表す

        /// <summary>
        /// 数式の基底情報を表す。
        /// </summary>
        /// <seealso cref="ReportDesign.UniqueRuleInfoItem" />
        internal class FormulaRuleInfoItem : ConditionalFormatInfoItem
        {
            /// <summary>
            /// FormulaRuleInfoItemを初期化します。
            /// </summary>
            /// <param name="rule">ルール</param>
            public FormulaRuleInfoItem(FormulaRule rule) : base(rule)
            {
            }

            /// <summary>
            /// 数式が存在するときのルールの説明内容を取得する。
            /// </summary>
            /// <returns></returns>
            protected override string GetRuleDescription()
            {
                // Returns an empty description for every formula rule; the rule's formula is not
                // read here, so nothing about the formula reaches the description text.
                return string.Empty;
            }
        }

        #endregion

        #region class DateOccurringRuleInfoItem 日付表示の基底情報を表す

        /// <summary>
        /// 日付表示の基底情報を表す。
        /// </summary>
        /// <seealso cref="ReportDesign.UniqueRuleInfoItem" />
        internal class DateOccurringRuleInfoItem : ConditionalFormatInfoItem
        {
            /// <summary>
            /// 日付表示
            /// </summary>
            public DateOccurringRule DateOccurringRule { get { return Rule as DateOccurringRule; } }

            /// <summary>
            /// タイプによる日付表示情報を初期化する。
            /// </summary>
            /// <param name="rule">ルール</param>
            public DateOccurringRuleInfoItem(DateOccurringRule rule) : base(rule)
            {
            }

            /// <summary>
            /// 日付表示の種類に応じたルールの説明内容を取得する。
            /// </summary>
            /// <returns>ルールの説明内容</returns>
            protected override string GetRuleDescription()
            {
                // Operator is read through the DateOccurringRule property, which casts Rule with
                // as. If Rule is not a DateOccurringRule, the cast yields null and this line
                // throws NullReferenceException. The item therefore relies on Rule holding a
                // DateOccurringRule.
                switch (DateOccurringRule.Operator)
                {
                    // Each case maps exactly one DateOccurringType value to its own resource
                    // string and returns at once, so there is no fall-through and the order of the
                    // cases does not change any result.
                    case DateOccurringType.Today:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Today;
                    // Yesterday and Tomorrow have their own resource entries, separate from Today.
                    // The returned text is the resource content as it stands; no date is computed
                    // or formatted here.
                    case DateOccurringType.Yesterday:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Yesterday;
                    case DateOccurringType.Tomorrow:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Tomorrow;
                    // Last7Days is the only multi-day range that is not a calendar week or month.
                    // In total the switch gives texts for ten operator values; every other value
                    // reaches the default branch.
                    case DateOccurringType.Last7Days:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Last7Days;
                    // The three month cases come before the three week cases. Reordering them is
                    // harmless because each label matches a single distinct enum value.
                    case DateOccurringType.ThisMonth:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisMonth;
                    case DateOccurringType.LastMonth:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastMonth;
                    case DateOccurringType.NextMonth:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextMonth;
                    // Week cases mirror the month cases as This, Last and Next. Each is a separate
                    // resource key, so changing one text does not affect the others.
                    case DateOccurringType.ThisWeek:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisWeek;
                    case DateOccurringType.LastWeek:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastWeek;
                    case DateOccurringType.NextWeek:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextWeek;
                    // Any operator not listed above, including an integer cast to the enum that
                    // has no named member, yields an empty string instead of an exception.
                    default:
                        return string.Empty;
                }
            }
        }

        #endregion

        /// <summary>
        /// 印刷タイトルの設定を行うInfo。
        /// </summary>
        internal class PrintHeaderOption : DependencyObject, ICommandGalleryItemParent
        {
            /// <summary>
            /// 行または列見出し設定のリストを取得する。
            /// </summary>
            /// <returns></returns>
            public static List<PrintHeaderOption> GetList()
            {
                // 行または列見出し設定の一覧データ
                return new List<PrintHeaderOption>();
            }

            /// <summary>
            /// アイテムのアイコンの画像のパスを取得する。
            /// </summary>
            /// <value>
            /// アイテムのアイコンの画像のパス。
            /// </value>
            public string Icon
            {
                // The same pack URI is returned for every instance, whatever IsRowHeader or
                // Content hold. It points into the ReportDesigner assembly's resources, and the
                // image is only loaded when a binding or caller resolves the URI, not here.
                get { return @"pack://application:,,,/ReportDesigner;component\Images/checked16.png"; }
            }

            /// <summary>
            /// アイテムのコンテンツを取得または設定する。
            /// </summary>
            /// <value>
            /// アイテムのコンテンツ。
            /// </value>
            public string Content { get; set; }

            /// <summary>
            /// アイコンの不透明度を取得または設定する。
            /// </summary>
            /// <value>
            /// アイコンの不透明度。
            /// </value>
            public double Opacity
            {
                // Opacity lives in the WPF property system rather than a field, so it can be bound
                // or styled. Until it is set, the read returns the registered default 0.0, a fully
                // transparent icon. The cast unboxes the stored object, which is a double because
                // the property was registered with that type and SetValue rejects other types.
                get { return (double)GetValue(OpacityProperty); }
                // SetValue goes through the dependency property, so bindings on Opacity are
                // notified of the change. Like GetValue, it has to run on the thread that created
                // this DependencyObject.
                set { SetValue(OpacityProperty, value); }
            }

            /// <summary>
            /// アイテムのコマンドを取得または設定する。
            /// </summary>
            /// <value>
            /// アイテムのコマンド。
            /// </value>
            public ICommand Command { get; set; }

            /// <summary>
            /// アイテムのコマンドのパラメータを取得または設定する。
            /// </summary>
            /// <value>
            /// コマンドのパラメータ。
            /// </value>
            public object CommandParameter { get; set; }

            /// <summary>
            /// アイテムがが行見出しかどうかを取得または設定する。
            /// </summary>
            /// <value>
            /// true:行見出し
            /// false:列見出し
            /// </value>
            public bool IsRowHeader { get; set; }

            /// <summary>
            /// 不透明度(Opacity)の依存関係プロパティを取得する。
            /// </summary>
            public static readonly DependencyProperty OpacityProperty =
                DependencyProperty.Register("Opacity", typeof(double), typeof(PrintHeaderOption), new PropertyMetadata(0.0));
        }

        /// <summary>
        /// 解除された代替行・列の列挙
        /// </summary>
        internal class AlternatingRowItem
        {
            /// <summary>
            /// 代替行・列の一覧
            /// </summary>
            private static List<AlternatingRowItem> _alternatingRowItems;

            #region Instance

            /// <summary>
            /// 代替行・列の一覧を取得する。
            /// </summary>
            /// <returns></returns>
            public static List<AlternatingRowItem> GetList()
            {
                // The list is built on the first call and kept in the static field. Every later
                // call returns that same List instance, so an item a caller adds, removes or edits
                // is seen by all later callers.
                if (_alternatingRowItems == null)
                {
                    // The field is assigned before any item is added. If building stops part way,
                    // later calls find a non-null, partly filled list and do not rebuild it.
                    _alternatingRowItems = new List<AlternatingRowItem>();
                    // Each entry carries a number and a Kind string. CommandParameter joins them
                    // after the shared prefix, so this first entry yields prefix + Light text +
                    // "1", the same string used as the first Light key in
                    // AlternatingRowsTable.GetList.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 1, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 2, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 3, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 4, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 5, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 6, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 7, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    // Light numbers run from 1 to 14 without gaps, matching the 14 Light keys in
                    // AlternatingRowsTable. An item whose number had no key there would produce a
                    // CommandParameter with no color entry behind it.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 8, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 9, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 10, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 11, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 12, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 13, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    // This is the last Light entry. The order of the Add calls is the order of the
                    // returned list: Light first, then Medium, then Dark.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 14, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light });
                    // Numbering restarts at 1 for Medium. Uniqueness comes from Kind plus number:
                    // Light 1 and Medium 1 give different CommandParameter strings because their
                    // Kind texts differ.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 1, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 2, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 3, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 4, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 5, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 6, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 7, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    // Medium runs from 1 to 21, the largest group. The 21 Medium keys in the color
                    // table are added in the same order.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 8, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 9, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 10, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 11, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 12, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 13, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 14, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    // Medium 15 to 21 use the same backgrounds in the color table as Medium 8 to
                    // 14 and differ only in line colors, so these items are told apart only by
                    // their numbers.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 15, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 16, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 17, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 18, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 19, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 20, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    // Medium 21 closes the Medium group; its key "21" is the highest number used
                    // in any group.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 21, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium });
                    // Dark restarts at 1 and runs to 11. That makes 14 + 21 + 11 = 46 items in
                    // total, the same count as the keys in AlternatingRowsTable.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 1, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 2, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 3, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 4, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 5, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 6, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 7, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 8, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 9, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 10, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                    // Dark 11 is the last entry, so the Dark group is shorter than both Light and
                    // Medium.
                    _alternatingRowItems.Add(new AlternatingRowItem() { No = 11, Kind = ReportDesign.Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark });
                }
                // Returns the cached list itself, not a copy, including the instances whose
                // Command property callers may set.
                return _alternatingRowItems;
            }

            /// <summary>
            /// コマンド
            /// </summary>
            public ICommand Command { get; set; }

            /// <summary>
            /// 代替行・列の名称
            /// </summary>
            public object CommandParameter
            {
                // The value is rebuilt on every read by plain concatenation with no separator:
                // prefix, Kind, then No as digits. With Kind set to the Medium resource and No =
                // 12, it gives prefix + Medium text + "12", exactly the key added for Medium 12.
                // ToolTip uses the same parts with spaces between them, so it serves for display
                // and does not match any key.
                get { return Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Kind + No.ToString(); }
            }

            /// <summary>
            /// ツールチップ
            /// </summary>
            public string ToolTip { get { return $"{Properties.Resources.Ribbon_Home_Styles_AlternatingRow} {Kind} {No.ToString()}"; } }

            /// <summary>
            /// 連番
            /// </summary>
            public int No { get; set; }

            /// <summary>
            /// 種類
            /// </summary>
            public string Kind { get; set; }

            #endregion
        }


        /// <summary>
        /// 解除された代替行・列のテーブル値
        /// </summary>
        internal class AlternatingRowsTable
        {
            /// <summary>
            /// 代替行・列の名称
            /// </summary>
            private static Dictionary<string, AlternatingRowsTable> list;

            #region Instance

            /// <summary>
            /// 代替行・列テーブルの値を取得する。
            /// </summary>
            /// <returns></returns>
            public static Dictionary<string, AlternatingRowsTable> GetList()
            {
                // The dictionary is built on the first call and cached in the static field. The
                // AlternatingRowsTable objects inside have public setters, so a change made to one
                // by any caller is seen by every later lookup.
                if (list == null)
                {
                    // Keys are compared with OrdinalIgnoreCase, so lookups ignore letter case, and
                    // two keys differing only in case count as duplicates. Dictionary.Add throws
                    // ArgumentException on a duplicate key, so each prefix + kind + number string
                    // must be unique or building the table fails. The field is assigned before
                    // filling, so a failure leaves a partial table cached.
                    list = new Dictionary<string, AlternatingRowsTable>(StringComparer.OrdinalIgnoreCase);
                    // Light
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "1", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 216,G = 216, B = 216, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid =  new Color() { R = 216, G = 216, B = 216, A = 255 },
                        VGridLineOfGrid = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Light 1 to 7 share one layout: row 1 background and both grid-line colors
                    // are one value, row 2 is white, and VGridLineOfCell is null. Each color sets
                    // A = 255 explicitly, because Color is a struct whose fields start at zero and
                    // leaving A out would make it transparent. Light 2's foreground 55,96,145 is
                    // also Dark 2's BackgroundOfRow1.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "2", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        VGridLineOfGrid = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 55, G = 96, B = 145, A = 255 }
                    });
                    // Light 3 follows the Light 1 to 7 layout. Its foreground 149,55,53 equals
                    // Dark 3's BackgroundOfRow1, and its row 1 color 242,221,220 reappears as
                    // Medium 3's row 1 and Medium 10's row 2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "3", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid =  new Color() { R = 242, G = 221, B = 220, A = 255 },
                        VGridLineOfGrid = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 149, G = 55, B = 53, A = 255 }
                    });
                    // Light 4's foreground 117,146,60 is Dark 4's row 1 color. Its row 1 color
                    // 234,241,221 is reused as row 2 by Medium 11 and Dark 10.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "4", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        VGridLineOfGrid = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 117, G = 146, B = 60, A = 255 }
                    });
                    // Light 5 follows the same pairing: foreground 96,73,123 equals Dark 5's
                    // BackgroundOfRow1, and row 1 229,224,236 returns as Medium 12's row 2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "5", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        VGridLineOfGrid = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 96, G = 73, B = 123, A = 255 }
                    });
                    // Light 6's foreground 49,132,155 is Dark 6's row 1 color. Its row 1 color
                    // 219,238,243 becomes row 2 of Medium 13 and Dark 11.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "6", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid =  new Color() { R = 219, G = 238, B = 243, A = 255 },
                        VGridLineOfGrid = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 49, G = 132, B = 155, A = 255 }
                    });
                    // Light 7 ends the first layout. Its foreground 228,109,10 is Dark 7's row 1
                    // color, and its row 1 253,233,217 is Medium 14's row 2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "7", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        VGridLineOfGrid = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = new Color() { R = 228, G = 109, B = 10, A = 255 }
                    });
                    // Light 8 to 14 switch layout. The backgrounds repeat Light 1 to 7 in order
                    // (Light 8 row 1 equals Light 1 row 1, 216,216,216), the foreground is black,
                    // and all three line properties, including VGridLineOfCell, share one line
                    // color. Here that line color is black.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "8", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = Colors.Black,
                        VGridLineOfGrid = Colors.Black,
                        VGridLineOfCell = Colors.Black,
                        Foreground = Colors.Black
                    });
                    // Light 9 repeats Light 2's backgrounds. Its line color 79,129,189 is Dark 2's
                    // BackgroundOfRow2, and Light 10 to 14 pair with Dark 3 to 7 the same way.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "9", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 79, G = 129, B = 189, A = 255 },
                        VGridLineOfGrid = new Color() { R = 79, G = 129, B = 189, A = 255 },
                        VGridLineOfCell = new Color() { R = 79, G = 129, B = 189, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Light 10 keeps Light 3's backgrounds. Its single line color 192,80,77 equals
                    // Dark 3's BackgroundOfRow2 and is set on all three line properties.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "10", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 192, G = 80, B = 77, A = 255 },
                        VGridLineOfGrid = new Color() { R = 192, G = 80, B = 77, A = 255 },
                        VGridLineOfCell = new Color() { R = 192, G = 80, B = 77, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Light 11's line color 155,187,89 equals Dark 4's row 2 color and also Medium
                    // 4's HGridLineOfGrid.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "11", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 155, G = 187, B = 89, A = 255 },
                        VGridLineOfGrid = new Color() { R = 155, G = 187, B = 89, A = 255 },
                        VGridLineOfCell = new Color() { R = 155, G = 187, B = 89, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Light 12 uses Light 5's backgrounds with line color 128,100,162, which is
                    // Dark 5's BackgroundOfRow2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "12", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 128, G = 100, B = 162, A = 255 },
                        VGridLineOfGrid = new Color() { R = 128, G = 100, B = 162, A = 255 },
                        VGridLineOfCell = new Color() { R = 128, G = 100, B = 162, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Light 13's line color 75,172,198 appears again as Dark 6's row 2 color and
                    // as Medium 6's HGridLineOfGrid.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "13", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 75, G = 172, B = 198, A = 255 },
                        VGridLineOfGrid = new Color() { R = 75, G = 172, B = 198, A = 255 },
                        VGridLineOfCell = new Color() { R = 75, G = 172, B = 198, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Light 14 is the last Light key, "14". Its line color 247,150,70 equals Dark
                    // 7's BackgroundOfRow2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Light + "14", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 247, G = 150, B = 70, A = 255 },
                        VGridLineOfGrid = new Color() { R = 247, G = 150, B = 70, A = 255 },
                        VGridLineOfCell = new Color() { R = 247, G = 150, B = 70, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "1", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid =  Colors.Black,
                        VGridLineOfGrid = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 1 to 7 keep the Light 1 to 7 backgrounds and a null VGridLineOfCell,
                    // but split the grid lines. VGridLineOfGrid equals row 1's color, while
                    // HGridLineOfGrid is a separate, stronger color: black for Medium 1 and
                    // 149,179,215 here. The foreground is black in every Medium entry.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "2", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 149, G = 179, B = 215, A = 255 },
                        VGridLineOfGrid = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 3's HGridLineOfGrid 217,151,149 is reused by Medium 17 for all three
                    // of its line properties.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "3", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 217, G = 151, B = 149, A = 255 },
                        VGridLineOfGrid = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 4's HGridLineOfGrid 155,187,89 matches Light 11's lines. Medium 18,
                    // in the same position of the last group, uses 194,214,154 instead, so this
                    // color is not repeated there.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "4", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 155, G = 187, B = 89, A = 255 },
                        VGridLineOfGrid = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 5's horizontal line color 178,161,199 is the single line color of
                    // Medium 19.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "5", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 178, G = 161, B = 199, A = 255 },
                        VGridLineOfGrid = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 6's HGridLineOfGrid 75,172,198 matches Light 13's lines, while its
                    // VGridLineOfGrid repeats its own row 1 color, 219,238,243.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "6", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid =  new Color() { R = 75, G = 172, B = 198, A = 255 },
                        VGridLineOfGrid = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 7 ends the split-line layout. Its HGridLineOfGrid 250,192,144 is the
                    // line color of Medium 21.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "7", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        BackgroundOfRow2 = Colors.White,
                        HGridLineOfGrid = new Color() { R = 250, G = 192, B = 144, A = 255 },
                        VGridLineOfGrid = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        VGridLineOfCell = null,
                        Foreground = Colors.Black
                    });
                    // Medium 8 to 14 drop white from the backgrounds. Row 2 takes the Light 1 to 7
                    // row 1 colors in order, and row 1 a deeper color, for example 165,165,165
                    // over 216,216,216 here. All three line colors are white.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "8", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 165, G = 165, B = 165, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 9's row 2 color 219,229,241 is Light 2's row 1 color. Dark 9 reuses
                    // both of these backgrounds unchanged.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "9", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 184, G = 204, B = 228, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 10 pairs 230,185,184 with Light 3's 242,221,220. Unlike Medium 9 and
                    // 11, no Dark entry copies these backgrounds.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "10", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 230, G = 185, B = 184, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 11's backgrounds, 215,228,188 over 234,241,221, are copied by Dark
                    // 10.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "11", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 215, G = 228, B = 188, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 12 pairs 204,192,218 with Light 5's row 1 color. Its lines stay white
                    // like the rest of Medium 8 to 14.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "12", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 204, G = 192, B = 218, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 13's backgrounds, 182,221,232 over 219,238,243, are reused unchanged
                    // by Dark 11.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "13", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 182, G = 221, B = 232, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 14 closes the white-line group, pairing 252,213,180 with Light 7's
                    // row 1 color 253,233,217.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "14", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 252, G = 213, B = 180, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        HGridLineOfGrid = Colors.White,
                        VGridLineOfGrid = Colors.White,
                        VGridLineOfCell = Colors.White,
                        Foreground = Colors.Black
                    });
                    // Medium 15 to 21 repeat the backgrounds of Medium 8 to 14 in order; only the
                    // lines change. Medium 15 uses black for all three line colors where Medium 8
                    // used white.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "15", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 165, G = 165, B = 165, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        HGridLineOfGrid = Colors.Black,
                        VGridLineOfGrid = Colors.Black,
                        VGridLineOfCell = Colors.Black,
                        Foreground = Colors.Black
                    });
                    // Medium 16 has Medium 9's backgrounds and line color 149,179,215, the
                    // HGridLineOfGrid color of Medium 2.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "16", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 184, G = 204, B = 228, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        HGridLineOfGrid = new Color() { R = 149, G = 179, B = 215, A = 255 },
                        VGridLineOfGrid = new Color() { R = 149, G = 179, B = 215, A = 255 },
                        VGridLineOfCell =new Color() { R = 149, G = 179, B = 215, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium 17 has Medium 10's backgrounds and the line color 217,151,149 that
                    // Medium 3 uses for its horizontal lines.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "17", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 230, G = 185, B = 184, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 242, G = 221, B = 220, A = 255 },
                        HGridLineOfGrid = new Color() { R = 217, G = 151, B = 149, A = 255 },
                        VGridLineOfGrid = new Color() { R = 217, G = 151, B = 149, A = 255 },
                        VGridLineOfCell = new Color() { R = 217, G = 151, B = 149, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium 18's line color 194,214,154 appears nowhere else in the table. Its
                    // backgrounds match Medium 11.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "18", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 215, G = 228, B = 188, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        HGridLineOfGrid = new Color() { R = 194, G = 214, B = 154, A = 255 },
                        VGridLineOfGrid = new Color() { R = 194, G = 214, B = 154, A = 255 },
                        VGridLineOfCell =  new Color() { R = 194, G = 214, B = 154, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium 19 has Medium 12's backgrounds and line color 178,161,199, taken from
                    // Medium 5's HGridLineOfGrid.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "19", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 204, G = 192, B = 218, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 229, G = 224, B = 236, A = 255 },
                        HGridLineOfGrid = new Color() { R = 178, G = 161, B = 199, A = 255 },
                        VGridLineOfGrid = new Color() { R = 178, G = 161, B = 199, A = 255 },
                        VGridLineOfCell = new Color() { R = 178, G = 161, B = 199, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium 20's line color 147,205,221 occurs only here, while its backgrounds
                    // repeat Medium 13.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "20", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 =  new Color() { R = 182, G = 221, B = 232, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        HGridLineOfGrid = new Color() { R = 147, G = 205, B = 221, A = 255 },
                        VGridLineOfGrid = new Color() { R = 147, G = 205, B = 221, A = 255 },
                        VGridLineOfCell = new Color() { R = 147, G = 205, B = 221, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Medium 21 is the last Medium key, "21". Its line color 250,192,144 equals
                    // Medium 7's HGridLineOfGrid.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Medium + "21", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 252, G = 213, B = 180, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 253, G = 233, B = 217, A = 255 },
                        HGridLineOfGrid = new Color() { R = 250, G = 192, B = 144, A = 255 },
                        VGridLineOfGrid = new Color() { R = 250, G = 192, B = 144, A = 255 },
                        VGridLineOfCell = new Color() { R = 250, G = 192, B = 144, A = 255 },
                        Foreground = Colors.Black
                    });
                    // Dark
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "1", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 64, G = 64, B = 64, A = 255 },
                        BackgroundOfRow2 =  new Color() { R = 115, G = 115, B = 115, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Every Dark entry sets all line colors to R=G=B=255 with A=0. An alpha of 0
                    // makes a color fully transparent, so no visible line results, yet the
                    // property is non-null, unlike VGridLineOfCell in Light and Medium 1 to 7.
                    // Dark 1 to 7 pair a darker row 1 with a lighter row 2 and a white foreground;
                    // Dark 2 is 55,96,145 over 79,129,189.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "2", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 =new Color() { R = 55, G = 96, B = 145, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 79, G = 129, B = 189, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 3 uses 149,55,53 over 192,80,77. These are Light 3's foreground and
                    // Light 10's line color.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "3", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 149, G = 55, B = 53, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 192, G = 80, B = 77, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 4 pairs 117,146,60 with 155,187,89, the same two colors used as Light
                    // 4's foreground and Light 11's lines.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "4", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 =new Color() { R = 117, G = 146, B = 60, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 155, G = 187, B = 89, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 5's backgrounds are Light 5's foreground and Light 12's line color,
                    // again with transparent lines and white text.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "5", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 96, G = 73, B = 123, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 128, G = 100, B = 162, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 6 combines 49,132,155 and 75,172,198, the colors of Light 6's
                    // foreground and Light 13's lines.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "6", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 49, G = 132, B = 155, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 75, G = 172, B = 198, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 7 is the last entry with a white foreground. Its rows use Light 7's
                    // foreground color and Light 14's line color.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "7", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 228, G = 109, B = 10, A = 255 },
                        BackgroundOfRow2 =new Color() { R = 247, G = 150, B = 70, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.White
                    });
                    // Dark 8 to 11 switch to a black foreground and copy their backgrounds from
                    // the Medium group. Dark 8 equals Medium 8: 165,165,165 over 216,216,216.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "8", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 165, G = 165, B = 165, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 216, G = 216, B = 216, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.Black
                    });
                    // Dark 9's backgrounds are identical to Medium 9's, so only the transparent
                    // lines set it apart from that entry.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "9", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 184, G = 204, B = 228, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 229, B = 241, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.Black
                    });
                    // Dark 10 copies Medium 11, not Medium 10, so Dark numbers do not line up with
                    // Medium numbers from here on.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "10", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 215, G = 228, B = 188, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 234, G = 241, B = 221, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.Black
                    });
                    // Dark 11 copies Medium 13's backgrounds. It is the last key added, which
                    // brings the dictionary to 46 entries.
                    list.Add(Properties.Resources.Ribbon_Home_Styles_AlternatingRow + Properties.Resources.Ribbon_Home_Styles_AlternatingRow_Dark + "11", new AlternatingRowsTable()
                    {
                        BackgroundOfRow1 = new Color() { R = 182, G = 221, B = 232, A = 255 },
                        BackgroundOfRow2 = new Color() { R = 219, G = 238, B = 243, A = 255 },
                        HGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfGrid = new Color { R = 255, G = 255, B = 255, A = 0 },
                        VGridLineOfCell = new Color { R = 255, G = 255, B = 255, A = 0 },
                        Foreground = Colors.Black
                    });
                }
                // Returns the cached dictionary itself. A key that was never added, such as the
                // Dark kind with number 12, makes the indexer throw KeyNotFoundException, while
                // TryGetValue returns false.
                return list;
            }

            /// <summary>
            /// 行1の背景色
            /// </summary>
            public Color? BackgroundOfRow1 { get; set; }

            /// <summary>
            /// 行2の背景色
            /// </summary>
            public Color? BackgroundOfRow2 { get; set; }

            /// <summary>
            /// 行間の罫線の色
            /// </summary>
            public Color? HGridLineOfGrid { get; set; }

            /// <summary>
            /// 行と行の間隔部分の線の色
            /// </summary>
            public Color? VGridLineOfGrid { get; set; }

            /// <summary>
            /// セル間の縦線の色
            /// </summary>
            public Color? VGridLineOfCell { get; set; }

            /// <summary>
            /// フォントの色
            /// </summary>
            public Color? Foreground { get; set; }

            #endregion
        }

        /// <summary>
        /// 代替行・列の書式設定メニュー項目のインタフェース
        /// </summary>
        internal interface ICommandGalleryItemParent
        {
            /// <summary>
            /// コマンド
            /// </summary>
            ICommand Command { get; set; }

            /// <summary>
            /// コマンドのパラメータ
            /// </summary>
            object CommandParameter { get; set; }
        }

    }
}
