// Stand-in for GrapeCity.Wpf.SpreadSheet.Xaml.TypeHelper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Xaml
{
    public class TypeHelper
    {
        internal static bool IsReadOnly(global::GrapeCity.Wpf.SpreadSheet.DataItemPropertyInfo dataItemPropertyInfo) => default!;
        public static bool IsNullableType(global::System.Type @type) => default!;
        public static global::System.Type GetNonNullableType(global::System.Type @type) => default!;
        public static global::System.Collections.Generic.List<string> SplitPropertyPath(string propertyName) => default!;
        public static global::System.Reflection.PropertyInfo GetPropertyOrIndexer(global::System.Type finalType, string arg1, out object[] index) { index = default!; return default!; }
    }
}
