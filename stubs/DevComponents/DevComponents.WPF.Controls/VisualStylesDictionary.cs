// Stand-in for DevComponents.WPF.Controls.VisualStylesDictionary (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class VisualStylesDictionary : global::System.Windows.ResourceDictionary
    {
    }
}
