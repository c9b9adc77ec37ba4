/*
 * Extends Spinner so that its value may be null, registering a nullable Double property under the
 * name Value. Up and down clicks first commit the typed text into the value. They then step it by
 * Increment, rounded to DecimalDigits, or set it to Minimum when it was null. A static flag set
 * just before a step lets coercion clamp only that stepped value to Minimum, and this flag is
 * shared by every instance. Each value change pushes the formatted text back into the text box.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
	[ContentProperty("Value")]
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_ButtonUp", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "PART_ButtonDown", Type = typeof(RepeatButton))]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SpinnerNullable : Spinner
	{
		#region ValueNullableProperty

		public static readonly DependencyProperty ValueNullableProperty = DependencyProperty.Register("Value", typeof(Double?), typeof(SpinnerNullable),
			new UIPropertyMetadata((Double?)null, OnValueNullableChanged, CoerseValueNullable));
		/// <summary>
		/// Set right before a stepped assignment and cleared by coercion, so values typed into the
		/// text box escape the Minimum clamp.
		/// </summary>
		internal static bool isUpDownButtonClicked = false;


		private static void OnValueNullableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Spinner spinner = (Spinner)d;
			spinner.ValueToTextBoxText();
		}

		private static Object CoerseValueNullable(DependencyObject d, Object basevalue)
		{
			Spinner spinner = (Spinner)d;
			double? valueDouble = (double?)basevalue;
			if (valueDouble != null && isUpDownButtonClicked)
			{
				// Only the lower bound is enforced here; for example, stepping 0.5 down by 1 with
				// Minimum 0 gives Math.Max(0, -0.5) = 0.
				valueDouble = Math.Max(spinner.Minimum, (double)valueDouble);
				isUpDownButtonClicked = false;
			}

			return valueDouble;
		}

		#endregion

		#region Event

		internal override void OnButtonUpClick(object sender, RoutedEventArgs e)
		{
			TextBoxTextToValue();

			if(Value!=null)
            {
				isUpDownButtonClicked = true;
				Value = Math.Round((double)Value + Increment, DecimalDigits, MidpointRounding.AwayFromZero);
			}
            else
            {
				Value = Minimum;
			}
			
			SelectAll();
		}

		internal override void OnButtonDownClick(object sender, RoutedEventArgs e)
		{
			TextBoxTextToValue();

			if (Value != null)
			{
				isUpDownButtonClicked = true;
				Value = Math.Round((double)Value - Increment, DecimalDigits, MidpointRounding.AwayFromZero);
			}
			else
			{
				Value = Minimum;
			}

			SelectAll();
		}

		#endregion

		#region Method

		internal override void TextBoxTextToValue()
		{
			double? newValue = ParseTextBoxText(textBox.Text);
			Value = newValue;
			ValueToTextBoxText();
		}

		internal override void ValueToTextBoxText(bool force = false)
		{
			if (IsTemplateValid())
			{
               
				// A null value leaves the text box as it is, so Text mirrors whatever the box
				// already shows.
				if (Value != null)
				{

					textBox.Text =((double)Value).ToString(Format, CultureInfo.CurrentCulture);

				}
				Text =  textBox.Text;
			}
		}


		#endregion

		#region Property

		public override Double? Value
		{
			get { return (Double?)GetValue(ValueNullableProperty); }
			set { SetValue(ValueNullableProperty, value); }
		}

		#endregion
	}
}
