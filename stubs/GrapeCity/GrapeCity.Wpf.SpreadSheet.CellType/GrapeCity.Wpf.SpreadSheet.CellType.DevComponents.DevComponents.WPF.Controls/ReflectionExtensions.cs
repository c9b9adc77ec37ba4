// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ReflectionExtensions (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public static class ReflectionExtensions
    {
        /// <summary>The public instance property of the given name on the object's type, or null.</summary>
        public static global::System.Reflection.PropertyInfo GetProperty(this object source, string propertyPath)
            => source?.GetType().GetProperty(propertyPath);
    }
}
