/*
 * Dialog body for picking a cell color, font color or conditional-format icon to sort or filter
 * by. The constructor reads the type of the preselected item to choose the label text and the item
 * kind, and AttachToDialogWindow uses that kind for the window title. InitColorPicker fills an
 * optional one-item special picker and the main picker. A pick in either picker clears the other
 * and updates SelectedColor. Execute copies SelectedColor into the command's sort settings and
 * runs it, and Enter arms a flag so the next pick clicks the dialog's OK button.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Reflection;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal partial class MoreColorControl : UserControl, IDialogControl
	{
		private enum ItemType
		{
			CellColor,
			FontColor,
			CfIcon
		}

		private System.Resources.ResourceManager _resource
		{
			get
			{
				return UI.ResourceManagers.FilterContextMenu;
			}
		}

		/// <summary>
		/// Set only when the preselected item is a Fill, Color or CfIcon; otherwise it keeps the
		/// enum default, CellColor.
		/// </summary>
		private ItemType _itemType;
		private bool _hasSpecialItem;
		private string _specialText;
		private object _specialItem;
		private FilterSortBaseCommand _command;

		private DesignerDialogBase _containingWindow;

		/// <summary>
		/// Set by Enter in OnPreviewKeyDown and cleared once the next color pick has clicked OK.
		/// </summary>
		bool _shouldExecuteSelectedColor = false;

		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(object), typeof(MoreColorControl));

		internal MoreColorControl(IValueConverter brushConverter, bool isFilter, object preSelectedItem, bool hasSpecialItem, object specialItem, FilterSortBaseCommand command, string specialText = "")
		{
			this._hasSpecialItem = hasSpecialItem;
			this._specialText = specialText;
			this._specialItem = specialItem;
			this._command = command;
			this.SelectedColor = preSelectedItem;
			// Added before InitializeComponent so the key already exists when the markup loaded
			// there looks it up.
			this.Resources.Add("BrushConverter", brushConverter);
			this.InitializeComponent();
			// Filter and sort differ only in their label resource keys; a preselected item of any
			// other type leaves the message text unchanged.
			if (isFilter)
			{
				if (preSelectedItem is Fill)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableFilter.ByColor.BackColor");
					this._itemType = ItemType.CellColor;
				}
				else if (preSelectedItem is Color)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableFilter.ByColor.Text");
					this._itemType = ItemType.FontColor;
				}
				else if (preSelectedItem is CfIcon)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableFilter.ByIcon.CellIcon");
					this._itemType = ItemType.CfIcon;
				}
			}
			else
			{
				if (preSelectedItem is Fill)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableSort.ByColor.BackColor");
					this._itemType = ItemType.CellColor;
				}
				else if (preSelectedItem is Color)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableSort.ByColor.Text");
					this._itemType = ItemType.FontColor;
				}
				else if (preSelectedItem is CfIcon)
				{
					this.SelectMessage.Text = this._resource.GetString("ColorFilter.LableSort.ByColor.CellIcon");
					this._itemType = ItemType.CfIcon;
				}
			}

			Selected.Text = this._resource.GetString("MoreColorsDialog.Selected");
			// The control is its own binding source, so the markup can bind to SelectedColor and
			// SelectedIsCfIcon.
			this.DataContext = this;
		}

		public object SelectedColor
		{
			get
			{
				return GetValue(SelectedColorProperty);
			}
			set
			{
				SetValue(SelectedColorProperty, value);
			}
		}

		/// <summary>
		/// Recomputed on each read with no change notification, so a binding sees a new value only
		/// when it is re-evaluated.
		/// </summary>
		public object SelectedIsCfIcon
		{
			get
			{
				return SelectedColor is CfIcon;
			}
		}

		public System.Windows.Input.ICommand Command { get; set; }
		public object Value { get; set; }

		void IDialogControl.AttachToDialogWindow(Dialogs.DesignerDialogBase dialog)
		{
			_containingWindow = dialog;

			Window win = dialog as Window;
			win.SizeToContent = SizeToContent.WidthAndHeight;
			win.Width = 299;
			win.ResizeMode = ResizeMode.NoResize;
			// The title follows the item kind fixed in the constructor.
			switch (_itemType)
			{
				case ItemType.CellColor:
					win.Title = _resource.GetString("MoreColorsDialog.CellColorForm");
					break;
				case ItemType.FontColor:
					win.Title = _resource.GetString("MoreColorsDialog.FontColorForm");
					break;
				case ItemType.CfIcon:
					win.Title = _resource.GetString("MoreColorsDialog.CellIconForm");
					break;
			}
		}

		bool IDialogControl.Execute()
		{
			var command = this._command;
			// Without a command the dialog still reports success, but no sort settings are
			// touched.
			if (command == null)
			{
				return true;
			}
			// Maps the runtime type of the selection to SortOn: Fill to CellColor, Color to
			// FontColor, CfIcon to CellIcon; any other value leaves the command's previous
			// settings in place.
			if (SelectedColor is Fill)
			{
				command.sortOn = GrapeCity.Spreadsheet.SortOn.CellColor;
				command.fill = SelectedColor as Fill;
			}
			else if (SelectedColor is Color)
			{
				command.sortOn = GrapeCity.Spreadsheet.SortOn.FontColor;
				command.color = (Color)SelectedColor;
			}
			else if (SelectedColor is CfIcon)
			{
				command.sortOn = GrapeCity.Spreadsheet.SortOn.CellIcon;
				command.cfIcon = SelectedColor as CfIcon;
			}

			command?.Execute(null);
			return true;
		}

		bool IDialogControl.ValidateValue()
		{
			return true;
		}

		void IDialogControl.OnClosing()
		{
		}

		public void OnShown()
		{

		}

		[global::System.Reflection.Obfuscation(Exclude = true)]
		private void ColorPickerControl_OnColorSelected(object sender, EventArgs e)
		{
			ColorPickerControl colorPkr = sender as ColorPickerControl;
			// A pick in the main picker clears the special picker only when one is shown; a pick
			// in the special picker always clears the main one, so the two never both show a
			// selection.
			if (colorPkr == this.ColorPicker)
			{
				if (this._hasSpecialItem)
				{
					this.SpecialColorPicker.SelectedColorSource = null;
				}
			}
			else
			{
				this.ColorPicker.SelectedColorSource = null;
			}

			this.SelectedColor = colorPkr.SelectedColorSource;

			var win = this._containingWindow as DesignerDialog;
			// Only a DesignerDialog host gets the Enter shortcut; the flag is cleared first so one
			// Enter clicks OK once.
			if (win != null && _shouldExecuteSelectedColor)
			{
				_shouldExecuteSelectedColor = false;
				win.buttonOk_Click(win.buttonOk, null);
			}
		}

		/// <summary>
		/// When SelectedColor is null, colorSource must hold at least one item, because item 0
		/// becomes the default selection.
		/// </summary>
		public void InitColorPicker<T>(BelnoRex spread, T[] colorSource)
		{
			bool needSelect = false;
			if (this._hasSpecialItem)
			{
				this.SpecialColorPicker.Initialize(spread, new T[] { (T)this._specialItem }, false, 8, 26, 18, 3, 3, 0, 0, 0, 250, 24, this._specialText, -1, true);
				this.SpecialColorPicker.Width = 255;
				// If the preselection equals the special item, that picker takes it and needSelect
				// keeps the main picker unselected.
				if (SelectedColor != null && SelectedColor.Equals(this._specialItem))
				{
					needSelect = true;
					this.SpecialColorPicker.SelectedColorSource = this.SelectedColor;
				}
			}
			else
			{
				this.SpecialColorPicker.Visibility = Visibility.Collapsed;
			}
			this.ColorPicker.Initialize(spread, colorSource, false, 8, 26, 18, 3, 3, 3, 3);
			if (this.SelectedColor != null)
			{
				if (!needSelect)
				{
					this.ColorPicker.SelectedColorSource = this.SelectedColor;
				}
			}
			else
			{
				// With nothing preselected, the first source item is both highlighted and stored,
				// so Execute has a value to apply.
				this.ColorPicker.SelectedColorSource = colorSource[0];
				this.SelectedColor = colorSource[0];
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			switch (e.Key)
			{
				case Key.Enter:
				{
					// Only arms the flag; the OK click happens in
					// ColorPickerControl_OnColorSelected.
					_shouldExecuteSelectedColor = true;
				}
				break;
			}
		}
	}
}
