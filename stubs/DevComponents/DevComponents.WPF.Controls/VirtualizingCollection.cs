// Stand-in for DevComponents.WPF.Controls.VirtualizingCollection (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class VirtualizingCollection : global::System.ComponentModel.INotifyPropertyChanged
    {
        public bool IsInitializing { get; set; }
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
