/*
 * Derives the calibration-sample columns entirely from CalibrationSampleView. Rows that are not
 * CalibrationSample resolve to null, and no property predicate is given.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastCalibrationSampleCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create()
        => ViewFieldCatalogBuilder.FromView<CalibrationSampleView>("CalibrationSample", r => r as CalibrationSample, null);
}
