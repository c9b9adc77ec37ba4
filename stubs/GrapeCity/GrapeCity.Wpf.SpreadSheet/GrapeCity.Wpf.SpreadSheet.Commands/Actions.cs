// Stand-in for GrapeCity.Wpf.SpreadSheet.Commands.Actions, a static class that WrapperCommand.cs imports with "using static"
// (none of its members are used by GrapeCity.Wpf.SpreadSheet).
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Commands
{
    internal static class Actions
    {
    }
}
