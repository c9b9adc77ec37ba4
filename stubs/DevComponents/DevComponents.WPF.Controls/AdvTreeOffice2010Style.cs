// Stand-in for DevComponents.WPF.Controls.AdvTreeOffice2010Style (class) of the DevComponents WPF controls: the Office 2010 look of the tree (a resource dictionary for one skin colour), written from its callers in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    public class AdvTreeOffice2010Style : global::DevComponents.WPF.Controls.AdvTreeVisualStyleDictionary
    {
        public AdvTreeOffice2010Style(global::DevComponents.WPF.Controls.Office2010SkinColor skinColor, bool mergeCommon)
        {
            SkinColor = skinColor;
            if (mergeCommon) MergedDictionaries.Add(new global::DevComponents.WPF.Controls.VisualStylesDictionary());
        }

        public global::DevComponents.WPF.Controls.Office2010SkinColor SkinColor { get; set; }
    }
}
