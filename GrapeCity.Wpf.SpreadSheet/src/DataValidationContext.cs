using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet
{
	/// <summary>
    /// Contains information of DataValidation
	/// </summary>
	public class DataValidationContext : DependencyObject
	{
		/// <summary>
		/// Null when the worksheet is not a WpfWorksheet.
		/// </summary>
		WpfWorksheet worksheet;
		internal int modelRow;
		internal int modelColumn;

		bool isDirectError = false;

		string editingErrorException = null;

		public bool IsDirectEditingException { get { return isDirectError; } }

		/// <summary>
		/// Used for getting ErrorException if IsEditError is true when click CircleInvalid Button.
		/// </summary>
		public string EditingErrorException 
		{
			get
			{
				return editingErrorException;
			}
			internal set
			{
				editingErrorException = value;
			}
		}

		/// <summary>
		/// An edit error counts only when the cell is focused, and an edit error always forces
		/// IsInvalid. The invalid flag passed in is kept for RestoreInvalidState.
		/// </summary>
		internal DataValidationContext(Worksheet worksheet, int row, int column, DataValidation dataValidation,bool isEdtingError = false,bool isInvalid= true,bool isFocus=false)
		{
			this.worksheet = worksheet as WpfWorksheet;
			modelRow = row;
			modelColumn = column;
			_dataValidation = dataValidation;
			int r, c;
			worksheet.View.GetActiveCell(out r, out c);
			IsFocused = isFocus;
			IsEditError = IsFocused && isEdtingError;
			_originalInvalidState = isInvalid;
			IsInvalid = IsEditError || isInvalid;
		}

		/// <summary>
		/// Direct-editing error: the supplied message replaces the rule's message, and the alert is
		/// always Stop with the error shown.
		/// </summary>
		internal DataValidationContext(Worksheet worksheet,int row,int column,string editingErrorException)
		{
			this.worksheet = worksheet as WpfWorksheet;
			modelRow = row;
			modelColumn = column;
			_dataValidation = worksheet.DataValidations[row, column];
			this.editingErrorException = editingErrorException;
			IsFocused = true;
			IsEditError = true;
			isDirectError = true;
			// Read before any assignment, so this holds the property's default value, not a
			// previous state.
			_originalInvalidState = IsInvalid;
			IsInvalid = true;
		}

		bool _originalInvalidState;
		/// <summary>
		/// Clears the editing message and returns IsInvalid to the value captured at construction.
		/// IsEditError and IsFocused are left unchanged.
		/// </summary>
		internal void RestoreInvalidState()
		{
			editingErrorException = null;
			IsInvalid = _originalInvalidState;
		}

		/// <summary>
		/// Dependency properties, so bindings in the UI get change notifications when these states
		/// switch.
		/// </summary>
		static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register("IsFocused",typeof(bool),typeof(DataValidationContext),new UIPropertyMetadata());
		static readonly DependencyProperty IsEditErrorProperty = DependencyProperty.Register("IsEditError", typeof(bool), typeof(DataValidationContext), new UIPropertyMetadata());
		static readonly DependencyProperty IsInvalidProperty = DependencyProperty.Register("IsInvalid", typeof(bool), typeof(DataValidationContext), new UIPropertyMetadata());

		DataValidation _dataValidation;

		/// <summary>
		/// Get whether this DataValidation is in error state.
		/// </summary>
		public bool IsEditError
		{
			get
			{
				return (bool)GetValue(IsEditErrorProperty);
			}
			internal set
			{
				SetValue(IsEditErrorProperty, value);
			}
		}

		/// <summary>
		/// Get whether this DataValidation is in invalid state.
		/// </summary>
		public bool IsInvalid
		{
			get
			{
				return (bool)GetValue(IsInvalidProperty);
			}
			internal set
			{
				SetValue(IsInvalidProperty, value);
			}
		}

		/// <summary>
		/// Get whether this DataValidation is contain the focused Row/Col or not.
		/// </summary>
		public bool IsFocused
		{
			get
			{
				return (bool)GetValue(IsFocusedProperty);
			}
			internal set
			{
				SetValue(IsFocusedProperty, value);
			}
		}

		/// <summary>
		/// Gets ErrorMessage of DataValidation Object
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				// In direct-error mode the editing exception text takes the place of the rule's
				// error message. The other getters return empty text and show flags set to true.
				if (isDirectError)
					return editingErrorException;
				return _dataValidation == null ? string.Empty : _dataValidation.ErrorMessage;
			}
		}
		/// <summary>
		/// Gets ErrorTitle of DataValidation Object
		/// </summary>
		public string ErrorTitle
		{
			get 
			{
				if (isDirectError)
					return string.Empty;
				return _dataValidation == null ? string.Empty : _dataValidation.ErrorTitle;
			}
		}
		/// <summary>
		/// Gets AlertStyle of DataValidation Object
		/// </summary>
		public DataValidationErrorStyle AlertStyle
		{
			get
			{
				if (isDirectError)
					return DataValidationErrorStyle.Stop;
				// Stop is used when there is no rule, the same as in direct-error mode.
				return _dataValidation == null ? DataValidationErrorStyle.Stop : _dataValidation.AlertStyle;
			}
		}
		/// <summary>
		/// Gets InputMessage of DataValidation Object
		/// </summary>
		public string InputMessage 
		{ 
			get
			{
				if (isDirectError)
					return string.Empty;
				return _dataValidation == null ? string.Empty : _dataValidation.InputMessage;
			}
		}
		/// <summary>
		/// Gets InputTitle of DataValidation Object
		/// </summary>
		public string InputTitle 
		{
			get
			{
				if (isDirectError)
					return string.Empty;
				return _dataValidation == null ? string.Empty : _dataValidation.InputTitle; 
			}
		}
		/// <summary>
		/// Gets ShowError of DataValidation Object
		/// </summary>
		public bool ShowError
		{
			get
			{
				if (isDirectError)
					return true;
				return _dataValidation == null ? false : _dataValidation.ShowError;
			}
		}
		/// <summary>
		/// Gets ShowInput of DataValidation Object
		/// </summary>
		public bool ShowInput
		{
			get
			{
				if (isDirectError)
					return true;
				return _dataValidation == null ? false : _dataValidation.ShowInput;
			}
		}
	}
}
