// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.ClipboardMonitor (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI
{
    public class ClipboardMonitor
    {
        public ClipboardMonitor(global::System.Windows.Window window) { }
        public event global::System.EventHandler ClipboardUpdate;
        public void Start() { }
        public bool _externalUsed { get; set; }
        public void Stop() { }
        public static global::GrapeCity.Wpf.SpreadSheet.UI.ClipboardMonitor CreateFrom(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) => default!;
    }
}
