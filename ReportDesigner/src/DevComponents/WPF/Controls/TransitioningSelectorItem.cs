using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents the selectable item.
	/// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
	public class TransitioningSelectorItem : SelectableItem
	{
		#region Initialization

		/// <summary>
		/// Uses this type's own default style instead of the base item's.
		/// </summary>
		static TransitioningSelectorItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitioningSelectorItem), new FrameworkPropertyMetadata(typeof(TransitioningSelectorItem)));
		}

		#endregion

		#region DependencyProperties

		/// <summary>
		/// Identifies the Header dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(object), typeof(TransitioningSelectorItem),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Identifies the HeaderTemplate dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderTemplateProperty =
			DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(TransitioningSelectorItem),
				new UIPropertyMetadata(null));

		#endregion

		#region Variables

		/// <summary>
		/// Gets or sets the header.
		/// </summary>
		public object Header
		{
			// SetCurrentValue on set keeps a binding on Header intact.
			get { return GetValue(HeaderProperty); }
			set { SetCurrentValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets the header DataTemplate.
		/// </summary>
		public DataTemplate HeaderTemplate
		{
			// Template for Header, applied by the item's style.
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetCurrentValue(HeaderTemplateProperty, value); }
		}

		#endregion
	}
}
