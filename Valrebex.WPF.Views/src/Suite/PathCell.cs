using System;
using Fast.Grid.Viewers;
using Fast.Model;
using Valrebex.Core.MethodMatching;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Path-valued grid cells: Fast only draws (and offers a clipboard copy for) path-valued cells
/// whose value is a <see cref="FileName"/>, so paths are boxed at the VM wire boundary.
/// MassHunter method paths are displayed extension-less (<see cref="MassHunterMethodPath.ForDisplay"/>).
/// </summary>
internal static class PathCell
{
	/// <summary>
	/// Matches are by name only and ignore case: any name containing "Path" or "FileName", or
	/// exactly "File" or "MethodName".
	/// </summary>
	public static bool IsPathProperty(string? propertyName, string? sourceObjectName = null)
	{
		if (string.IsNullOrEmpty(propertyName))
			return false;
		if (propertyName.Contains("Path", StringComparison.OrdinalIgnoreCase))
			return true;
		if (propertyName.Contains("FileName", StringComparison.OrdinalIgnoreCase))
			return true;
		if (propertyName.Equals("File", StringComparison.OrdinalIgnoreCase))
			return true;
		if (propertyName.Equals("MethodName", StringComparison.OrdinalIgnoreCase))
			return true;

		// A plain "Name" counts as a path only when the source object is "Method".
		return propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase) &&
			sourceObjectName?.Equals("Method", StringComparison.OrdinalIgnoreCase) is true;
	}

	/// <summary>Box a path-valued string as a <see cref="FileName"/> for the FilePath cell style.</summary>
	public static object? Box(object? value, string? propertyName, string? sourceObjectName = null)
	{
		if (value is null)
			return value;
		// Existing FileName values are rebuilt too, so their path is normalised through ForDisplay
		// as well.
		if (value is FileName)
		{
			FileName incoming = (FileName)value;
			return new FileName(MassHunterMethodPath.ForDisplay(incoming.Path));
		}

		// Non-strings and empty strings pass through unchanged.
		if (value is not string text || text.Length == 0)
			return value;

		// Text also counts as a path when the viewer's heuristic says it looks like one, even if
		// the property name does not.
		if (IsPathProperty(propertyName, sourceObjectName) ||
		    FileNameViewer.LooksLikeFilePath(text))
		{
			return new FileName(MassHunterMethodPath.ForDisplay(text));
		}

		return value;
	}

	/// <summary>Unbox a <see cref="FileName"/> edit back to plain text for the data source.</summary>
	public static object? Unbox(object? value)
	{
		// Returns the displayed path, which for method paths is the form ForDisplay produced.
		return value is FileName fileName ? fileName.Path : value;
	}
}
