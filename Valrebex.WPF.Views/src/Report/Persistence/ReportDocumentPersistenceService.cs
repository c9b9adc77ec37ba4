/*
 * Where a report document comes from (only a method here), and the three answers to a save prompt.
 */
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Report.Designer;
using System.IO.Compression;
using System.Text.Json;
using System.Windows;

namespace Valrebex.WPF.Views.Report.Persistence
{
	public enum ReportDocumentSource
	{
		Method
	}

    internal enum ReportSavePromptChoice
    {
        Save,
        DontSave,
        Cancel
    }
}
