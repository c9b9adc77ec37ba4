// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.HolidayBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class HolidayBase
    {
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public virtual bool IsDefined(global::System.DateTime dateTime) => default!;
        public virtual string HolidayName { get; set; }
        public virtual bool IsYearly { get; set; }
        public virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DayType TypeOfDay(global::System.DateTime dateTime) => default!;
        public virtual object Clone() => default!;
    }
}
