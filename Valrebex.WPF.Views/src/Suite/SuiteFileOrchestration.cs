using Valrebex.Services;
using System.IO.Compression;
using System.Text.Json;
using Valrebex.Data.PersistentServices.Services;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Licensing;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.Services.Interfaces;
using Valrebex.Shared.Core.Types;
using MethodModel = Valrebex.Core.Models.Method.Method;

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

	/// <summary>
	/// The suite's file work through the domain services: new, open and save batches, add samples,
	/// load or import a method, process samples, and open dropped files.
	/// </summary>
	public static class SuiteFileOrchestration
	{
		/// <summary>A new batch over the data folder, holding the samples the data providers find there; it becomes the open batch.</summary>
		public static Batch NewBatch(string dataFolder)
		{
			var batch = new Batch();
			batch.BatchInfo.DataPath = dataFolder;
			ServiceProvider.Current.LoadSampleDataService.AddSamples(batch);
			ApplicationContext.SetBatch(batch);
			return batch;
		}

		/// <summary>Opens the batch file and makes it the open batch.</summary>
		public static Batch OpenBatch(string filePath)
		{
			Batch batch = ZipService.OpenBatch(filePath);
			ApplicationContext.SetBatch(batch);
			return batch;
		}

		public static void SaveBatch(Batch batch, string filePath) => ZipService.SaveBatch(batch, filePath);

		/// <summary>Adds the samples of the folder (the batch's data folder when none) that the batch does not hold yet.</summary>
		public static IReadOnlyList<Sample> AddSamples(Batch batch, string? folder = null)
		{
			IReadOnlyList<Sample> added = ServiceProvider.Current.LoadSampleDataService.AddSamples(batch, folder);
			if (added.Count > 0)
				batch.Data.SetDataChanged(typeof(SuiteFileOrchestration));
			return added;
		}

		/// <summary>
		/// A method package (.qtm) becomes the method of a batch that has none; another path is a
		/// vendor method (or a folder of them) that the method importers read into the batch's method.
		/// Returns null when nothing was found to import.
		/// </summary>
		public static MethodModel? LoadOrImportMethod(Batch batch, string path)
		{
			if (File.Exists(path) && string.Equals(Path.GetExtension(path), ZipService.MethodExtension, StringComparison.OrdinalIgnoreCase))
			{
				MethodModel method = ZipService.OpenMethod(batch, path);
				batch.Data.SetDataChanged(typeof(SuiteFileOrchestration));
				return method;
			}

			ServiceProvider services = ServiceProvider.Current;
			// A path in a sample (.d) or method (.M) folder stands for the outermost such folder; the
			// importers find a .d among the children of its parent.
			for (string? dir = path; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
				if (dir.EndsWith(".d", StringComparison.OrdinalIgnoreCase) || dir.EndsWith(".m", StringComparison.OrdinalIgnoreCase))
					path = dir;
			string folder = Directory.Exists(path) && !path.EndsWith(".d", StringComparison.OrdinalIgnoreCase) ? path : Path.GetDirectoryName(path) ?? path;
			IReadOnlyList<MethodFile> found = services.MethodImportService.FindMethods(folder);
			MethodFile? file = found.FirstOrDefault(f => string.Equals(Path.GetFullPath(f.PathAndName), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
				?? found.FirstOrDefault();
			if (file is null)
				return null;
			MethodModel imported = services.MethodImportService.ImportMethod(batch, file);
			BatchMethod.SetBatchMethod(batch, imported);
			return imported;
		}

		/// <summary>Runs the processing steps over the batch's samples.</summary>
		public static void ProcessBatch(Batch batch, BatchProcessingSteps steps) =>
			ServiceProvider.Current.BatchProcessingService.ProcessBatch(batch.Samples, steps);

		/// <summary>Copies a licence file into the licence folder, where the licence check reads and verifies it.</summary>
		public static void InstallLicense(string path)
		{
			Directory.CreateDirectory(LicenseFileInstaller.LicenseFolder);
			File.Copy(path, Path.Combine(LicenseFileInstaller.LicenseFolder, Path.GetFileName(path)), overwrite: true);
		}
	}
}
