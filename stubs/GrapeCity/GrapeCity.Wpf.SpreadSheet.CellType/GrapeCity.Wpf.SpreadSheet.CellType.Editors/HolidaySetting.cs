// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.HolidaySetting (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class HolidaySetting : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.HolidaySettingBase
    {
        public string HolidaySettingName { get; set; }
        public event global::System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        public bool IsActive { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IHolidays Holidays { get; set; }
    }
}
