using Fast.Dock;
using Fast.Flow;
using Valrebex.Core.Models.Batch;
using Valrebex.Core.Models.Sample;
using Valrebex.Core.Models.Survey;
using Valrebex.WPF.Views.Utilities.Configuration;
using System.Windows;
using Qs = Valrebex.Core.Models.Survey.QuantSurvey;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    /// <summary>
    /// Which kind of showcase data is built: signal or calibration.
    /// </summary>
    public enum ShowcaseKind
    {
        Signal,
        Calibration
    }

    /// <summary>
    /// Which items a showcase covers: the current one, the selected ones, or all.
    /// </summary>
    public enum ShowcaseSelection
    {
        Current,
        Selected,
        All
    }
}
