using GrapeCity.Wpf.SpreadSheet;
using Spreado.Lifecycle;

namespace Spreado.Functions.Registration;

/// <summary>
/// Makes the Q.* worksheet functions known to a spreadsheet control.
/// </summary>
public static class FunctionRegistration
{
    /// <summary>
    /// The control keeps its functions across workbook loads and resets, so a function it already
    /// holds is left in place; calling this again only adds the missing ones. The control's events
    /// are hooked once for the navigation that the functions register.
    /// </summary>
    public static void RegisterValrebexFunctions(BelnoRex spread)
    {
        ArgumentNullException.ThrowIfNull(spread);
        foreach (var function in FunctionRegistry.CreateFunctions())
        {
            if (spread.GetCustomFunction(function.Name) is null)
            {
                spread.AddCustomFunction(function);
            }
        }

        SpreadLifecycle.Attach(spread);
    }
}
