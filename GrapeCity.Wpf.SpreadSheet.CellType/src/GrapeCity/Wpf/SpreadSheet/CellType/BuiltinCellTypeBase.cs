/*
 * Supplies shared behavior for the built-in cell types. Their property values live in a
 * string-keyed dictionary: setting null removes a key, and setting anything on a sealed default
 * instance throws. The static constructor hooks a resolver onto BelnoRex.ExtensionResolve that
 * turns each fixed type Guid into a new cell type instance. CreateDisplayElement and
 * CreateEditElement call the generators that subclasses override. On instances that are not
 * sealed, they then apply the stored styles and, for text editors, the input method settings.
 * HandleEditorKey sets up a text editor when editing starts: it chooses between mouse or touch
 * placement, select-all and caret-at-end, and may insert the typed text.
 */
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
    using GrapeCity.Wpf.SpreadSheet.Core;

    /// <summary>
    /// Serves as the base class for all of SpreadCtrl's builtin cell types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract partial class BuiltinCellTypeBase : CellTypeBase
    {
        internal static int FormatVersion = 1;

        #region BuiltinCellType
        internal static readonly Guid ButtonCellTypeId = new Guid(0xf8728731, 0x56e9, 0x4818, 0x8e, 0x45, 0x9a, 0x39, 0xa7, 0xe9, 0x6f, 0xd7);
        internal static readonly Guid DateTimeCellTypeId = new Guid(0x1d35b30d, 0x69d0, 0x4c97, 0xab, 0x33, 0xfd, 0x81, 0x1a, 0x27, 0x3c, 0x14);
        internal static readonly Guid NumberCellTypeId = new Guid(0x284e718a, 0x586f, 0x4d4b, 0x9f, 0xea, 0x90, 0x3e, 0x25, 0x94, 0xe4, 0xd4);
        internal static readonly Guid TextCellTypeId = new Guid(0x26a9b574, 0x4284, 0x476f, 0xb7, 0xec, 0xb6, 0x68, 0xb2, 0x26, 0xb0, 0x9f);
        internal static readonly Guid ComboBoxCellTypeId = new Guid(0xbf25871b, 0x8291, 0x4ddd, 0xb1, 0xe6, 0x88, 0x17, 0x49, 0xc4, 0xb7, 0xec);
        internal static readonly Guid MaskCellTypeId = new Guid(0xd7633acd, 0xadb7, 0x47f6, 0x91, 0x49, 0x46, 0x7d, 0xbf, 0x6e, 0x3e, 0x2f);
        internal static readonly Guid CheckBoxCellTypeId = new Guid(0xe47784b5, 0x21d8, 0x46f7, 0xb0, 0x76, 0xa4, 0x4a, 0x60, 0x9d, 0xa4, 0x41);
        internal static readonly Guid ImageCellTypeId = new Guid(0x91c48239, 0x577a, 0x4d8c, 0xb2, 0xf5, 0x15, 0x66, 0xd4, 0x00, 0xa6, 0x05);
        internal static readonly Guid DataTemplateCellTypeId = Guid.Parse("7323736e-c91b-4877-9f72-40c290d91f3f");

        /// <summary>
        /// Maps value names kept in the cell type to input method attached properties;
        /// ApplyEditStyle pushes these onto text editors.
        /// </summary>
        private static Dictionary<string, DependencyProperty> _Dic = new Dictionary<string, DependencyProperty>
        {
            { "IsInputMethodEnabled", InputMethod.IsInputMethodEnabledProperty },
            { "ImeConversionMode", InputMethod.PreferredImeConversionModeProperty },
            { "ImeState", InputMethod.PreferredImeStateProperty },
            { "ImeSentenceMode", InputMethod.PreferredImeSentenceModeProperty },
            { "InputScope", InputMethod.InputScopeProperty },
        };

        /// <summary>
        /// Removing the handler before adding it keeps one registration however often this runs.
        /// </summary>
        internal static void AttachExtensionResolve()
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex.ExtensionResolve -= ResolveBuiltinCellType;
            GrapeCity.Wpf.SpreadSheet.BelnoRex.ExtensionResolve += ResolveBuiltinCellType;
        }

        /// <summary>
        /// Returns a fresh cell type instance for each known Guid and null for any other key.
        /// </summary>
        private static object ResolveBuiltinCellType(object sender, ResolveExtensionEventArgs e)
        {
            var cellTypeGuid = e.Key;
            if (cellTypeGuid.Equals(ButtonCellTypeId))
            {
                return new ButtonCellType();
            }
            if (cellTypeGuid.Equals(DateTimeCellTypeId))
            {
                return new DateTimeCellType();
            }
            if (cellTypeGuid.Equals(TextCellTypeId))
            {
                return new TextCellType();
            }
            if (cellTypeGuid.Equals(NumberCellTypeId))
            {
                return new NumberCellType();
            }
            if (cellTypeGuid.Equals(ComboBoxCellTypeId))
            {
                return new ComboBoxCellType();
            }
            if (cellTypeGuid.Equals(MaskCellTypeId))
            {
                return new MaskCellType();
            }
            if (cellTypeGuid.Equals(CheckBoxCellTypeId))
            {
                return new CheckBoxCellType();
            }
            if (cellTypeGuid.Equals(ImageCellTypeId))
            {
                return new ImageCellType();
            }
            if (cellTypeGuid.Equals(DataTemplateCellTypeId))
            {
                return new DataTemplateCellType();
            }
            return null;
        }

        /// <summary>
        /// Runs before the type is first used, so the resolver is registered before any lookup can
        /// need it.
        /// </summary>
        static BuiltinCellTypeBase()
        {
            AttachExtensionResolve();
        }
        #endregion

        /// <summary>
        /// Backing store for the property getters; a missing key means the getter's default.
        /// </summary>
        private Dictionary<string, object> _cellTypeValues = new Dictionary<string, object>();

        /// <summary>
        /// Set only through the defaultInstance constructor. It makes SetValue throw and skips
        /// style application when elements are created.
        /// </summary>
        internal bool SealedFlag;

        /// <summary>
        /// Generates the display element using the specified cell type.
        /// </summary>
        /// <returns>
        /// A System.Windows.FrameworkElement.
        /// </returns>
        protected abstract FrameworkElement GenerateDisplayElement();

        internal BuiltinCellTypeBase()
        {
        }

        /// <summary>
        /// Copies each stored entry through SetValue. The new instance is never sealed, so copying
        /// a sealed default yields an editable instance.
        /// </summary>
        private protected BuiltinCellTypeBase(BuiltinCellTypeBase source)
        {
            if (source._cellTypeValues != null)
            {
                foreach (var item in source._cellTypeValues)
                {
                    SetValue(item.Key, item.Value);
                }
            }
        }

        internal BuiltinCellTypeBase(bool defaultInstance)
        {
            SealedFlag = defaultInstance;
        }

        internal bool IsSealed => SealedFlag;

        internal virtual bool HasCustomDisplay => false;
        internal virtual bool HasCustomEdit => false;

        /// <summary>
        /// Copies only a locally set value. A binding is reapplied from its parent Binding, other
        /// expressions are skipped, and an unset value leaves dest unchanged.
        /// </summary>
        internal static void CopyDependencyValue(DependencyObject source, DependencyObject dest, DependencyProperty p)
        {
            object value = source.ReadLocalValue(p);
            if (value != DependencyProperty.UnsetValue)
            {
                if (value is Expression)
                {
                    if (value is BindingExpression)
                    {
                        BindingOperations.SetBinding(dest, p, ((BindingExpression)value).ParentBinding);
                    }
                }
                else
                {
                    dest.SetValue(p, value);
                }
            }
        }

        #region Field
        internal virtual bool DisablesImeInEditor => false;
        internal virtual bool IsCheckable => false;
        internal virtual Nullable<bool> IsReadOnlyInternal => null;
        internal virtual bool IsNavigationLocked => false;
        #endregion

        #region DependencyProperties

        #region DisplayElementStyle
        /// <summary>
        /// Gets or sets the System.Windows.Style added to the display element of the cell type.
        /// </summary>
        /// <returns>
        /// The System.Windows.Style added to the cell type's display element.
        /// </returns>
        public Style DisplayElementStyle
        {
            // Returns null until a style is stored.
            get { return (Style)GetValue("DisplayElementStyle", (Style)null); }
            set { SetValue("DisplayElementStyle", value); }
        }
        #endregion DisplayElementStyle

        #region EditElementStyle
        /// <summary>
        /// Gets or sets the System.Windows.Style added to the editor element of the cell type.
        /// </summary>
        /// <returns>
        /// The System.Windows.Style added to the cell type's editor element.
        /// </returns>
        public Style EditElementStyle
        {
            get { return (Style)GetValue("EditElementStyle", (Style)null); }
            set { SetValue("EditElementStyle", value); }
        }
        #endregion EditElementStyle
        #endregion DependencyProperties

        /// <summary>
        /// Returns the stored value, or defaultValue when the key is absent.
        /// </summary>
        internal object GetValue(string propertyName, object defaultValue)
        {
            object value;
            return _cellTypeValues.TryGetValue(propertyName, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Storing null removes the key, so HasValue turns false and GetValue falls back to its
        /// default.
        /// </summary>
        internal virtual void SetValue(string propertyName, object value)
        {
            if (SealedFlag)
            {
                throw new ArgumentException("Exceptions.CellTypeSealed");
            }
            if (value == null)
            {
                _cellTypeValues.Remove(propertyName);
            }
            else
            {
                _cellTypeValues[propertyName] = value;
            }
        }

        internal bool HasValue(string propertyName) => _cellTypeValues.ContainsKey(propertyName);
        internal IEnumerable<KeyValuePair<string, object>> GetValues()
        {
            return _cellTypeValues;
        }

        /// <summary>
        /// Every mapped property is either set from a stored value or cleared, so a value already
        /// on the element is removed when this cell type holds none.
        /// </summary>
        internal void ApplyDependencyProperties(Dictionary<string, DependencyProperty> dic, DependencyObject textEditor)
        {
            foreach (var s in dic)
            {
                object value;
                if (_cellTypeValues.TryGetValue(s.Key, out value))
                {
                    textEditor.SetValue(s.Value, value);
                }
                else
                {
                    textEditor.ClearValue(s.Value);
                }
            }
        }

        /// <summary>
        /// Sealed default instances return the generated element without applying any style.
        /// </summary>
        internal FrameworkElement CreateDisplayElement()
        {
            var e = GenerateDisplayElement();
            if (!SealedFlag)
                ApplyDisplayStyle(e);
            return e;
        }

        internal FrameworkElement CreateEditElement()
        {
            var e = GenerateEditElement();
            if (!SealedFlag)
                ApplyEditStyle(e);
            return e;
        }

        /// <summary>
        /// Leaves the element's style alone when no DisplayElementStyle entry is stored.
        /// </summary>
        internal virtual void ApplyDisplayStyle(FrameworkElement e)
        {
            if (!HasValue(nameof(DisplayElementStyle))) return;
            if (DisplayElementStyle != null)
            {
                e.Style = DisplayElementStyle;
            }
            else
            {
                e.ClearValue(FrameworkElement.StyleProperty);
            }
        }

        /// <summary>
        /// Text editors get input method settings first: either the input method is forced off, or
        /// all five mapped properties are set or cleared. After that a stored edit style is
        /// applied.
        /// </summary>
        internal virtual void ApplyEditStyle(FrameworkElement e)
        { 
            if (e is ITextEditor)
            {
                if (DisablesImeInEditor)
                {
                    e.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
                }
                else
                {
                    ApplyDependencyProperties(_Dic, e);
                }
            }

            if (HasValue(nameof(EditElementStyle)))
            {
                if (EditElementStyle != null)
                {
                    e.Style = EditElementStyle;
                }
                else
                {
                    e.ClearValue(FrameworkElement.StyleProperty);
                }
            }
        }

        /// <summary>
        /// Selects all text, or else puts the caret at the end with nothing selected.
        /// </summary>
        internal virtual void SelectEditorText(FrameworkElement editElement, bool selectAll)
        {
            var textEditor = editElement as ITextEditor;
            if (textEditor != null)
            {
                if (selectAll)
                {
                    textEditor.SelectAll();
                }
                else
                {
                    textEditor.Select(textEditor.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// End appends the typed text to the current text, while any other position replaces it.
        /// Example: "12" plus "3" gives "123" with End and "3" with SelectAll. The element is then
        /// marked dirty and the caret is moved to the end, so it must implement both IEditElement
        /// and ITextEditor.
        /// </summary>
        internal virtual void SetEditTextAtCaret(FrameworkElement editElement, string text, EditCaretPosition caretPosition)
        {
            var editElementBase = editElement as IEditElement;
            var textEditor = editElement as ITextEditor;
            if (caretPosition == EditCaretPosition.End)
            {
                SetEditValue(editElement, textEditor.Text + text);
            }
            else
            {
                SetEditValue(editElement, text);
            }
            editElementBase.IsDirty = true;
            SelectEditorText(editElement, false);
        }

        /// <summary>
        /// Returns a value that indicates whether to enable editor by the specified key.
        /// </summary>
        /// <param name="keyStrokeText">
        /// A <see cref="Windows.Input.KeyEventArgs.Text"/> string represented by a
        /// <see cref="Windows.Input.KeyEventArgs"/> object.
        /// </param>
        /// <returns>
        /// true if the editor is to be shown; otherwise false.
        /// </returns>
        protected internal virtual bool IsEditKey(string keyStrokeText) => false;

        /// <summary>
        /// Sets the display value.
        /// </summary>
        /// <param name="displayElement">
        /// A <see cref="FrameworkElement"/> object.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="text">
        /// The display text.
        /// </param>
        /// <param name="specialForeground">
        /// The foreground.
        /// </param>
        protected internal virtual void SetDisplayValue(FrameworkElement displayElement, object value,
            string text, System.Windows.Media.Brush specialForeground)
        {

        }

        /// <summary>
        /// Sets the edit value.
        /// </summary>
        /// <param name="editElement">
        /// A <see cref="FrameworkElement"/> object.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        protected internal virtual void SetEditValue(FrameworkElement editElement, object value)
        {

        }

        /// <summary>
        /// Sets up the caret and selection of a text editor when editing starts; elements that are
        /// not both a Control and an ITextEditor are ignored. The editor's navigation mode comes
        /// from the edit context.
        /// </summary>
        internal virtual void HandleEditorKey(FrameworkElement e, EditTriggerContext editCellParams)
        {
            var textEditor = e as ITextEditor;
            var c = e as Control;
            if (textEditor != null && c != null)
            {
                textEditor.ProcessNavigationKeys = editCellParams.ProcessNavigationKeys;
                var caretPosition = editCellParams.EditCaretPosition;
                // Positions other than End and SelectAll are resolved by the trigger. A mouse
                // click or no key stores the mouse and touch args on the editor and requests a new
                // arrange pass. A double click or typed text selects all, and any other trigger
                // puts the caret at the end.
                if (caretPosition != EditCaretPosition.End && caretPosition != EditCaretPosition.SelectAll)
                {
                    #region Default, MouseLocation
                    if (editCellParams.KeyDown == CellButtonActions.None || editCellParams.KeyDown == CellButtonActions.MouseClick)
                    {
                        textEditor.MouseEventArgs = editCellParams.CellMouseEventArgs;
                        textEditor.TouchEventArgs = editCellParams.CellTouchEventArgs;
                        c.InvalidateArrange();
                        return;
                    }
                    else if (editCellParams.KeyDown == CellButtonActions.MouseDoubleClick 
                        || editCellParams.KeyDown == CellButtonActions.NonNavigateText 
                        || editCellParams.KeyDown == CellButtonActions.AnyKeydown)
                    {
                        caretPosition = EditCaretPosition.SelectAll;
                    }
                    else
                    {
                        caretPosition = EditCaretPosition.End;
                    }
                    #endregion
                }

                if (caretPosition == EditCaretPosition.End)
                {
                    #region Default, MouseLocation, End
                    // Typed text is appended unless IsReadOnlyInternal is true; null and false
                    // both allow it. Read-only editors keep their text and caret untouched.
                    if (editCellParams.KeyDown == CellButtonActions.NonNavigateText && !String.IsNullOrEmpty(editCellParams.KeyDownText))
                    {
                        if (this.IsReadOnlyInternal != true)
                        {
                            SetEditTextAtCaret(e, editCellParams.KeyDownText, EditCaretPosition.End);
                        }
                        return;
                    }
                    else
                    {
                        SelectEditorText(e, false);
                        return;
                    }
                    #endregion
                }
                else
                {
                    #region SelectAll
                    // Typed text replaces the whole text unless read-only; in that case nothing is
                    // selected. Any other trigger selects all.
                    if (editCellParams.KeyDown == CellButtonActions.NonNavigateText)
                    {
                        if (this.IsReadOnlyInternal != true)
                        {
                            SetEditTextAtCaret(e, editCellParams.KeyDownText, EditCaretPosition.SelectAll);
                        }
                    }
                    else
                    {
                        SelectEditorText(e, true);
                    }
                    return;
                    #endregion
                }
            }
        }

        /// <summary>
        /// Update all properties who affects the rendering of the instance.
        /// </summary>
        public virtual void UpdateProperties()
        {
            // Notifies ValueChanged listeners with empty args so they re-read the properties.
            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns the appropriate string representation for the specified value.
        /// </summary>
        /// <param name="value">
        /// The value from which to obtain a string representation.
        /// </param>
        /// <param name="foreground">
        /// The foreground color to use per the specified value.
        /// </param>
        /// <returns>
        /// The specified value converted to a string. For example, an integer value such as
        /// -234 would be converted to the string "($234)" if this cell type represented a 
        /// currency value suitable for the current System.Globalization.CultureInfo.
        /// </returns>
        protected internal virtual string ValueToText(object value, out System.Windows.Media.Brush foreground)
        {
            // Default conversion uses ToString, gives empty text for null and no special
            // foreground.
            foreground = null;
            return ((value != null) ? value.ToString() : string.Empty);
        }

        /// <summary>
        /// Returns a value and an indication of its validity for the specified text.
        /// </summary>
        /// <param name="text">
        /// The text from which to obtain a value.
        /// </param>
        /// <param name="textIsValid">
        /// true if the text can be parsed into a corresponding value; otherwise false. For 
        /// example, a string value such as "($234)" would be valid for a cell type representing
        /// a currency value suitable for the current System.Globalization.CultureInfo.
        /// </param>
        /// <returns>
        /// The specified string value converted to the corresponding value. For example, if
        /// this cell type represented a currency value suitable for the current System.Globalization.CultureInfo,
        /// the string "($234)" would be converted to the integer value -234.
        /// </returns>
        protected internal virtual object TextToValue(string text, out bool textIsValid)
        {
            // The base type accepts no text: it reports invalid and returns null.
            textIsValid = false;
            return null;
        }

        internal event System.EventHandler ValueChanged;

        internal virtual void RaiseValueChanged(EventArgs e)
        {
            if (ValueChanged != null)
                this.ValueChanged(this, e);
        }

        internal virtual void ApplyCursor(FrameworkElement fe, Cursor cursor)
        {
            return;
        }

        /// <summary>
        /// Backgrounds are painted by the workbook's UniversalCellType for every built-in type.
        /// </summary>
        public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            return UniversalCellType.FromWorkbook(paintingContext.Workbook)
                .PaintBackground(paintingContext, row, column, cellData);
        }

        #region KeyStrokeCommands
        /// <summary>
        /// Shared command that never runs: CanExecute is false and Execute does nothing.
        /// </summary>
        internal class NoOpCellTypeCommand : ICellTypeCommand
        {
            public static NoOpCellTypeCommand Instance { get; } = new NoOpCellTypeCommand();
            private NoOpCellTypeCommand()
            {
            }
            public bool CanExecute(CellTypeCommandParameter parameter)
            {
                return false;
            }

            public void Execute(CellTypeCommandParameter parameter)
            {
            }
        }

        /// <summary>
        /// While the input element's drop-down is open, the key maps to the no-op command instead
        /// of the base handling.
        /// </summary>
        protected override ICellTypeCommand ProcessReversedKey(System.Windows.Input.KeyEventArgs e, IInputElement inputElement)
        {
            var dropDownElement = inputElement as IAllowDropDownElement;

            if (dropDownElement != null && dropDownElement.IsDropDownOpened)
            {
                return NoOpCellTypeCommand.Instance;
            }
            return base.ProcessReversedKey(e, inputElement);
        }
        #endregion

        /// <summary>
        /// Returns null unless a subclass supplies an edit element.
        /// </summary>
        protected virtual global::System.Windows.FrameworkElement GenerateEditElement() => default!;
    }
}
