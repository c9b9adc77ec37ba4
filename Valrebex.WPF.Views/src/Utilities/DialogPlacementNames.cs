/*
 * Names that identify where each dialog is placed, one constant per dialog or dialog-like window.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class DialogPlacementNames
    {
        public const string SelectBatchDialog = "SelectBatchDialog";
        public const string AddSamplesDialog = "AddSamplesDialog";
        public const string SelectMethodDialog = "SelectMethodDialog";
        public const string GridEditor = "GridEditor";
        public const string PlotFieldSettings = "PlotFieldSettings";
        public const string HtmlFieldSettings = "HtmlFieldSettings";
        /// <summary>
        /// The four spreadsheet designer dialogs carry a SpreadDesigner prefix in their values, so
        /// each value differs from its constant name. Every other value equals its constant name,
        /// and several of them match keys in DialogGridSettingsKeys.
        /// </summary>
        public const string DefineImportDialog = "SpreadDesignerDefineImportDialog";
        public const string DefineReportDialog = "SpreadDesignerDefineReportDialog";
        public const string DefineExportDialog = "SpreadDesignerDefineExportDialog";
        public const string AddSheetDialog = "SpreadDesignerAddSheetDialog";
        public const string ColorEditor = "ColorEditor";
        public const string FormatEditor = "FormatEditor";
        public const string GridConfiguration = "GridConfiguration";
        public const string SampleExtraction = "SampleExtraction";
        public const string AppendMethodConflict = "AppendMethodConflict";
        public const string AppendWorkbookConflict = "AppendWorkbookConflict";
        public const string RemoveSamples = "RemoveSamples";
        public const string RecoveryBatchPrompt = "RecoveryBatchPrompt";
    }
}
