/*
 * Binds a workbook set to WpfFactory.Default and turns off the default compatible calc features.
 * It creates the WPF command manager and reports every feature as supported except None.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
    using GrapeCity.Spreadsheet.Commands;
    internal sealed class WpfWorkbookSet:WorkbookSet
    {
        public WpfWorkbookSet(System.Globalization.CultureInfo culture):base(WpfFactory.Default, culture)
        { }
        protected override bool DefaultCompatibleCalcFeatures
        {
            get { return false; }
        }

        protected override void OnWorkbookRemoved(Workbook removedWorkbook, bool disposeAssociators)
        {
            // When a workbook leaves the set, its BelnoRex control is detached so that the control
            // no longer references it.
            if (removedWorkbook is WpfWorkbook wpfWorkbook && wpfWorkbook.Spread != null)
            {
                BelnoRex spread = wpfWorkbook.Spread;
                spread.WorkbookInternal = null;
            }
        }

        protected override CommandManager CreateCommandManager()
        {
            return new SpreadWpfCommandManager(this);
        }

        protected override bool IsSupported(SupportedFeatures feature)
        {
            if (feature == SupportedFeatures.None)
            {
                return false;
            }
            return true;
        }
    }
}
