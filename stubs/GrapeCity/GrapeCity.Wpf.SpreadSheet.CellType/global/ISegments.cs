// Stand-in for ISegments (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface ISegments
{
    event global::System.EventHandler<global::System.Collections.Specialized.NotifyCollectionChangedEventArgs> CollectionChanged;
    void SuspendEvents();
    void ResumeEvents();
    global::System.IDisposable SuspendMainEvents();
    int Count { get; }
    global::GrapeCity.Windows.Text.ISegment this[int i] { get; set; }
    bool SegmentsChanging { get; }
    void EndSegmentsChanging();
    void Clear();
    void BeginSegmentsChanging();
    T FirstOfType<T>() where T : class;
}
