using Valrebex.Core.Interfaces.Services;
using Valrebex.Core.Models.Batch;
using Valrebex.Core.Models.Project;
using Valrebex.Core.Models.Sample;
using Valrebex.WPF.Views.Report.Designer;
using Valrebex.WPF.Views.Report.Persistence;
using Valrebex.WPF.Views.Utilities.Configuration;
using Valrebex.Services;
using System.IO.Compression;
using System.Text.Json;

namespace Valrebex.WPF.Views.Suite
{
	/// <summary>
	/// None is the default for an unset surface kind.
	/// </summary>
	public enum FastSurfaceKind
	{
		None,
		Grid,
		Tree,
		Flow
	}

	/// <summary>
	/// None is the first member and so the default for an unset field.
	/// </summary>
	public enum FastChartFieldKind
	{
		None,
		AnalyteT,
		IstdI,
		QualifierQn,
		SampleTic,
		Calibration
	}

	/// <summary>
	/// How overlaid traces are scaled against one another.
	/// </summary>
	public enum TOverlayScaleMode
	{
		SameScale,
		Normalized,
		Expected
	}
}
