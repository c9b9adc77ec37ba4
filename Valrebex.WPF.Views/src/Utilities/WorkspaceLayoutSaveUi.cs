/*
 * Asks for a layout name, validates it, and writes the active workspace to a .qtl archive in the
 * presets folder. When a preset already exists under that file name, its priority and comment are
 * kept. Save errors are logged and shown in a message box rather than thrown.
 */
using System.IO;
using System.Windows;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Dialog;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Prompts for a name and saves the current workspace as a <c>.qtl</c> preset.</summary>
public static class WorkspaceLayoutSaveUi
{
	public static void SaveActiveLayoutFromPrompt(Window owner, IWorkspaceLayoutReloadHost host)
	{
		// Called before the dialog opens, so the host prepares its state for capture first.
		host.PrepareWorkspacePresetCapture();

		var suggested = WorkspaceLayoutArchiveService.GetSuggestedLayoutName();
		var name = FastInputDialog.Prompt(
			owner,
			"Save layout",
			"Layout name:",
			suggested,
			true);

		// A null or blank result ends without any message.
		if (string.IsNullOrWhiteSpace(name))
		{
			return;
		}

		var fileName = WorkspaceLayoutArchiveService.SanitizeFileName(name.Trim());
		if (string.IsNullOrEmpty(fileName))
		{
			WpfMessageBox.Show(
				owner,
				"Invalid layout name.",
				"Layouts",
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
			return;
		}

		if (WorkspaceLayoutArchiveService.IsReservedPresetName(fileName))
		{
			WpfMessageBox.Show(
				owner,
				$"\"{fileName}\" is reserved and cannot be used as a layout name.",
				"Layouts",
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
			return;
		}

		var target = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, $"{fileName}.qtl");
		// Overwriting a preset keeps its priority and comment; a new preset, or one for which
		// TryReadManifest returns null, starts at priority 1 with an empty comment.
		var existingManifest = File.Exists(target)
			? WorkspaceLayoutArchiveService.TryReadManifest(target)
			: null;

		// The manifest stores the trimmed name as typed, while the file name uses the sanitized
		// form.
		var manifest = new WorkspaceLayoutManifest
		{
			Name = name.Trim(),
			Priority = existingManifest?.Priority ?? 1,
			Comment = existingManifest?.Comment ?? string.Empty,
		};

		try
		{
			WorkspaceLayoutArchiveService.SaveActiveWorkspaceToZip(target, manifest);
		}
		catch (Exception ex)
		{
			ex.Exception("SaveActiveLayoutFromPrompt");
			WpfMessageBox.Show(
				owner,
				ex.Message,
				"Layouts",
				MessageBoxButton.OK,
				MessageBoxImage.Error);
		}
	}
}
