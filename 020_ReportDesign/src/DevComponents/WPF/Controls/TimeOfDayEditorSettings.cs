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
			// element; a null element throws here rather than falling back to application
			// resources.
			return base.GetEditorStyle(element) ?? element.TryFindResource(EditingContentControl.DefaultTimeOfDayEditorStyleKey) as Style;
		}
		#endregion // Public Methods
	}
}
