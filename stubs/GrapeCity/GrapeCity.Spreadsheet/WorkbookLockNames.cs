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
    }

    public static class Records
    {
        public static class WorkBookLocks
        {
            public const GcWorkbookLocks Structure_Locked = GcWorkbookLocks.Structure;
        }
    }
}
