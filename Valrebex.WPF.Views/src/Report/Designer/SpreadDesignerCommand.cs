/*
 * SpreadDesignerContext holds the report view, the design spreadsheet and the owner window. Its
 * derived values, such as the active sheet, template name, output folder, current sample, compound
 * and batch path, are read fresh on each access. SpreadDesignerCommand.Run wraps every command's
 * Execute: an optional wait cursor, Execute between BeginUpdate and EndUpdate on the workbook set,
 * then a scheduled layout save. Exceptions become an error message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.WPF.Views.Report.Persistence;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Shared state and helpers for spreadsheet designer commands and command routing.
/// </summary>
internal sealed class SpreadDesignerContext
{
	internal SpreadDesignerContext(ReportSpreadView ownerView, BelnoRex designSpread, Window ownerWindow)
	{
		OwnerView = ownerView;
		DesignSpread = designSpread;
		OwnerWindow = ownerWindow;
	}

	internal ReportSpreadView OwnerView { get; }

	internal BelnoRex DesignSpread { get; }

	internal Window OwnerWindow { get; }

	internal IWorkbook? Workbook => DesignSpread.Workbook;

	internal IWorksheet? ActiveSheet => Workbook?.ActiveSheet;

	internal string TemplateName
	{
		get
		{
			var name = System.IO.Path.GetFileNameWithoutExtension(OwnerView.GetDocumentPathCaption());
			// Example: a caption "C:\r\Daily.xlsx" gives "Daily". An empty name or the placeholder
			// caption gives "Report".
			return name is { Length: > 0 } && name != "(not available yet)" ? name : "Report";
		}
	}

	internal string OutputRootFolder => Spreado.Reporting.Paths.ReportOutputPaths.GetOutputRootFolder();

	internal string? CurrentSamplePath => SampleSelectionCoordinator.Current.CurrentRelativePath;

	/// <summary>
	/// This is null when no compound is selected; otherwise it is the tuple's second item.
	/// </summary>
	internal string? CurrentCompoundName => AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.Item2;

	/// <summary>
	/// Current loaded batch file path, if any.
	/// </summary>
	internal string? BatchFilePath => Valrebex.Core.Infrastructure.ApplicationContext.Batch?.BatchInfo?.FilePath;

	internal void MarkDocumentChanged()
	{
		ReportLayoutPersistence.ScheduleSave(DesignSpread, OwnerView.BuildPersistenceContextForDesigner());
	}

	internal void RunInWorkbookUpdate(Action action)
	{
		// With no workbook, the action still runs, only without update batching.
		var workbookSet = Workbook?.WorkbookSet;
		workbookSet?.BeginUpdate();
		try
		{
			action();
		}
		finally
		{
			// EndUpdate in finally keeps the workbook set from staying in update mode when the
			// action throws.
			workbookSet?.EndUpdate();
		}
	}
}

internal abstract class SpreadDesignerCommand
{
	internal bool UseWaitCursor { get; init; } = true;

	/// <summary>
	/// When true (typical for spreadsheet content edits), the layout is saved after Execute (unless the command opts out).
	/// </summary>
	internal bool MarksDocumentChanged { get; init; } = true;

	internal abstract void Execute(SpreadDesignerContext context);

	internal void Run(SpreadDesignerContext context)
	{
		try
		{
			if (UseWaitCursor)
			{
				Mouse.OverrideCursor = Cursors.Wait;
			}

			context.RunInWorkbookUpdate(() => Execute(context));
			// The save is scheduled only when Execute returns normally, because an exception jumps
			// to the catch.
			if (MarksDocumentChanged)
			{
				context.MarkDocumentChanged();
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, "Valrebex", MessageBoxButton.OK, MessageBoxImage.Error);
		}
		finally
		{
			if (UseWaitCursor)
			{
				// This clears any cursor override, whatever it was before Run.
				Mouse.OverrideCursor = null;
			}
		}
	}
}
