// Stand-in for GrapeCity.Spreadsheet.AutoFilterItemCollection (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoFilterItemCollection : global::System.Collections.IEnumerable
    {
        public event global::System.EventHandler AllItemUnchecked;
        public event global::System.EventHandler AllItemChecked;
        public int Count { get; set; }
        public global::GrapeCity.Spreadsheet.AutoFilterItem this[int arg0] { get => default!; set { } }
        public void SuspendItemPropertyChanged() { }
        public void Clear() { }
        public void Add(global::GrapeCity.Spreadsheet.AutoFilterItem item) { }
        public void Insert(int arg0, global::GrapeCity.Spreadsheet.AutoFilterItem allItem) { }
        public void ResumeItemPropertyChanged() { }
        public void Add(global::GrapeCity.Spreadsheet.BlankFilterItem item) { }
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => default!;
    }
}
