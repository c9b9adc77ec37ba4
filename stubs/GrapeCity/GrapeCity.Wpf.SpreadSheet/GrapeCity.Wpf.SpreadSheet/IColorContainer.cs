// Stand-in for GrapeCity.Wpf.SpreadSheet.IColorContainer (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public interface IColorContainer
    {
        void Update(global::GrapeCity.Wpf.SpreadSheet.ColorInfo color, int propertyType);
    }
}
