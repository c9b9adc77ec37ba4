/*
 * Connects a ComboBox to a command through an attached property, so that choosing or typing a page
 * count runs the command. Setting the property stores a new connector in the combo box's Tag,
 * disposing any connector already there. Clearing the property disposes the stored connector. The
 * connector runs the command with a two-item list when the drop-down closes, when Enter is
 * pressed, or when focus leaves after the text changed. After it runs, and whenever CanExecute
 * changes while the combo box lacks focus, the connector asks CanExecute to fill an int list with
 * the width and height counts and updates the combo box from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using ReportDesign.Common;
using Fluent;

namespace ReportDesign.Views
{
	internal class PrintWeightAndHeightCommandHelper
	{
		/// <summary>
		/// Any change to this attached value calls CommandPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.RegisterAttached(
				"Command",
				typeof(ICommand),
				typeof(PrintWeightAndHeightCommandHelper),
				new PropertyMetadata(CommandPropertyChanged));

		public static ICommand GetCommand(DependencyObject obj)
		{
			return (ICommand)obj.GetValue(CommandProperty);
		}

		public static void SetCommand(DependencyObject d, ICommand value)
		{
			d.SetValue(CommandProperty, value);
		}
		private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var comboBox = d as ComboBox;
			// The new value is read back through GetCommand, and targets that are not a ComboBox
			// are ignored.
			var command = GetCommand(d);
			if (comboBox == null) return;

			if (command != null)
			{
				(comboBox.Tag as PrintWeightAndHeightCommandConnector)?.Dispose();
				// The connector is kept in Tag so that a later change can find it and dispose it.
				comboBox.Tag = new PrintWeightAndHeightCommandConnector(comboBox, command);
			}
			else
			{
				var connnector = comboBox.Tag as PrintWeightAndHeightCommandConnector;
				if (connnector == null) return;
				connnector.Dispose();
			}
		}
		internal class PrintWeightAndHeightCommandConnector : IDisposable
		{
			private ComboBox _comboBox;
			private ICommand _command;
			private EventHandler _eventHandler;
			/// <summary>
			/// Holds the text captured when focus arrives, so that losing focus with unchanged text
			/// does not run the command.
			/// </summary>
			private object _oldValue;

			public PrintWeightAndHeightCommandConnector(ComboBox comboBox, ICommand command)
			{
				_comboBox = comboBox;
				_command = command;
				_comboBox.DropDownClosed += comboBox_DropDownClosed;
				_comboBox.LostKeyboardFocus += _comboBox_LostKeyboardFocus;
				_comboBox.GotKeyboardFocus += _comboBox_GotKeyboardFocus;
				// Passing true for handled events lets Enter reach the handler even when the combo
				// box has already marked the key as handled.
				_comboBox.AddHandler(ComboBox.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown), true);
				// The delegate is kept in a field so that Dispose removes the same instance it
				// added.
				_eventHandler = new EventHandler(command_CanExecuteChanged);
				_command.CanExecuteChanged += _eventHandler;
			}

			private void _comboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
			{
				if (object.Equals(_comboBox.Text, _oldValue)) return;
				this._command.Execute(GetParametor());
				RefreshCombobox();
			}

			private void _comboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
			{
				this._oldValue = _comboBox.Text;
			}

			private void comboBox_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.Key != Key.Enter) return;
				this._command.Execute(GetParametor());
				RefreshCombobox();
			}

			/// <summary>
			/// Builds the list [Name, index]. The index starts as SelectedIndex and is replaced by
			/// the last item whose ToString equals Text. For example, text that matches item 3
			/// gives 3, while text that matches no item keeps SelectedIndex, which may be -1.
			/// </summary>
			private System.Collections.Generic.List<object> GetParametor()
			{
				var commandParameter = new System.Collections.Generic.List<object>();
				commandParameter.Add(this._comboBox.Name);
				var selectedIndex = this._comboBox.SelectedIndex;
				for (int i = 0; i < this._comboBox.Items.Count; i++)
				{
					if (this._comboBox.Text == this._comboBox.Items[i].ToString())
					{
						selectedIndex = i;
					}
				}
				commandParameter.Add(selectedIndex);
				return commandParameter;
			}

			private void command_CanExecuteChanged(object sender, EventArgs e)
			{
				// Skips the refresh while the user is editing, so typed text is not overwritten.
				if (this._comboBox.IsKeyboardFocusWithin == true) return;
				RefreshCombobox();
			}

			private void RefreshCombobox()
			{
				// The CanExecute handler is expected to append values to this list. A
				// RoutedCommand gets the combo box as its target so that routing starts there.
				System.Collections.Generic.List<int> commandParameter = new System.Collections.Generic.List<int>();
				if (_command is System.Windows.Input.RoutedCommand command)
					this._comboBox.IsEnabled = command.CanExecute(commandParameter, this._comboBox);
				else
					this._comboBox.IsEnabled = this._command.CanExecute(commandParameter);
				// Unless exactly two values come back, only IsEnabled is updated.
				if (commandParameter.Count != 2) return;
				int index = 0;
				// The width combo box reads item 0 and the height combo box reads item 1.
				if (string.Compare("heightComboBox", this._comboBox.Name) == 0)
					index = 1;
				// A value of -1 selects item 0, and a value from 1 to 9 selects that index. Any
				// other value, such as 12, is shown as "12 " followed by the localized pages text.
				if (commandParameter[index] == -1)
					this._comboBox.SelectedIndex = 0;
				else if (commandParameter[index] >= 1 && commandParameter[index] <= 9)
					this._comboBox.SelectedIndex = commandParameter[index];
				else
					this._comboBox.Text = commandParameter[index].ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false);
			}
			private void comboBox_DropDownClosed(object sender, EventArgs e)
			{
				this._command.Execute(GetParametor());
				// Clearing keyboard focus takes focus off the combo box after a choice from the
				// drop-down.
				Keyboard.Focus(null);
			}
			public void Dispose()
			{
				this._comboBox.RemoveHandler(ComboBox.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown));
				this._comboBox.DropDownClosed -= new EventHandler(comboBox_DropDownClosed);
				this._command.CanExecuteChanged -= this._eventHandler;
				this._eventHandler = null;
			}
		}
	}
}
