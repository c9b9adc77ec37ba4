// Stand-in for DevComponents.WpfEditors.EditorsSettings (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public static class EditorsSettings
    {
        public static global::System.Globalization.CultureInfo GetActiveCulture() => global::System.Globalization.CultureInfo.CurrentCulture;
    }
}
