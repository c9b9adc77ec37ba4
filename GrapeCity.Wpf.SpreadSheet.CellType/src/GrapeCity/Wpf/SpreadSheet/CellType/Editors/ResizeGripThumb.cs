/*
 * Defines a Thumb used as a resize grip, carrying a GripLocation in its Location dependency
 * property, which defaults to BottomRight.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// リサイズ グリップ用のサムを表します。
	/// </summary>
	[System.ComponentModel.DefaultPropertyAttribute("Location")]
	internal class ResizeGripThumb : Thumb {
		/// <summary>
		/// Registers the default style key and the Location property; LocationProperty is assigned
		/// here, so it is set before any instance reads it.
		/// </summary>
		static ResizeGripThumb() {
			var t = typeof(ResizeGripThumb);
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(t));
			LocationProperty = DependencyProperty.Register("Location", typeof(GripLocation), t, new PropertyMetadata(GripLocation.BottomRight), ValidateLocation);
		}
		/// <summary>
		/// Validation callback for Location: a value that EnumHelper.IsValidEnum rejects makes
		/// SetValue throw instead of being stored.
		/// </summary>
		private static bool ValidateLocation(object value) {
			return EnumHelper.IsValidEnum(typeof(GripLocation), value);
		}

		#region Props
		#region Location
		/// <summary>
		/// <see cref="Location"/>  プロパティを識別します。
		/// 依存関係プロパティのフィールド <see cref="LocationProperty"/> を使用して、依存関係プロパティ識別子を取得することもできます。
		/// </summary>
		public static readonly DependencyProperty LocationProperty;
		/// <summary>
		/// グリップの位置を取得または設定します。
		/// </summary>
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.BindableAttribute(true)]
		[System.ComponentModel.DefaultValueAttribute(GripLocation.BottomRight)]
		public GripLocation Location {
			get {
				return (GripLocation)this.GetValue(LocationProperty);
			}
			set {
				this.SetValue(LocationProperty, value);
			}
		}
		#endregion
		#endregion
	}
}
