/*
 * Shows a live preview of a fill effect by painting a Rectangle named fillEffectCanvas, taken from
 * the control's template. Whenever FillEffect, Color1 or Color2 changes, the measure pass repaints
 * that rectangle with a new brush from FillEffectHelper.GetGradientBrush. The template must be
 * applied before a measure for the rectangle to be found. Until then, or if the template has no
 * Rectangle by that name, the preview stays unpainted.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	/// <summary>
	/// Fill Effect Preview 컨트롤
	/// </summary>
	internal class FillEffectPreviewControl : Control
	{
		#region static methods

		/// <summary>
		/// Keys the default style to this type, so WPF looks up a theme style for this control to
		/// supply its template.
		/// </summary>
		static FillEffectPreviewControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FillEffectPreviewControl), new FrameworkPropertyMetadata(typeof(FillEffectPreviewControl)));
		}

		#endregion //static methods

		#region Properties

		#region FillEffect

		/// <summary>
		/// FillEffect 속성
		/// </summary>
		public static readonly DependencyProperty FillEffectProperty = DependencyProperty.Register("FillEffect",
			typeof(FillEffect), typeof(FillEffectPreviewControl),
			new FrameworkPropertyMetadata(FillEffect.Horizontal1, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender),
			null
		);

		/// <summary>
		/// FillEffect 속성을 가져오거나 설정합니다.
		/// </summary>
		public FillEffect FillEffect
		{
			get { return (FillEffect)GetValue(FillEffectProperty); }
			set { SetValue(FillEffectProperty, value); }
		}
		#endregion //FillEffect

		#region Color1

		/// <summary>
		/// Color1 속성
		/// </summary>
		public static readonly DependencyProperty Color1Property = DependencyProperty.Register("Color1",
			typeof(Color), typeof(FillEffectPreviewControl),
			new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender),
			null
		);

		/// <summary>
		/// Color1 속성을 가져오거나 설정합니다.
		/// </summary>
		public Color Color1
		{
			get { return (Color)GetValue(Color1Property); }
			set { SetValue(Color1Property, value); }
		}
		#endregion //Color1

		#region Color2

		/// <summary>
		/// Color2 속성
		/// </summary>
		public static readonly DependencyProperty Color2Property = DependencyProperty.Register("Color2",
			typeof(Color), typeof(FillEffectPreviewControl),
			new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender),
			null
		);

		/// <summary>
		/// Color2 속성을 가져오거나 설정합니다.
		/// </summary>
		public Color Color2
		{
			get { return (Color)GetValue(Color2Property); }
			set { SetValue(Color2Property, value); }
		}
		#endregion //Color2

		#endregion //Properties

		#region override methods

		/// <summary>
		/// This method is invoked whenever application code or internal processes (such as a rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate()
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The as-cast yields null when the part is missing or is not a Rectangle, and
			// MeasureOverride checks for that before painting.
			_fillEffectCanvas = this.GetTemplateChild("fillEffectCanvas") as Rectangle;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			if (_fillEffectCanvas != null)
			{
				// Painting happens here because each property is registered with AffectsMeasure,
				// so a change invalidates measure and reruns this. The default values give a
				// Horizontal1 brush of two transparent colors.
				_fillEffectCanvas.Fill = FillEffectHelper.GetGradientBrush(this.FillEffect, this.Color1, this.Color2);
			}

			return base.MeasureOverride(constraint);
		}

		#endregion //override methods

		#region ** fields

		/// <summary>
		/// Template part that receives the preview brush; it stays null until a template containing
		/// it is applied.
		/// </summary>
		private Rectangle _fillEffectCanvas;

		#endregion //fields
	}
}
