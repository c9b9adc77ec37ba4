// Stand-in for the resource managers of GrapeCity.Wpf.SpreadSheet.UI (string tables of the spreadsheet control's screens),
// written from their callers: each table is a ResourceManager over a .resources file of this assembly (Res/<name>.resx, shipped empty).
#nullable disable
using System.Resources;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
    public static class ResourceManagers
    {
        /// <summary>
        /// The ResourceManager constructor does not open the .resources file. A table that is
        /// missing from the assembly only shows up at the first GetString or GetObject, which then
        /// throws MissingManifestResourceException. A key that is absent from a table that does
        /// exist gives null.
        /// </summary>
        private static ResourceManager Load(string name) => new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res." + name, typeof(ResourceManagers).Assembly);

        private static ResourceManager _alignmentView, _borderView, _chartSelectDataSource, _colorPickerDropdown, _createTable, _customAutoFilter,
            _customColorPicker, _customSort, _dataValidation, _defineNameControl, _fillControl, _fillView, _filterContextMenu, _insertChart,
            _moveChart, _nameManager, _pageSetup, _pivotFieldSettings, _pivotGroupField, _pivotTableContextMenu, _pivotTableOptions,
            _pivotTableSortValue, _resizeTable, _resourceStrings, _sortFormControl, _sortOptionsControl, _spreadContextMenu, _strings,
            _tabStrip, _tableStyle;

        public static ResourceManager AlignmentView => _alignmentView ??= Load(nameof(AlignmentView));
        public static ResourceManager BorderView => _borderView ??= Load(nameof(BorderView));
        public static ResourceManager ChartSelectDataSource => _chartSelectDataSource ??= Load(nameof(ChartSelectDataSource));
        public static ResourceManager ColorPickerDropdown => _colorPickerDropdown ??= Load(nameof(ColorPickerDropdown));
        public static ResourceManager CreateTable => _createTable ??= Load(nameof(CreateTable));
        public static ResourceManager CustomAutoFilter => _customAutoFilter ??= Load(nameof(CustomAutoFilter));
        public static ResourceManager CustomColorPicker => _customColorPicker ??= Load(nameof(CustomColorPicker));
        public static ResourceManager CustomSort => _customSort ??= Load(nameof(CustomSort));
        public static ResourceManager DataValidation => _dataValidation ??= Load(nameof(DataValidation));
        public static ResourceManager DefineNameControl => _defineNameControl ??= Load(nameof(DefineNameControl));
        public static ResourceManager FillControl => _fillControl ??= Load(nameof(FillControl));
        public static ResourceManager FillView => _fillView ??= Load(nameof(FillView));
        public static ResourceManager FilterContextMenu => _filterContextMenu ??= Load(nameof(FilterContextMenu));
        public static ResourceManager InsertChart => _insertChart ??= Load(nameof(InsertChart));
        public static ResourceManager MoveChart => _moveChart ??= Load(nameof(MoveChart));
        public static ResourceManager NameManager => _nameManager ??= Load(nameof(NameManager));
        public static ResourceManager PageSetup => _pageSetup ??= Load(nameof(PageSetup));
        public static ResourceManager PivotFieldSettings => _pivotFieldSettings ??= Load(nameof(PivotFieldSettings));
        public static ResourceManager PivotGroupField => _pivotGroupField ??= Load(nameof(PivotGroupField));
        public static ResourceManager PivotTableContextMenu => _pivotTableContextMenu ??= Load(nameof(PivotTableContextMenu));
        public static ResourceManager PivotTableOptions => _pivotTableOptions ??= Load(nameof(PivotTableOptions));
        public static ResourceManager PivotTableSortValue => _pivotTableSortValue ??= Load(nameof(PivotTableSortValue));
        public static ResourceManager ResizeTable => _resizeTable ??= Load(nameof(ResizeTable));
        public static ResourceManager ResourceStrings => _resourceStrings ??= Load(nameof(ResourceStrings));
        public static ResourceManager SortFormControl => _sortFormControl ??= Load(nameof(SortFormControl));
        public static ResourceManager SortOptionsControl => _sortOptionsControl ??= Load(nameof(SortOptionsControl));
        public static ResourceManager SpreadContextMenu => _spreadContextMenu ??= Load(nameof(SpreadContextMenu));
        public static ResourceManager Strings => _strings ??= Load(nameof(Strings));
        public static ResourceManager TabStrip => _tabStrip ??= Load(nameof(TabStrip));
        public static ResourceManager TableStyle => _tableStyle ??= Load(nameof(TableStyle));

        /// <summary>The conditional-formatting string table; callers name it as a type (aliases) and call it statically.</summary>
        public static class ConditionalFormatting
        {
            private static ResourceManager _manager;
            public static ResourceManager Manager => _manager ??= Load(nameof(ConditionalFormatting));
            public static string GetString(string name) => Manager.GetString(name);
            public static object GetObject(string name) => Manager.GetObject(name);
        }

        /// <summary>Dialog string tables grouped by dialog.</summary>
        public static class Dialogs
        {
            private static ResourceManager _sheetSelector;
            /// <summary>
            /// This table is loaded under the base name
            /// GrapeCity.Wpf.SpreadSheet.Res.Dialogs.SheetSelector, so it resolves from a Dialogs
            /// subfolder of Res.
            /// </summary>
            public static ResourceManager SheetSelector => _sheetSelector ??= Load("Dialogs." + nameof(SheetSelector));
        }

        public static class Constants
        {
            /// <summary>
            /// DefaultDialogTitle is not cached: each read looks the key up again in the Strings
            /// table.
            /// </summary>
            public static string DefaultDialogTitle => Strings.GetString(nameof(DefaultDialogTitle));
        }
    }
}
