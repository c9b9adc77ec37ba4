namespace Valrebex.WPF.Views.Utilities;

/// <summary>Recognizes the ribbon windows of the report designer, which keep their own chrome.</summary>
internal static class FluentRibbonExceptionGuard
{
	private const string RibbonWindowFullName = "Fluent.RibbonWindow";

	/// <summary>True when the window is, or derives from, the ribbon window type (matched by name, so that assembly need not be referenced).</summary>
	public static bool IsFluentRibbonWindow(Window? window)
	{
		for (Type? type = window?.GetType(); type is not null; type = type.BaseType)
		{
			if (string.Equals(type.FullName, RibbonWindowFullName, StringComparison.Ordinal))
				return true;
		}
		return false;
	}
}
