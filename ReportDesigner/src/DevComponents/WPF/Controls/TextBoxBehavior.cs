using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// TextBoxBehavior provides a set off extended behaviors that overcome limitations of the basic WPF TextBox.  These properties can be
	/// set in a style for all text boxes in an application or individually on each text box.
	/// </summary>
	/// <example>
	///		<Style TargetType="{x:Type TextBox}">
	///			<Setter Property="Behaviors:TextBoxBehavior.SelectAllOnFocus" Value="True" />
	///			<Setter Property="Behaviors:TextBoxBehavior.SelectAllOnLoad" Value="True" />
	///			<Setter Property="Behaviors:TextBoxBehavior.RejectNonNumericValuesForType" Value="{x:Type system:Int32}" />
	///			<Setter Property="Behaviors:TextBoxBehavior.Mask" Value="(___)-___-____"/>
	///			<Setter Property="Behaviors:TextBoxBehavior.UpdateOnEnter" Value="True" />
	///			<Setter Property="TextAlignment" Value="Right" />
	///		</Style>
	/// </example>
	public static partial class TextBoxBehavior
	{
		#region Mask
		public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(TextBoxBehavior), new UIPropertyMetadata(null, (s, e) =>
		{
			var textBox = s as TextBox;
			if (textBox == null)
				return;

			// A helper is created only when the new value turns the mask on; clearing a mask on a
			// box that never had one creates nothing.
			var helper = GetHelperFor(textBox, e.NewValue != null);
			if (helper == null)
				return;

			// A null or whitespace mask detaches the mask handler and drops the provider, so the
			// box goes back to plain typing.
			helper.Mask = (string)e.NewValue;
		}));

		public static string GetMask(DependencyObject obj)
		{
			return (string)obj.GetValue(MaskProperty);
		}

		public static void SetMask(DependencyObject obj, string value)
		{
			obj.SetValue(MaskProperty, value);
		}
		#endregion // Mask

		#region Text
		public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextBoxBehavior), new UIPropertyMetadata(null, (s, e) =>
		{
			var newValue = e.NewValue as string;
			if (newValue == null)
				return;

			var textBoxBase = GetTextBoxFromElement(s as FrameworkElement);
			if (textBoxBase == null)
				return;

			// Setting Text puts the caret at the end with nothing selected, so the user continues
			// typing after the preset text.
			textBoxBase.Text = newValue;
			textBoxBase.SelectionStart = newValue.Length;
			textBoxBase.SelectionLength = 0;

			if (textBoxBase.Focus())
				return;

			// If focus fails, for example because the box is not yet in the visual tree, it is
			// retried once the dispatcher reaches ContextIdle.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Func<bool>(textBoxBase.Focus), System.Windows.Threading.DispatcherPriority.ContextIdle);
		}));

		public static string GetText(DependencyObject obj)
		{
			return (string)obj.GetValue(TextProperty);
		}

		public static void SetText(DependencyObject obj, string value)
		{
			obj.SetValue(TextProperty, value);
		}
		#endregion // Text

		#region InitialText
		public static readonly DependencyProperty InitialTextProperty = DependencyProperty.RegisterAttached("InitialText", typeof(string), typeof(TextBoxBehavior), new UIPropertyMetadata(null, (s, e) =>
		{
			// The direct cast throws when the target is not a FrameworkElement; a templated
			// control is searched for its first inner TextBox.
			var textBox = GetTextBoxFromElement((FrameworkElement)s);
			if (textBox == null)
				return;

			var helper = GetHelperFor(textBox, e.NewValue != null);
			if (helper == null)
				return;

			helper.InitialTextOnLoad = (string)e.NewValue;
		}));

		public static string GetInitialText(DependencyObject obj)
		{
			return (string)obj.GetValue(InitialTextProperty);
		}

		public static void SetInitialText(DependencyObject obj, string value)
		{
			obj.SetValue(InitialTextProperty, value);
		}
		#endregion // InitialText

		#region SelectAllOnFocus
		public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached("SelectAllOnFocus", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, (s, e) =>
		{
			var textBox = s as TextBox;
			if (textBox == null)
				return;

			var value = (bool)e.NewValue;
			var helper = GetHelperFor(textBox, value);
			if (helper == null)
				return;

			helper.SelectAllOnFocus = value;
		}));

		public static bool GetSelectAllOnFocus(DependencyObject obj)
		{
			return (bool)obj.GetValue(SelectAllOnFocusProperty);
		}

		public static void SetSelectAllOnFocus(DependencyObject obj, bool value)
		{
			obj.SetValue(SelectAllOnFocusProperty, value);
		}
		#endregion // SelectAllOnFocus

		#region SelectAllOnLoad
		public static readonly DependencyProperty SelectAllOnLoadProperty = DependencyProperty.RegisterAttached("SelectAllOnLoad", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, (s, e) =>
		{
			var textBox = s as TextBox;
			if (textBox == null)
				return;

			var value = (bool)e.NewValue;
			var helper = GetHelperFor(textBox, value);
			if (helper == null)
				return;

			helper.SelectAllOnLoad = value;
		}));

		public static bool GetSelectAllOnLoad(DependencyObject obj)
		{
			return (bool)obj.GetValue(SelectAllOnLoadProperty);
		}

		public static void SetSelectAllOnLoad(DependencyObject obj, bool value)
		{
			obj.SetValue(SelectAllOnLoadProperty, value);
		}
		#endregion // SelectAllOnLoad

		#region RejectNonNumericValuesForType
		public static readonly DependencyProperty RejectNonNumericValuesForTypeProperty = DependencyProperty.RegisterAttached("RejectNonNumericValuesForType", typeof(Type), typeof(TextBoxBehavior), new UIPropertyMetadata(null, (s, e) =>
		{
			var textBox = s as TextBox;
			if (textBox == null)
				return;

			var helper = GetHelperFor(textBox, e.NewValue != null);
			if (helper == null)
				return;

			helper.RejectNonNumericOfType = (Type)e.NewValue;
		}));

		public static Type GetRejectNonNumericValuesForType(TextBox obj)
		{
			return (Type)obj.GetValue(RejectNonNumericValuesForTypeProperty);
		}

		public static void SetRejectNonNumericValuesForType(TextBox obj, Type value)
		{
			obj.SetValue(RejectNonNumericValuesForTypeProperty, value);
		}
		#endregion // RejectNonNumericValuesForType

		#region UpdateOnEnter
		public static readonly DependencyProperty UpdateOnEnterProperty = DependencyProperty.RegisterAttached("UpdateOnEnter", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, (s, e) =>
		{
			// The direct cast throws when this property is set on anything other than a TextBox.
			var textBox = (TextBox)s;
			var update = (bool)e.NewValue;
			var helper = GetHelperFor(textBox, update);
			if (helper == null)
				return;

			helper.UpdateOnEnter = update;
		}));

		public static bool GetUpdateOnEnter(TextBox obj)
		{
			return (bool)obj.GetValue(UpdateOnEnterProperty);
		}

		public static void SetUpdateOnEnter(TextBox obj, bool value)
		{
			obj.SetValue(UpdateOnEnterProperty, value);
		}
		#endregion // UpdateOnEnter

		#region StringFormat
		public static readonly DependencyProperty StringFormatProperty = DependencyProperty.RegisterAttached("StringFormat", typeof(string), typeof(TextBoxBehavior), new PropertyMetadata(null, (s, e) =>
		{
			var formatString = e.NewValue as string;
			if (formatString == null)
				return;

			var textBox = (TextBox)s;

			// If there is no binding yet and the box is not loaded, the format is applied again on
			// Loaded; a loaded box with no binding keeps no format.
			if (ResetBindingWithStringFormat(textBox, formatString) || textBox.IsLoaded)
				return;

			textBox.Loaded += HandleTextBoxLoadedForStringFormat;
		}));

		public static string GetStringFormat(TextBox obj)
		{
			return (string)obj.GetValue(StringFormatProperty);
		}

		public static void SetStringFormat(TextBox obj, string value)
		{
			obj.SetValue(StringFormatProperty, value);
		}

		/// <summary>
		/// This event handler is needed for the cases when the for the TextBox is loaded after the StringFormat
		/// is changed.  This is caused by a oddity in the nature of DependencyProperty changes and how they are 
		/// loading in the visual tree versus a text box loading in the visual tree.  Since the TextBox does not 
		/// have a visual parent when StringFormat changes the StringFormat value is set on the TextBox.  When
		/// the TextBox is loaded into the visual tree there is a chance to reset the binding if the property 
		/// changes after the TextBox is loaded.  When you do this at TextBox.Loaded time then changing the 
		/// StringFormat will work as expected.
		/// </summary>
		private static void HandleTextBoxLoadedForStringFormat(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			// The handler detaches itself, so the binding is rebuilt only once for each time it is
			// attached.
			textBox.Loaded -= HandleTextBoxLoadedForStringFormat;
			// This reads the current StringFormat value rather than the one captured earlier, so a
			// change made before load is still applied.
			ResetBindingWithStringFormat(textBox, GetStringFormat(textBox));
		}

		//This cannot be known at PropertyChanged time because it requires the TextBox to have a parent, and it might get the parent
		//at a later time
		private static bool ResetBindingWithStringFormat(TextBox textBox, string formatString)
		{
			//Return false if Binding hasn't been set yet
			var expression = textBox.GetBindingExpression(TextBox.TextProperty);
			if (expression == null)
				return false;

			//Now get all the Binding properties an reset the binding with the format appended
			var parentBinding = expression.ParentBinding;
			if (parentBinding == null)
				return false;

			// A binding in use cannot be edited, so a copy is built with the new StringFormat.
			// Settings not copied here, such as Delay and XPath, are lost.
			Binding newBinding = new Binding()
			{
				Path = parentBinding.Path,
				Mode = parentBinding.Mode,
				Converter = parentBinding.Converter,
				ConverterParameter = parentBinding.ConverterParameter,
				ConverterCulture = parentBinding.ConverterCulture,
				FallbackValue = parentBinding.FallbackValue,
				TargetNullValue = parentBinding.TargetNullValue,
				BindingGroupName = parentBinding.BindingGroupName,
				UpdateSourceTrigger = parentBinding.UpdateSourceTrigger,
				ValidatesOnDataErrors = parentBinding.ValidatesOnDataErrors,
				ValidatesOnExceptions = parentBinding.ValidatesOnExceptions,
				NotifyOnValidationError = parentBinding.NotifyOnValidationError,
				NotifyOnSourceUpdated = parentBinding.NotifyOnSourceUpdated,
				NotifyOnTargetUpdated = parentBinding.NotifyOnTargetUpdated,
				StringFormat = formatString
			};

			//Set all RelativeSource or Source depending on which is valid
			if (parentBinding.RelativeSource != null)
				newBinding.RelativeSource = parentBinding.RelativeSource;
			else if (parentBinding.ElementName != null)
				newBinding.ElementName = parentBinding.ElementName;
			else if (parentBinding.Source != null)
				newBinding.Source = parentBinding.Source;

			//Attach ValidationRules
			if (parentBinding.ValidationRules != null && parentBinding.ValidationRules.Count > 0)
			{
				// The rules are shared by reference with the old binding, not cloned.
				foreach (ValidationRule rule in parentBinding.ValidationRules)
				{
					newBinding.ValidationRules.Add(rule);
				}
			}

			// Replacing the binding discards the old expression and any validation errors it held.
			textBox.SetBinding(TextBox.TextProperty, newBinding);
			return true;
		}
		#endregion // StringFormat

		#region AutoCompleteOptions
		public static readonly DependencyProperty AutoCompleteOptionsProperty = DependencyProperty.RegisterAttached("AutoCompleteOptions", typeof(AutoCompleteOptions), typeof(TextBoxBehavior), new PropertyMetadata(AutoCompleteOptions.Off, (s, e) =>
		{
			var textBox = GetTextBoxFromElement(s as FrameworkElement);
			if (textBox == null)
				return;

			var value = (AutoCompleteOptions)e.NewValue;
			var helper = GetHelperFor(textBox, value != AutoCompleteOptions.Off);
			if (helper == null)
				return;

			helper.AutoCompleteOptions = value;
		}));

		public static AutoCompleteOptions GetAutoCompleteOptions(DependencyObject obj)
		{
			return (AutoCompleteOptions)obj.GetValue(AutoCompleteOptionsProperty);
		}

		public static void SetAutoCompleteOptions(DependencyObject obj, AutoCompleteOptions value)
		{
			obj.SetValue(AutoCompleteOptionsProperty, value);
		}
		#endregion // AutoCompleteOptions

		#region AutoCompleteList
		/// <summary>
		/// This list has no change callback; it is read again on every text change, so swapping it
		/// takes effect on the next keystroke.
		/// </summary>
		public static readonly DependencyProperty AutoCompleteListProperty = DependencyProperty.RegisterAttached("AutoCompleteList",	typeof(IList), typeof(TextBoxBehavior), new PropertyMetadata(null));

		public static IList GetAutoCompleteList(FrameworkElement obj)
		{
			return obj.GetValue(AutoCompleteListProperty) as IList;
		}

		public static void SetAutoCompleteList(FrameworkElement obj, IList value)
		{
			obj.SetValue(AutoCompleteListProperty, value);
		}
		#endregion // AutoCompleteList

		#region Implementation
		private partial class TextBoxHelper : IWeakElementHelper<TextBox>
		{
			private TextBox _TextBox;
			private bool _UpdatingText;
			private bool _HasLoadedHandler;
			private bool _HasPreviewKeyDownHandler;
			private MaskedTextProvider _MaskProvider;
			private bool _SelectAllOnFocus;
			private bool _SelectAllOnLoad;
			private string _InitialTextOnLoad;
			private bool _UpdateOnEnter;
			private Type _RejectNonNumericOfType;
			private AutoCompleteOptions _AutoCompleteOptions;
			/// <summary>
			/// -1 means no auto-complete match has happened yet; UndoLastChange skips restoring the
			/// selection while it is -1.
			/// </summary>
			private int _SelectionStart = -1;

			public TextBoxHelper(TextBox textBox)
			{
				_TextBox = textBox;
			}

			public TextBox Element
			{
				get { return _TextBox; }
			}

			public string Mask
			{
				get
				{
					if (_MaskProvider != null)
						return _MaskProvider.Mask;
					return null;
				}
				set
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						if (_MaskProvider != null)
						{
							_TextBox.PreviewTextInput -= HandlePreviewTextInputForMask;
							_MaskProvider = null;
						}
					}
					else
					{
						if (_MaskProvider == null)
							_TextBox.PreviewTextInput += HandlePreviewTextInputForMask;

						// A new provider is built on every change, so characters already entered
						// are reloaded from the box text by LoadMask, not kept.
						_MaskProvider = new MaskedTextProvider(value, System.Globalization.CultureInfo.CurrentUICulture, true, '_', ' ', false);
					}

					// Both the mask and UpdateOnEnter need PreviewKeyDown; this recounts whether
					// either still needs it.
					EnsurePreviewKeyDownHandler();

					if (_TextBox.IsLoaded)
					{
						if (_MaskProvider != null)
							LoadMask();
					}
					else
						EnsureLoadedHandler();
				}
			}
			private void HandlePreviewTextInputForMask(object sender, TextCompositionEventArgs e)
			{
				if (_MaskProvider == null)
					return;

				int pos = _TextBox.SelectionStart;
				// A caret at the end is moved back onto the last character so the search for an
				// edit position starts inside the mask.
				if (pos >= _TextBox.Text.Length)
					pos = _TextBox.Text.Length - 1;
				int next = GetNextMaskedCharacterPosition(_MaskProvider, pos);
				if (_TextBox.SelectionLength > 0)
				{
					// delete the selected characters first
					if (_MaskProvider.Set(_TextBox.Text.Remove(next, _TextBox.SelectionLength).Insert(next, e.Text)))
						++next;
					else if (_MaskProvider.Replace(e.Text, next))
					{
						// replace didn't move us past start of selection - manually fill the rest with spaces
						MaskedTextResultHint hint;
						// Example: with a selection length of 3 starting at edit position 4,
						// positions 5 to 7 are filled with spaces.
						_MaskProvider.Replace(" ", next + 1, next + _TextBox.SelectionLength, out next, out hint);
					}
				}
				else if (Keyboard.IsKeyToggled(Key.Insert))
				{
					if (_MaskProvider.Replace(e.Text, next))
						++next;
				}
				else if (_MaskProvider.InsertAt(e.Text, next))
					++next;
				else if (_MaskProvider.Replace(e.Text, next))
					++next;

				SetTextFromMask(GetNextMaskedCharacterPosition(_MaskProvider, next));
				// Handled is set even when the mask rejected the character, so rejected input
				// never reaches the box.
				e.Handled = true;
			}
			private static int GetNextMaskedCharacterPosition(MaskedTextProvider mask, int startPosition)
			{
				int res = mask.FindEditPositionFrom(startPosition, true);
				// No edit position at or after the start leaves the caret where it was.
				if (res == -1)
					return startPosition;
				return res;
			}
			private void HandleTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
			{
				if (UpdateOnEnter)
				{
					if (e.Key == Key.Enter || e.Key == Key.Return)
					{
						BindingExpression expression = _TextBox.GetBindingExpression(TextBox.TextProperty);
						if (expression != null)
						{
							expression.UpdateSource();
							// UpdateTarget pulls the value back after the source update, so any
							// value the source coerced or formatted shows at once.
							expression.UpdateTarget();
						}
					}
				}
				if (_MaskProvider == null)
					return;

				// Delete, Space and Backspace go through the provider, so literal characters in
				// the mask stay in place.
				if (e.Key == Key.Delete && _TextBox.SelectionStart < _TextBox.Text.Length)
				{
					// handle the delete key
					int pos = GetNextMaskedCharacterPosition(_MaskProvider, _TextBox.SelectionStart);
					if (_MaskProvider.RemoveAt(pos))
						SetTextFromMask(pos);
					e.Handled = true;
				}
				else if (e.Key == Key.Space)
				{
					// handle the space key - inserts a space at the next editable position
					int pos = GetNextMaskedCharacterPosition(_MaskProvider, _TextBox.SelectionStart);
					if (_MaskProvider.InsertAt(" ", pos))
						SetTextFromMask(pos);
					e.Handled = true;
				}
				else if (e.Key == Key.Back && _TextBox.SelectionStart > 0)
				{
					// handle the back key - positions "cursor" at previous character and deletes it
					int pos = _TextBox.SelectionStart - 1;
					if (_MaskProvider.RemoveAt(pos))
						SetTextFromMask(pos);
					e.Handled = true;
				}

			}
			private void EnsureLoadedHandler()
			{
				// The handler is needed only while the box is unloaded and some setting must run
				// at load.
				bool need = !_TextBox.IsLoaded && (SelectAllOnLoad || InitialTextOnLoad != null || Mask != null);
				if (_HasLoadedHandler && !need)
				{
					_TextBox.Loaded -= HandleTextBoxLoaded;
					_HasLoadedHandler = false;
				}
				else if (!_HasLoadedHandler && need)
				{
					_TextBox.Loaded += HandleTextBoxLoaded;
					_HasLoadedHandler = true;
				}
			}
			private void EnsurePreviewKeyDownHandler()
			{
				bool need = UpdateOnEnter || Mask != null;
				if (_HasPreviewKeyDownHandler && !need)
				{
					_TextBox.PreviewKeyDown -= HandleTextBoxPreviewKeyDown;
					_HasPreviewKeyDownHandler = false;
				}
				else if (!_HasPreviewKeyDownHandler && need)
				{
					_TextBox.PreviewKeyDown += HandleTextBoxPreviewKeyDown;
					_HasPreviewKeyDownHandler = true;
				}
			}
			private void LoadMask()
			{
				// if text isn't valid for the mask, insert spaces until it is
				int pos = 0;
				string text = _TextBox.Text;
				int max = -1;
				bool valid;
				MaskedTextResultHint hint;
				// A space is inserted at each reported failure position. The loop stops once the
				// position fails to move forward, so it cannot run forever. Example: a failure at
				// 2, then at 2 again, stops the loop.
				while (!(valid = _MaskProvider.VerifyString(text, out pos, out hint)) && pos > max)
				{
					text = text.Insert(pos, " ");
					max = pos;
				}

				if (!valid)
					return;

				_MaskProvider.Set(text);
				SetTextFromMask(0);
			}
			private void SetTextFromMask(int selectionStart)
			{
				// Prompt and literal characters are included, so the box always shows the full
				// mask layout.
				_TextBox.Text = _MaskProvider.ToString(true, true, 0, _MaskProvider.Length);
				_TextBox.SelectionStart = selectionStart;
			}
			public bool SelectAllOnFocus
			{
				get { return _SelectAllOnFocus; }
				set
				{
					if (value == _SelectAllOnFocus)
						return;

					_SelectAllOnFocus = value;
					if (_SelectAllOnFocus)
					{
						_TextBox.GotKeyboardFocus += HandleTextBoxGotKeyboardFocusToSelectAll;

						//If we already have keyboard focus then just select all now
						if (_TextBox.IsKeyboardFocused)
							//This needs to be invoked at less than Input priority for the inital focus case where the action is a no-op
							_TextBox.Dispatcher.BeginInvoke(new Action(_TextBox.SelectAll), System.Windows.Threading.DispatcherPriority.Input, null);
					}
					else
						_TextBox.GotKeyboardFocus -= HandleTextBoxGotKeyboardFocusToSelectAll;
				}
			}
			public bool SelectAllOnLoad
			{
				get { return _SelectAllOnLoad; }
				set
				{
					if (value == _SelectAllOnLoad)
						return;

					_SelectAllOnLoad = value;
					EnsureLoadedHandler();
				}
			}
			public string InitialTextOnLoad
			{
				get { return _InitialTextOnLoad; }
				set
				{
					if (value == _InitialTextOnLoad)
						return;

					if (string.IsNullOrWhiteSpace(value))
						value = null;

					_InitialTextOnLoad = value;
					EnsureLoadedHandler();
				}
			}
			public bool UpdateOnEnter
			{
				get { return _UpdateOnEnter; }
				set
				{
					_UpdateOnEnter = value;
					EnsurePreviewKeyDownHandler();
				}
			}
			public Type RejectNonNumericOfType
			{
				get { return _RejectNonNumericOfType; }
				set
				{
					_RejectNonNumericOfType = value;

					// The setter attaches without checking the old value, so setting it twice to a
					// non-null type adds the handler twice.
					if (_RejectNonNumericOfType != null)
						_TextBox.PreviewTextInput += HandleTextInputForNonNumericRejection;
					else
						_TextBox.PreviewTextInput -= HandleTextInputForNonNumericRejection;
				}
			}
			/// <summary>
			/// If focus is coming from the mouse then the focus shouldn't be stolen away from the TextBox because the mouse's 
			/// selection will cause the text to be selected erasing the select all action.  If focus is from another
			/// source the mouse button will not be pressed so the select all is safe.
			/// </summary>
			/// <remarks>
			/// Normally this would be a mouse down event handler but the focus events don't
			/// take effect soon enough to prevent this.
			/// </remarks>
			private void HandleTextBoxGotKeyboardFocusToSelectAll(object sender, RoutedEventArgs e)
			{
				if (SelectAllOnFocus == false)
					return;

				// Capturing the mouse and swallowing the next left-button-up stops the click from
				// placing the caret and undoing the select-all.
				if (Mouse.LeftButton == MouseButtonState.Pressed && _TextBox.CaptureMouse())
					_TextBox.AddHandler(TextBox.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseLeftButtonUpAndSetHandled));

				_TextBox.SelectAll();
			}
			private void HandleMouseLeftButtonUpAndSetHandled(object sender, MouseButtonEventArgs e)
			{
				e.Handled = true;
				// The handler is removed after the first mouse-up, so only the click that gave
				// focus is swallowed.
				_TextBox.RemoveHandler(TextBox.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseLeftButtonUpAndSetHandled));
				_TextBox.ReleaseMouseCapture();
			}
			private void HandleTextInputForNonNumericRejection(object sender, TextCompositionEventArgs e)
			{
				var textBox = (TextBox)sender;
				var type = RejectNonNumericOfType;

				// The typed text is checked as if it were appended at the end, whatever the caret
				// position or selection.
				string text = textBox.Text + e.Text;
				if (text.Length == 0)
					return;

				e.Handled = !text.IsNumber(type);
			}
			/// <summary>
			/// Handles the auto complete event of the TextBox control.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
			private void HandleTextChangedForAutoComplete(object sender, TextChangedEventArgs e)
			{
				// This guards against re-entry, since setting Text below raises TextChanged again.
				if (_UpdatingText)
					return;

				var autoCompleteList = GetAutoCompleteList(_TextBox);
				if (autoCompleteList == null)
					return;

				bool addedText = false;
				foreach (TextChange change in e.Changes)
				{
					if (change.AddedLength > 0)
					{
						addedText = true;
						break;
					}
				}

				// Deletions never auto-complete; they only keep the stored selection start within
				// the shorter text.
				if (!addedText)
				{
					if (_SelectionStart > _TextBox.Text.Length)
						_SelectionStart = _TextBox.Text.Length;
					return;
				}

				var text = _TextBox.Text;

				bool textFound = false;
				foreach (object item in autoCompleteList)
				{
					var itemString = Convert.ToString(item);

					StringComparison compare = (AutoCompleteOptions & AutoCompleteOptions.DontConvertCase) == AutoCompleteOptions.DontConvertCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
					if (itemString.StartsWith(text, compare))
					{
						textFound = true;
						_SelectionStart = text.Length;
						_UpdatingText = true;
						_TextBox.Text = itemString;
						// The completed tail is selected, so the next keystroke overwrites it.
						// Example: "ab" matching "abcd" selects "cd".
						_TextBox.Select(_SelectionStart, itemString.Length - _SelectionStart);
						_UpdatingText = false;
						break;
					}
				}

				if (textFound || (AutoCompleteOptions & AutoCompleteOptions.FreeText) == AutoCompleteOptions.FreeText)
					return;

				// Without FreeText, an unmatched change is undone. This is posted to the
				// dispatcher because the undo stack is not ready inside TextChanged.
				_TextBox.Dispatcher.BeginInvoke(new Action(UndoLastChange));
			}
			private void UndoLastChange()
			{
				_UpdatingText = true;
				try
				{
					_TextBox.Undo();
					string text = _TextBox.Text;
					if (string.IsNullOrEmpty(text))
						return;

					if (_SelectionStart < 0)
						return;

					_TextBox.Select(_SelectionStart, text.Length - _SelectionStart);
				}
				finally
				{
					_UpdatingText = false;
				}
			}

			/// <summary>
			/// Gets or sets the type of auto complete behavior.
			/// </summary>
			/// <value>The auto complete options.</value>
			public AutoCompleteOptions AutoCompleteOptions
			{
				get { return _AutoCompleteOptions; }
				set
				{
					if (value == _AutoCompleteOptions)
						return;

					_AutoCompleteOptions = value;
					if (_AutoCompleteOptions != AutoCompleteOptions.Off)
						_TextBox.TextChanged += HandleTextChangedForAutoComplete;
					else
						_TextBox.TextChanged -= HandleTextChangedForAutoComplete;
				}
			}
		}

		private static TextBox GetTextBoxFromElement(FrameworkElement element)
		{
			if (element == null)
				return null;

			var textBox = element as TextBox;
			if (textBox != null)
				return textBox;

			textBox = element.GetFirstDescendent<TextBox>();
			if (textBox != null || element.IsLoaded)
				return textBox;

			// An unloaded element may not have applied its template yet; pumping to ContextIdle
			// gives it one chance to do so before searching again.
			DispatcherHelper.WaitForPriority(System.Windows.Threading.DispatcherPriority.ContextIdle);
			textBox = element.GetFirstDescendent<TextBox>();
			return textBox;
		}

		private static WeakElementHelperList<TextBox> _TextBoxHelpers;
		/// <summary>
		/// Helpers are held weakly per box, so they do not keep a removed TextBox alive. With
		/// create false, a missing helper means nothing needs undoing.
		/// </summary>
		private static TextBoxHelper GetHelperFor(TextBox textBox, bool create)
		{
			if (textBox == null)
				return null;

			if (_TextBoxHelpers == null)
				_TextBoxHelpers = new WeakElementHelperList<TextBox>();

			var helper = _TextBoxHelpers.FindHelper(textBox) as TextBoxHelper;
			if (helper == null && create)
			{
				helper = new TextBoxHelper(textBox);
				_TextBoxHelpers.AddHelper(helper);
			}
			return helper;
		}
		#endregion // Implementation
	}
}
