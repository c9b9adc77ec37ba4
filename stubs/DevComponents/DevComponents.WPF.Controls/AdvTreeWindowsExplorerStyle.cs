// Stand-in for DevComponents.WPF.Controls.AdvTreeWindowsExplorerStyle (class) of the DevComponents WPF controls: the Windows Explorer look of the tree (a resource dictionary), written from its callers in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    public class AdvTreeWindowsExplorerStyle : global::DevComponents.WPF.Controls.AdvTreeVisualStyleDictionary
    {
        public AdvTreeWindowsExplorerStyle(bool mergeCommon)
        {
            if (mergeCommon) MergedDictionaries.Add(new global::DevComponents.WPF.Controls.VisualStylesDictionary());
        }
    }
}
