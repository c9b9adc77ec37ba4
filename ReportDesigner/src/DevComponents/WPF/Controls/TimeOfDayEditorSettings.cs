using System.Windows;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Defines the settings when editing TimeOfDay
	/// </summary>
	public class TimeOfDayEditorSettings : EditorSettings
	{
		#region Public Methods
		/// <summary>
		/// Gets the default style for the editor.
		/// </summary>
		/// <param name="element">Element defines the context used and where to start looking for the style. If element is not set application resources are used.</param>
		/// <returns>Default style for editor.</returns>
		public override Style GetEditorStyle(FrameworkElement element)
		{
			// The base style wins. If there is none, the default key is looked up from the
			// element; a null element falls back to application resources.
			Style style = base.GetEditorStyle(element);
			if (style != null)
				return style;
			if (element != null)
				return element.TryFindResource(EditingContentControl.DefaultTimeOfDayEditorStyleKey) as Style;
			return Application.Current != null ? Application.Current.TryFindResource(EditingContentControl.DefaultTimeOfDayEditorStyleKey) as Style : null;
		}
		#endregion // Public Methods
	}
}
