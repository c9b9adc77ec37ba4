/*
 * Edits a WPF Color through four rows of text boxes, one each for alpha, red, green and blue, with
 * each showing the channel byte in decimal and in two-digit hex. Changes to SelectedColor from
 * outside go through OnSelectedColorChanged into SyncFromColor, which rewrites every box. User
 * edits are committed when a box loses focus. They are parsed, copied into the sibling box, and
 * written back as a new color. The _suppressUpdates flag is shared by these paths so they do not
 * re-enter each other.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Wpf;
using Label = Fast.Wpf.Label;
using TextBox = Fast.Wpf.TextBox;

namespace Valrebex.WPF.Views.Controls
{
	public partial class ColorArgbEditor : UserControl
	{
		/// <summary>
		/// Pairs the two boxes of one channel so SetRow can fill both from a single byte.
		/// </summary>
		private sealed record ChannelRow(TextBox DecimalBox, TextBox HexBox);

		/// <summary>
		/// Binds two-way by default, so a bound source receives the edited color without setting
		/// Mode; the default value is white.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(
				nameof(SelectedColor),
				typeof(Color),
				typeof(ColorArgbEditor),
				new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

		private readonly ChannelRow[] _rows;
		/// <summary>
		/// True while this control is writing the boxes or the property; SyncFromColor and both
		/// commit methods return early while it is set.
		/// </summary>
		private bool _suppressUpdates;

		public event EventHandler? SelectedColorChanged;

		public Color SelectedColor
		{
			get => (Color)GetValue(SelectedColorProperty);
			set => SetValue(SelectedColorProperty, value);
		}

		public ColorArgbEditor()
		{
			InitializeComponent();
			// Rows are built in A, R, G, B order, and their position here is the channel index
			// that ApplyChannel and SyncFromColor rely on.
			_rows = new[]
			{
				CreateRow("A", 0),
				CreateRow("R", 1),
				CreateRow("G", 2),
				CreateRow("B", 3)
			};
		}

		private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ColorArgbEditor editor && e.NewValue is Color color)
			{
				editor.SyncFromColor(color);
				editor.SelectedColorChanged?.Invoke(editor, EventArgs.Empty);
			}
		}

		private ChannelRow CreateRow(string label, int channelIndex)
		{
			var grid = new Grid {Margin = new Thickness(0, 0, 0, 8)};
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(24)});
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(72)});
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(72)});

			var title = new Label {Text = label, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center};
			title.AllowUiZoom = false;
			Grid.SetColumn(title, 0);

			var decimalBox = new TextBox {Margin = new Thickness(8, 0, 8, 0)};
			decimalBox.AllowUiZoom = false;
			Grid.SetColumn(decimalBox, 1);

			var hexBox = new TextBox();
			hexBox.AllowUiZoom = false;
			Grid.SetColumn(hexBox, 2);

			grid.Children.Add(title);
			grid.Children.Add(decimalBox);
			grid.Children.Add(hexBox);
			ChannelPanel.Children.Add(grid);

			// Edits are committed only when a box loses focus, not on each keystroke.
			decimalBox.LostFocus += (_, _) => CommitDecimal(channelIndex, decimalBox, hexBox);
			hexBox.LostFocus += (_, _) => CommitHex(channelIndex, decimalBox, hexBox);

			return new ChannelRow(decimalBox, hexBox);
		}

		private void SyncFromColor(Color color)
		{
			if (_suppressUpdates)
			{
				return;
			}

			_suppressUpdates = true;
			try
			{
				SetRow(_rows[0], color.A);
				SetRow(_rows[1], color.R);
				SetRow(_rows[2], color.G);
				SetRow(_rows[3], color.B);
			}
			finally
			{
				_suppressUpdates = false;
			}
		}

		private static void SetRow(ChannelRow row, byte value)
		{
			row.DecimalBox.Text = value.ToString(CultureInfo.InvariantCulture);
			row.HexBox.Text = value.ToString("X2", CultureInfo.InvariantCulture);
		}

		private void CommitDecimal(int channelIndex, TextBox decimalBox, TextBox hexBox)
		{
			if (_suppressUpdates)
			{
				return;
			}

			// Text outside 0 to 255, such as "256" or "-1", fails the parse, and all boxes are
			// reset from the current color.
			if (!byte.TryParse(decimalBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
			{
				SyncFromColor(SelectedColor);
				return;
			}

			hexBox.Text = value.ToString("X2", CultureInfo.InvariantCulture);
			ApplyChannel(channelIndex, value);
		}

		private void CommitHex(int channelIndex, TextBox decimalBox, TextBox hexBox)
		{
			if (_suppressUpdates)
			{
				return;
			}

			// Surrounding spaces and a leading '#' are removed first, so " #ff " parses as 255.
			if (!byte.TryParse(hexBox.Text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
			{
				SyncFromColor(SelectedColor);
				return;
			}

			decimalBox.Text = value.ToString(CultureInfo.InvariantCulture);
			ApplyChannel(channelIndex, value);
		}

		private void ApplyChannel(int channelIndex, byte value)
		{
			var current = SelectedColor;
			// Index 0 to 3 replaces A, R, G or B respectively; any other index leaves the color
			// unchanged.
			Color next = channelIndex switch
			{
				0 => Color.FromArgb(value, current.R, current.G, current.B),
				1 => Color.FromArgb(current.A, value, current.G, current.B),
				2 => Color.FromArgb(current.A, current.R, value, current.B),
				3 => Color.FromArgb(current.A, current.R, current.G, value),
				_ => current
			};

			// With the flag set, the change callback's SyncFromColor returns early, because the
			// commit method has already updated both boxes of this channel.
			_suppressUpdates = true;
			try
			{
				SelectedColor = next;
			}
			finally
			{
				_suppressUpdates = false;
			}

			SelectedColorChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
