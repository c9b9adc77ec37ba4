// Stand-in for the names under which GrapeCity.Wpf.SpreadSheet reads the workbook's structure lock (Locks, WorkbookLocks, Records.WorkBookLocks):
// each names a GcWorkbookLocks value, so the lock flags read under any of these names compare with Workbook.Locks.
namespace GrapeCity.Spreadsheet
{
    public static class Locks
    {
        public const GcWorkbookLocks Structure = GcWorkbookLocks.Structure;
    }

    public static class WorkbookLocks
    {
        public const GcWorkbookLocks None = default;
        public const global::GrapeCity.Spreadsheet.GcWorkbookLocks LockStructure = global::GrapeCity.Spreadsheet.GcWorkbookLocks.Structure;
        public const global::GrapeCity.Spreadsheet.GcWorkbookLocks Structure = global::GrapeCity.Spreadsheet.GcWorkbookLocks.Structure;
        public const global::GrapeCity.Spreadsheet.GcWorkbookLocks Windows = global::GrapeCity.Spreadsheet.GcWorkbookLocks.Windows;
    }

    public static class Records
    {
        public static class WorkBookLocks
        {
            public const GcWorkbookLocks Structure_Locked = GcWorkbookLocks.Structure;
        }
    }
}
