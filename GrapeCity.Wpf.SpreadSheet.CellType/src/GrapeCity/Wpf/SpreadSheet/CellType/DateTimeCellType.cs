/*
 * Provides a spreadsheet cell type for date and time values. It paints cells with a non-editing
 * display element, edits them with a field-based date editor, formats values through IFormatter,
 * and reads and writes its settings as XML. Settings live in a name-keyed store read through
 * GetValue and written through SetValue. The two static maps link those names to editor dependency
 * properties, which ApplyDisplayStyle, ApplyEditStyle and the pooled preview element copy across.
 * Each element filled here gets its own CloneFieldSet copy of the field layout. A value is
 * formatted by assigning it to a pooled DateTimeEditElement and reading back its display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using DayOfWeek = GrapeCity.Wpf.SpreadSheet.CellType.Editors.DayOfWeek;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public class DateTimeCellType : FieldsEditorBaseCellType, IFormatter
    {
        #region _Mapping

        /// <summary>
        /// Fills the name-to-dependency-property maps once per process. commonPropertyMap is
        /// applied to the preview, display and edit elements; editPropertyMap only to display and
        /// edit elements. Dictionary.Add throws on a repeated key, so a name may appear only once
        /// in each map. The same name may still appear in both maps, as PromptChar and MaxDate do.
        /// C# runs the static field initializers below before this body, so both dictionaries
        /// already exist here.
        /// </summary>
        static DateTimeCellType()
        {
            commonPropertyMap.Add("PromptChar", GcDateTime.PromptCharProperty);
            commonPropertyMap.Add(nameof(ShowLiterals), GcDateTime.ShowLiteralsProperty);
            commonPropertyMap.Add(nameof(MaxDate), GcDateTime.MaxDateProperty);
            commonPropertyMap.Add(nameof(MinDate), GcDateTime.MinDateProperty);
            commonPropertyMap.Add(nameof(WatermarkDisplayEmptyEra), GcDateTime.WatermarkDisplayEmptyEraProperty);
            commonPropertyMap.Add(nameof(WatermarkEmptyEra), GcDateTime.WatermarkEmptyEraProperty);
            commonPropertyMap.Add(nameof(WatermarkDisplayEmptyEraForeground), GcDateTime.WatermarkDisplayEmptyEraForegroundProperty);
            commonPropertyMap.Add(nameof(WatermarkEmptyEraForeground), GcDateTime.WatermarkEmptyEraForegroundProperty);

            // IsReadOnly is in the common map, so the read-only state is applied to the preview,
            // display and edit elements alike.
            commonPropertyMap.Add("IsReadOnly", EditBase.IsReadOnlyProperty);

            // Settings that only matter while interacting go in editPropertyMap: recommended
            // value, calendar options, spinning, drop-down, tab and highlight behaviour. The
            // pooled preview element never receives this map.
            editPropertyMap.Add(nameof(RecommendedValue), GcDateTime.RecommendedValueProperty);
            editPropertyMap.Add(nameof(ShowRecommendedValue), GcDateTime.ShowRecommendedValueProperty);
            editPropertyMap.Add(nameof(FirstDayOfWeek), GcDateTime.FirstDayOfWeekProperty);
            editPropertyMap.Add(nameof(IsTodayHighlighted), GcDateTime.IsTodayHighlightedProperty);

            editPropertyMap.Add(nameof(PromptChar), GcDateTime.PromptCharProperty);
            editPropertyMap.Add(nameof(ShowLiterals), GcDateTime.ShowLiteralsProperty);
            editPropertyMap.Add(nameof(MaxDate), GcDateTime.MaxDateProperty);
            editPropertyMap.Add(nameof(MinDate), GcDateTime.MinDateProperty);
            editPropertyMap.Add(nameof(SpinIncrementValue), GcDateTime.SpinIncrementValueProperty);
            editPropertyMap.Add(nameof(SpinMode), GcDateTime.SpinModeProperty);
            editPropertyMap.Add(nameof(AllowDropDownOpen), GcDateTime.AllowDropDownOpenProperty);
            editPropertyMap.Add(nameof(AutoOpenDropDown), GcDateTime.AutoOpenDropDownProperty);
            editPropertyMap.Add(nameof(DropDownCalendarStyle), GcDateTime.DropDownCalendarStyleProperty);
            editPropertyMap.Add(nameof(DropDownWindowStyle), GcDateTime.DropDownWindowStyleProperty);
            editPropertyMap.Add(nameof(FieldsEditMode), GcDateTime.FieldsEditModeProperty);
            editPropertyMap.Add(nameof(WatermarkEmptyEra), GcDateTime.WatermarkEmptyEraProperty);
            editPropertyMap.Add(nameof(WatermarkEmptyEraForeground), GcDateTime.WatermarkEmptyEraForegroundProperty);
            editPropertyMap.Add(nameof(TabAction), GcDateTime.TabActionProperty);
            editPropertyMap.Add(nameof(ExitOnLastChar), GcDateTime.ExitOnLastCharProperty);
            editPropertyMap.Add(nameof(HighlightText), GcDateTime.HighlightTextProperty);

        }

        /// <summary>
        /// Name-to-property pairs applied to every element kind this class fills, including the
        /// pooled element used for formatting.
        /// </summary>
        private static Dictionary<string, DependencyProperty> commonPropertyMap = new Dictionary<string, DependencyProperty>();

        /// <summary>
        /// Name-to-property pairs applied only to display elements and editors, never to the
        /// preview element.
        /// </summary>
        private static Dictionary<string, DependencyProperty> editPropertyMap = new Dictionary<string, DependencyProperty>();

        #endregion

        #region constructor

        /// <summary>
        /// Copy constructor used by Clone. After the base copy, BlackoutDates is replaced by a new
        /// collection built from the source's ranges, so the clone and the source hold separate
        /// collection objects.
        /// </summary>
        private protected DateTimeCellType(DateTimeCellType copyFrom) : base(copyFrom)
        {
            SetValue(nameof(BlackoutDates), new BlackoutDatesCollection(copyFrom.BlackoutDates));
        }

        /// <summary>
        /// A new cell type starts with a year/month/day field layout and a blackout collection not
        /// tied to any calendar. BlackoutDates has no setter, so these two constructors are the
        /// only places its instance is assigned.
        /// </summary>
        public DateTimeCellType()
        {
            FieldSet = new DateFieldSet("yyyy/MM/dd");
            SetValue(nameof(BlackoutDates), new BlackoutDatesCollection((GcDropDownCalendar)null));
        }

        #endregion

        #region _Prop

        /// <summary>
        /// Each property reads through GetValue with a default, so an unset property reports its
        /// default without storing it; Export uses HasValue to tell the two apart. Enum setters
        /// call PropertyValidator.ValidateEnum before SetValue, so a value it rejects is never
        /// stored.
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue("FirstDayOfWeek", DayOfWeek.NotSet); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(DayOfWeek), value, "FirstDayOfWeek");
                SetValue("FirstDayOfWeek", value);
            }
        }

        public bool IsTodayHighlighted
        {
            get { return (bool)GetValue("IsTodayHighlighted", true); }
            set { SetValue("IsTodayHighlighted", value); }
        }


        /// <summary>
        /// -1 means no default field. calculateLengthUpToSpecificField then falls back to input
        /// field 0, and HandleEditorKey changes a mouse-location caret only when this value is 0 or
        /// more. ValidateMinimum is called with -1 as the floor.
        /// </summary>
        public int DefaultActiveFieldIndex
        {
            get { return (int)GetValue("DefaultActiveFieldIndex", -1); }
            set
            {
                PropertyValidator.ValidateMinimum(value, -1, "DefaultActiveFieldIndex");
                SetValue("DefaultActiveFieldIndex", value);
            }
        }

        /// <summary>
        /// Drives selection. All selects everything when editing starts and clears the editor
        /// before typed text goes in. Field selects the default field. None behaves like Field when
        /// text is typed at an End caret.
        /// </summary>
        public HighlightText HighlightText
        {
            get { return (HighlightText)GetValue("HighlightText", HighlightText.None); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(HighlightText), value, "HighlightText");
                SetValue("HighlightText", value);
            }
        }

        public char PromptChar
        {
            get { return (char)GetValue("PromptChar", '_'); }
            set { SetValue("PromptChar", value); }
        }

        public ShowLiterals ShowLiterals
        {
            get { return (ShowLiterals)GetValue("ShowLiterals", ShowLiterals.Always); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(ShowLiterals), value, "ShowLiterals");
                SetValue("ShowLiterals", value);
            }
        }

        /// <summary>
        /// Passed to the editor through editPropertyMap; this class does not read it anywhere else.
        /// </summary>
        public bool ExitOnLastChar
        {
            get { return (bool)GetValue("ExitOnLastChar", false); }
            set { SetValue("ExitOnLastChar", value); }
        }

        /// <summary>
        /// TabAction.Field makes ProcessReversedKey return a no-op command for Tab.
        /// </summary>
        public TabAction TabAction
        {
            get { return (TabAction)GetValue("TabAction", TabAction.Control); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(TabAction), value, "TabAction");
                SetValue("TabAction", value);
            }
        }

        /// <summary>
        /// With no stored value, the getter returns DateTime.Now at the moment of each read, so two
        /// reads can differ. Export writes nothing for it while it is unset.
        /// </summary>
        public DateTime RecommendedValue
        {
            get { return (DateTime)GetValue("RecommendedValue", DateTime.Now); }
            set { SetValue("RecommendedValue", value); }
        }

        /// <summary>
        /// Besides being mapped to the editor, it is read by SelectEditorText when HighlightText is
        /// not Field. LeftSide puts the caret at the default field's start; any other value puts it
        /// at that field's end.
        /// </summary>
        public FieldsEditMode FieldsEditMode
        {
            get { return (FieldsEditMode)GetValue("FieldsEditMode", FieldsEditMode.LeftSide); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(FieldsEditMode), value, "FieldsEditMode");
                SetValue("FieldsEditMode", value);
            }
        }

        /// <summary>
        /// Mapped to the editor. ProcessReversedKey reads the editor's copy of it when deciding how
        /// to treat Ctrl+Enter.
        /// </summary>
        public bool ShowRecommendedValue
        {
            get { return (bool)GetValue("ShowRecommendedValue", false); }
            set { SetValue("ShowRecommendedValue", value); }
        }

        /// <summary>
        /// The defaults cover the whole DateTime range, so an unset limit restricts nothing.
        /// </summary>
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue("MaxDate", DateTime.MaxValue); }
            set { SetValue("MaxDate", value); }
        }

        public DateTime MinDate
        {
            get { return (DateTime)GetValue("MinDate", DateTime.MinValue); }
            set { SetValue("MinDate", value); }
        }

        /// <summary>
        /// Unset means TimeSpan.Zero. Export writes the value as a tick count and Import reads it
        /// back with TimeSpan.FromTicks.
        /// </summary>
        public TimeSpan SpinIncrementValue
        {
            get { return (TimeSpan)GetValue("SpinIncrementValue", TimeSpan.Zero); }
            set { SetValue("SpinIncrementValue", value); }
        }

        public DateSpinMode SpinMode
        {
            get { return (DateSpinMode)GetValue("SpinMode", DateSpinMode.Field); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(DateSpinMode), value, "SpinMode");
                SetValue("SpinMode", value);
            }
        }

        /// <summary>
        /// At cell level, HandleEditorKey only ever switches the editor's drop-down on with this
        /// value. The display element always gets false in ApplyDisplayStyle.
        /// </summary>
        public bool AllowDropDownOpen
        {
            get { return (bool)GetValue("AllowDropDownOpen", true); }
            set { SetValue("AllowDropDownOpen", value); }
        }

        /// <summary>
        /// Opens the editor's drop-down as soon as editing starts, and only when AllowDropDownOpen
        /// is also true.
        /// </summary>
        public bool AutoOpenDropDown
        {
            get { return (bool)GetValue("AutoOpenDropDown", false); }
            set { SetValue("AutoOpenDropDown", value); }
        }

        /// <summary>
        /// The button styles are not in either map. ApplyDisplayStyle, HandleEditorKey and
        /// GetPreferredSize's callers assign them directly.
        /// </summary>
        public Style DropDownButtonStyle
        {
            get { return (Style)GetValue("DropDownButtonStyle", null); }
            set { SetValue("DropDownButtonStyle", value); }
        }

        public Style DropDownCalendarStyle
        {
            get { return (Style)GetValue("DropDownCalendarStyle", null); }
            set { SetValue("DropDownCalendarStyle", value); }
        }


        public Style DropDownWindowStyle
        {
            get { return (Style)GetValue("DropDownWindowStyle", null); }
            set { SetValue("DropDownWindowStyle", value); }
        }
        
        public Style SpinButtonStyle
        {
            get { return (Style)GetValue("SpinButtonStyle", null); }
            set { SetValue("SpinButtonStyle", value); }
        }
        
        /// <summary>
        /// The new text is first assigned to a throwaway DateTimeEditElement that carries clones of
        /// the current field sets. If that assignment throws, SetValue is never reached and the
        /// stored value stays as it was. The check uses the field sets present at that moment, so
        /// setting this before FieldSet or DisplayFieldSet tests it against the earlier layout.
        /// </summary>
        public string WatermarkDisplayEmptyEra
        {
            get { return (string)GetValue("WatermarkDisplayEmptyEra", string.Empty); }
            set
            {
                DateTimeEditElement preview = new DateTimeEditElement();
                preview.FieldSet = CloneFieldSet(FieldSet);
                preview.DisplayFieldSet = CloneDisplayFieldSet(DisplayFieldSet);
                preview.WatermarkDisplayEmptyEra = value;
                SetValue("WatermarkDisplayEmptyEra", value);
            }
        }

        public Brush WatermarkDisplayEmptyEraForeground
        {
            get { return (Brush)GetValue("WatermarkDisplayEmptyEraForeground", null); }
            set { SetValue("WatermarkDisplayEmptyEraForeground", value); }
        }

        /// <summary>
        /// Same check-then-store sequence as WatermarkDisplayEmptyEra, but through the throwaway
        /// element's WatermarkEmptyEra setter.
        /// </summary>
        public string WatermarkEmptyEra
        {
            get { return (string)GetValue("WatermarkEmptyEra", string.Empty); }
            set
            {
                DateTimeEditElement preview = new DateTimeEditElement();
                preview.FieldSet = CloneFieldSet(FieldSet);
                preview.DisplayFieldSet = CloneDisplayFieldSet(DisplayFieldSet);
                preview.WatermarkEmptyEra = value;
                SetValue("WatermarkEmptyEra", value);
            }
        }

        public Brush WatermarkEmptyEraForeground
        {
            get { return (Brush)GetValue("WatermarkEmptyEraForeground", null); }
            set { SetValue("WatermarkEmptyEraForeground", value); }
        }

        /// <summary>
        /// ToButtonVisibility converts this for each element kind, passing false for display
        /// elements and true for the editor. GetPreferredSize counts a button's size only when the
        /// value is AlwaysShow.
        /// </summary>
        public CellButtonVisibility DropDownButtonVisibility
        {
            get { return (CellButtonVisibility)GetValue("DropDownButtonVisibility", CellButtonVisibility.AlwaysShow); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(CellButtonVisibility), value, "DropDownButtonVisibility");
                SetValue("DropDownButtonVisibility", value);
            }
        }

        public CellButtonVisibility SpinButtonVisibility
        {
            get { return (CellButtonVisibility)GetValue("SpinButtonVisibility", CellButtonVisibility.NotShow); }
            set
            {
                PropertyValidator.ValidateEnum(typeof(CellButtonVisibility), value, "SpinButtonVisibility");
                SetValue("SpinButtonVisibility", value);
            }
        }

        /// <summary>
        /// The IME settings are in neither map. ApplyEditStyle sets them on the editor through
        /// InputMethod attached properties.
        /// </summary>
        public InputMethodState ImeState
        {
            get { return (InputMethodState)GetValue("ImeState", InputMethodState.DoNotCare); }
            set { SetValue("ImeState", value); }
        }

        public ImeConversionModeValues ImeConversionMode
        {
            get { return (ImeConversionModeValues)GetValue("ImeConversionMode", ImeConversionModeValues.DoNotCare); }
            set { SetValue("ImeConversionMode", value); }
        }

        public bool IsInputMethodEnabled
        {
            get { return (bool)GetValue("IsInputMethodEnabled", true); }
            set { SetValue("IsInputMethodEnabled", value); }
        }

        public InputScope InputScope
        {
            get { return (InputScope)GetValue("InputScope", null); }
            set { SetValue("InputScope", value); }
        }

        public ImeSentenceModeValues ImeSentenceMode
        {
            get { return (ImeSentenceModeValues)GetValue("ImeSentenceMode", ImeSentenceModeValues.DoNotCare); }
            set { SetValue("ImeSentenceMode", value); }
        }

        /// <summary>
        /// Get-only. The instance is fixed by the constructors and its contents change in place:
        /// Import fills it, and ApplyBlackoutDates copies from it into the editor.
        /// </summary>
        public BlackoutDatesCollection BlackoutDates
        {
            get { return (BlackoutDatesCollection)GetValue("BlackoutDates", null); }
        }

        /// <summary>
        /// Stored layout of input and literal fields. Every element assignment in this class passes
        /// a CloneFieldSet copy rather than this instance.
        /// </summary>
        public DateFieldSet FieldSet
        {
            get { return (DateFieldSet)GetValue("FieldSet", null); }
            set { SetValue("FieldSet", value); }
        }

        /// <summary>
        /// Within this class, a clone of it goes only to the pooled preview element and to the
        /// throwaway elements in the watermark setters; the display element gets FieldSet instead.
        /// </summary>
        public DateDisplayFieldSet DisplayFieldSet
        {
            get { return (DateDisplayFieldSet)GetValue("DisplayFieldSet", null); }
            set { SetValue("DisplayFieldSet", value); }
        }

        #endregion

        #region _apply

        /// <summary>
        /// Loads the current settings into the pooled preview element before the event is raised,
        /// so formatting done by handlers sees them.
        /// </summary>
        internal override void RaiseValueChanged(EventArgs e)
        {
            ReleaseElement();
            base.RaiseValueChanged(e);
        }

        /// <summary>
        /// Pool for the element used only to turn values into display text; previewHandle holds the
        /// item currently borrowed from it.
        /// </summary>
        private ElementFactory<DateTimeEditElement> previewFactory = null;
        private ElementHandle<DateTimeEditElement> previewHandle = null;

        /// <summary>
        /// Returns the pooled formatting element and creates the factory on first use. With no
        /// handle, or a handle no longer in use, a new item is taken and ReleaseElement configures
        /// it. A handle still in use is returned as is, keeping the settings last loaded into it.
        /// </summary>
        private DateTimeEditElement GetDateTimeElement()
        {
            if (previewFactory == null)
            {
                previewFactory = ElementFactory2.Create<DateTimeEditElement>();
            }
            if (previewHandle == null || !previewHandle.IsInUse)
            {
                previewHandle = previewFactory.GetItem();
                ReleaseElement();
            }

            return previewHandle.Value;
        }

        /// <summary>
        /// Loads the current settings into the held preview element, which stays borrowed: cloned
        /// field sets, then the common property map, then the watermark bindings are cleared. Does
        /// nothing when no item is held or the held item is no longer in use.
        /// </summary>
        private void ReleaseElement()
        {
            if (previewHandle != null && previewHandle.IsInUse)
            {
                var element = previewHandle.Value;
                element.FieldSet = CloneFieldSet(this.FieldSet);
                element.DisplayFieldSet = CloneDisplayFieldSet(this.DisplayFieldSet);
                ApplyDependencyProperties(commonPropertyMap, element);
                ClearWatermarkBindings(element);
            }
        }


        /// <summary>
        /// Formats by assignment: the value goes through ToNullableDateTime into the preview
        /// element and its DisplayText is returned. A value that does not convert becomes null and
        /// shows as the element's empty text. The brush is looked up only when useCustomForeground
        /// is true; otherwise it comes back null.
        /// </summary>
        internal override string FormatValue(object value, bool useCustomForeground, out Brush brush)
        {
            DateTimeEditElement preview = GetDateTimeElement();
            preview.Value = ToNullableDateTime(value);
            brush = useCustomForeground ? GetCustomForeground(preview) : null;
            return preview.DisplayText;
        }

        /// <summary>
        /// Prepares a display element with a FieldSet clone and both maps. The button visibilities,
        /// styles and AllowDropDownOpen set here land on DateTimeDisplayElement's own plain
        /// properties, which OnApplyTemplate reads. Elements of another type skip all of this but
        /// still reach the base call.
        /// </summary>
        internal override void ApplyDisplayStyle(FrameworkElement display)
        {
            DateTimeDisplayElement setter = display as DateTimeDisplayElement;
            if (setter != null)
            {
                setter.FieldSet = CloneFieldSet(this.FieldSet);
                ApplyDependencyProperties(commonPropertyMap, setter);
                ApplyDependencyProperties(editPropertyMap, setter);
                setter.SpinButtonVisibility = EditBaseCellType.ToButtonVisibility(SpinButtonVisibility, false);
                setter.DropDownButtonVisibility = EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, false);
                setter.SpinButtonStyle = SpinButtonStyle;
                setter.DropDownButtonStyle = DropDownButtonStyle;
                setter.AllowDropDownOpen = false;
            }
            base.ApplyDisplayStyle(display);
        }

        /// <summary>
        /// Prepares the editor with a FieldSet clone, both maps and the blackout dates. The IME
        /// attached properties are set on whatever element is passed, even one that is not a
        /// DateTimeCellEditor.
        /// </summary>
        internal override void ApplyEditStyle(FrameworkElement edit)
        {
            DateTimeCellEditor control = edit as DateTimeCellEditor;
            if (control != null)
            {
                control.FieldSet = CloneFieldSet(this.FieldSet);
                ApplyDependencyProperties(commonPropertyMap, control);
                ApplyDependencyProperties(editPropertyMap, control);
                ApplyBlackoutDates(control);
            }
            InputMethod.SetPreferredImeState(edit, ImeState);
            InputMethod.SetInputScope(edit, InputScope);
            InputMethod.SetIsInputMethodEnabled(edit, IsInputMethodEnabled);
            InputMethod.SetPreferredImeConversionMode(edit, ImeConversionMode);
            InputMethod.SetPreferredImeSentenceMode(edit, ImeSentenceMode);
            base.ApplyEditStyle(edit);
        }
        
        /// <summary>
        /// Copies the cell's blackout ranges into the editor only when they differ. It compares the
        /// counts first, then Start and End pairwise in order. Example: cell [a–b, c–d] against
        /// editor [a–b, c–e] differs at index 1 End, so the editor list is cleared and both cell
        /// ranges are added back in order. Matching lists are left untouched.
        /// </summary>
        private void ApplyBlackoutDates(DateTimeCellEditor control)
        {
            var editBlackoutDates = control.BlackoutDates;
            var cellBlackoutDates = this.BlackoutDates;
            bool equals = true;
            if (null == editBlackoutDates || editBlackoutDates.Count != cellBlackoutDates.Count)
            {
                equals = false;
            }
            // The loop runs only while the lists still match, so after a count mismatch it never
            // indexes either list.
            for (int index = 0; equals && index < editBlackoutDates.Count; index++)
            {
                if (editBlackoutDates[index].Start != cellBlackoutDates[index].Start)
                {
                    equals = false;
                    break;
                }
                if (editBlackoutDates[index].End != cellBlackoutDates[index].End)
                {
                    equals = false;
                    break;
                }
            }
            if (!equals)
            {
                editBlackoutDates.Clear();
                for (int index = 0; index < cellBlackoutDates.Count; index++)
                {
                    editBlackoutDates.Add(cellBlackoutDates[index]);
                }
            }
        }

        /// <summary>
        /// Writes the starting value into an editor. A value that ToNullableDateTime cannot turn
        /// into a date clears the text instead of setting Value. AttachEvents is called after the
        /// value is written, so this write happens before the handlers it attaches are in place.
        /// </summary>
        protected internal override void SetEditValue(FrameworkElement editElement, object value)
        {
            GcDateTime edit = editElement as GcDateTime;
            var dateTime = ToNullableDateTime(value);
            if (!dateTime.HasValue)
            {
                edit.Text = null;
            }
            else
            {
                edit.Value = dateTime;
            }
            edit.AttachEvents();
        }

        /// <summary>
        /// A new display element on each call; size measuring uses the pooled one from
        /// GetPooledDisplayElement instead.
        /// </summary>
        protected override FrameworkElement GenerateDisplayElement()
        {
            return new DateTimeDisplayElement();
        }

        protected override FrameworkElement GenerateEditElement()
        {
            return new DateTimeCellEditor();
        }


        /// <summary>
        /// Configures a new editor for the way editing began. The caret preference is settled
        /// first: HighlightText.All forces select-all, and a set DefaultActiveFieldIndex turns a
        /// mouse-location caret into End, which SetEditTextAtCaret treats as replacing the default
        /// field. Then come the style and base handling, the field drop-down flags, the editor
        /// drop-down, the highlight mode, and last any button action that started the edit.
        /// </summary>
        internal override void HandleEditorKey(FrameworkElement element, EditTriggerContext triggerContext)
        {
            if (this.HighlightText == Editors.HighlightText.All)
            {
                triggerContext.PreferredCaretPosition = EditCaretPosition.SelectAll;
            }

            if (DefaultActiveFieldIndex >= 0 && triggerContext.PreferredCaretPosition == EditCaretPosition.MouseLocation)
            {
                triggerContext.PreferredCaretPosition = EditCaretPosition.End;
            }

            element.Style = this.EditElementStyle;
            base.HandleEditorKey(element, triggerContext);

            // FocusedDate follows the current value. defField captures the editor's active field
            // at this point, and it decides which field's drop-down may open automatically below.
            DateTimeCellEditor edit = element as DateTimeCellEditor;
            edit.FocusedDate = edit.Value;
            var defField = edit.ActiveField;
            edit.SpinButtonVisibility = EditBaseCellType.ToButtonVisibility(SpinButtonVisibility, true);
            edit.DropDownButtonVisibility = EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, true);
            edit.SpinButtonStyle = SpinButtonStyle;
            edit.DropDownButtonStyle = DropDownButtonStyle;

            // Field drop-down flags are copied only when both field sets have the same number of
            // fields, matched by position. Example: with Year, literal and Month in both, index 2
            // pairs the two month fields. If that month field is the active one and has both
            // AllowDropDownOpen and AutoOpenDropDown true, its drop-down opens now.
            if (this.FieldSet.Fields.Count == edit.FieldSet.Fields.Count)
            {
                for (int i = 0; i < this.FieldSet.Fields.Count; i++)
                {
                    var editField = edit.FieldSet.Fields[i] as DateMonthField;
                    var thisField = this.FieldSet.Fields[i] as DateMonthField;

                    var editEraField = edit.FieldSet.Fields[i] as DateEraField;
                    var thisEraField = this.FieldSet.Fields[i] as DateEraField;
                    if (editField != null && thisField != null)
                    {
                        editField.AllowDropDownOpen = thisField.AllowDropDownOpen;
                        if (editField == defField)
                        {
                            if (editField.AllowDropDownOpen && editField.AutoOpenDropDown)
                            {
                                editField.IsDropDownOpen = true;
                            }
                        }
                    }
                    if (editEraField != null && thisEraField != null)
                    {
                        editEraField.AllowDropDownOpen = thisEraField.AllowDropDownOpen;
                        if (editEraField == defField)
                        {
                            if (editEraField.AllowDropDownOpen && editEraField.AutoOpenDropDown)
                            {
                                editEraField.IsDropDownOpen = true;
                            }
                        }
                    }

                }
            }


            // The editor-level drop-down is only switched on here, never off. The editor opens at
            // once when AutoOpenDropDown is also set.
            if (AllowDropDownOpen)
            {
                edit.AllowDropDownOpen = true;
                if (AutoOpenDropDown)
                {
                    edit.ReleaseMouseAndOpen();
                }
            }

            edit.HighlightMode = HighlightText;

            // An edit started by the drop-down button calls ReleaseMouseAndOpen whatever the
            // AllowDropDownOpen check above decided. One started by the spin button spins one step
            // in the direction RetriveEditCommand recorded.
            if (triggerContext.TriggerCommandType == CellButtonActions.DropDownButtonClick)
            {
                edit.ReleaseMouseAndOpen();
            }

            if (triggerContext.TriggerCommandType == CellButtonActions.SpinButtonClick)
            {
                if (triggerContext.IsSpinUp)
                {
                    ((IAllowSpinElement)edit).SpinUp();
                }
                else
                {
                    ((IAllowSpinElement)edit).SpinDown();
                }
            }
        }

        /// <summary>
        /// Puts typed text into the editor according to the highlight mode. In Field or None mode
        /// with an End caret, the default input field is selected by its offset and length and
        /// replaced by the text. Otherwise, All mode or a SelectAll caret clears the editor first,
        /// and the text goes in at the current selection. Any exception is swallowed, leaving the
        /// editor in whatever state it had reached.
        /// </summary>
        internal override void SetEditTextAtCaret(FrameworkElement editing, string text, EditCaretPosition position)
        {
            try
            {
                GcDateTime edit = editing as GcDateTime;
                int text1Len;
                int text2Len;
                calculateLengthUpToSpecificField(edit, out text1Len, out text2Len);
                // 'highlight field' mode.
                if (this.HighlightText == Editors.HighlightText.Field || this.HighlightText == Editors.HighlightText.None)
                {
                    if (position == EditCaretPosition.End)
                    {
                        edit.Select(text1Len, text2Len);
                        edit.SelectedText = text;
                        return;
                    }
                }

                if (this.HighlightText == Editors.HighlightText.All || position == EditCaretPosition.SelectAll)
                {
                    edit.Clear();
                }

                edit.SelectedText = text;
            }
            catch
            { }
        }

        /// <summary>
        /// Finds the default input field's start offset (text1Len) and text length (text2Len) among
        /// the editor's fields. Each pass first adds the previous field's length, literals
        /// included, and only input fields advance idx. Example: "yyyy/MM/dd" with field texts of
        /// length 4,1,2,1,2 and DefaultActiveFieldIndex 1. The passes give offsets 0, 4, 5; at pass
        /// 2 the month is input field 1, so the result is (5, 2).
        /// </summary>
        private void calculateLengthUpToSpecificField(GcDateTime edit, out int text1Len, out int text2Len)
        {
            text1Len = 0;
            text2Len = 0;
            // -1, meaning no default, falls back to the first input field.
            int defInputFieldIndex = this.DefaultActiveFieldIndex >= 0 ? this.DefaultActiveFieldIndex : 0;
            // Guarded by the cell's own FieldSet but iterates the editor's. With a null or empty
            // cell FieldSet, both outputs stay 0.
            if (this.FieldSet != null && this.FieldSet.Fields.Count > 0)
            {
                var idx = -1;
                var prevTextLen = 0;
                // When the index is past the last input field, the loop ends without a match.
                // text2Len then stays 0, and text1Len is the total minus the last field's length,
                // since that length is never added. In the example above, index 5 yields (8, 0).
                for (int i = 0; i < edit.FieldSet.Fields.Count; i++)
                {
                    text1Len += prevTextLen;
                    var field = edit.FieldSet.Fields[i];
                    if (field is DateInputField)
                    {
                        idx++;
                    }
                    if (idx == defInputFieldIndex)
                    {
                        text2Len = field.Text.Length;
                        break;
                    }
                    prevTextLen = field.Text.Length;
                }
            }
        }

        /// <summary>
        /// Sets the initial selection. The first time, every mode except Field selects all.
        /// Otherwise, Field mode selects the default field, and the other modes put a caret at the
        /// field's start for LeftSide editing or at its end for other edit modes. Example with
        /// offsets (5, 2): Field selects 5–7, LeftSide puts the caret at 5, and other edit modes
        /// put it at 7.
        /// </summary>
        internal override void SelectEditorText(FrameworkElement element, bool isFirstTime)
        {
            GcDateTime edit = element as GcDateTime;
            if (isFirstTime && this.HighlightText != Editors.HighlightText.Field)
            {
                edit.SelectAll();
            }
            else
            {
                int text1Len;
                int text2Len;
                calculateLengthUpToSpecificField(edit, out text1Len, out text2Len);
                if (this.HighlightText == Editors.HighlightText.Field) // 'highlight field' mode.
                {
                    edit.Select(text1Len, text2Len);
                }
                else
                {
                    if (this.FieldsEditMode == FieldsEditMode.LeftSide)
                    {
                        edit.Select(text1Len, 0);
                    }
                    else
                    {
                        edit.Select(text1Len + text2Len, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Deep copy of a field set, field by field in order; null in gives null out. An
        /// unsupported field type makes CloneField throw, so the whole copy fails.
        /// </summary>
        internal static DateFieldSet CloneFieldSet(DateFieldSet fieldSet)
        {
            if (fieldSet == null)
            {
                return null;
            }

            DateFieldSet newFieldSet = new DateFieldSet();
            for (int i = 0; i < fieldSet.Fields.Count; i++)
            {
                var newField = CloneField(fieldSet.Fields[i]);
                newFieldSet.Fields.Add(newField);
            }
            return newFieldSet;
        }

        /// <summary>
        /// Literal fields copy only their text. Input fields are built by CloneInputField and then
        /// get the PromptChar and SpinIncrement values shared by all input fields. Any other
        /// DateField type throws a plain Exception.
        /// </summary>
        internal static DateField CloneField(DateField field)
        {
            if (field is DateLiteralField)
            {
                var newCopyLiteralField = new DateLiteralField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyLiteralField, DateLiteralField.TextProperty);
                return newCopyLiteralField;
            }
            else if (field is DateInputField)
            {
                var inputField = CloneInputField(field);
                BuiltinCellTypeBase.CopyDependencyValue(field, inputField, DateInputField.PromptCharProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, inputField, DateInputField.SpinIncrementProperty);
                return inputField;
            }
            throw new Exception();
        }

        /// <summary>
        /// Creates the matching concrete input field and copies the dependency values that type
        /// carries; the day, era-year, minute and second branches copy none here. Checks run in the
        /// order shown and the first match wins. An unknown type throws.
        /// </summary>
        internal static DateInputField CloneInputField(DateField field)
        {
            if (field is DateAmPmField)
            {
                var newCopyInputField = new DateAmPmField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmField.AMDesignatorProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmField.PatternProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmField.PMDesignatorProperty);
                return newCopyInputField;
            }
            else if (field is DateDayField)
            {
                var newCopyInputField = new DateDayField();
                return newCopyInputField;
            }
            else if (field is DateEraField)
            {
                var newCopyInputField = new DateEraField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateEraField.PatternProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateEraField.AutoOpenDropDownProperty);
                return newCopyInputField;
            }
            else if (field is DateEraYearField)
            {
                var newCopyInputField = new DateEraYearField();
                return newCopyInputField;
            }
            else if (field is DateHourField)
            {
                var newCopyInputField = new DateHourField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateHourField.MidnightAs24Property);
                return newCopyInputField;
            }
            else if (field is DateMinuteField)
            {
                var newCopyInputField = new DateMinuteField();
                return newCopyInputField;
            }
            else if (field is DateMonthField)
            {
                var newCopyInputField = new DateMonthField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateMonthField.PatternProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateMonthField.AutoOpenDropDownProperty);
                return newCopyInputField;
            }
            else if (field is DateSecondField)
            {
                var newCopyInputField = new DateSecondField();
                return newCopyInputField;
            }
            else if (field is DateShortHourField)
            {
                var newCopyInputField = new DateShortHourField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateShortHourField.Hour12ModeProperty);
                return newCopyInputField;
            }
            else if (field is DateYearField)
            {
                var newCopyInputField = new DateYearField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateYearField.YearDigitProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateYearField.TwoDigitYearMaxProperty);
                return newCopyInputField;
            }

            throw new Exception();
        }

        /// <summary>
        /// Same deep copy as CloneFieldSet, for display fields; null stays null.
        /// </summary>
        internal static DateDisplayFieldSet CloneDisplayFieldSet(DateDisplayFieldSet dispFieldSet)
        {
            if (dispFieldSet == null)
            {
                return null;
            }

            DateDisplayFieldSet dispNewFieldSet = new DateDisplayFieldSet();
            for (int i = 0; i < dispFieldSet.DisplayFields.Count; i++)
            {
                var newDispField = CloneDisplayField(dispFieldSet.DisplayFields[i]);
                dispNewFieldSet.DisplayFields.Add(newDispField);
            }
            return dispNewFieldSet;
        }

        /// <summary>
        /// Literal display fields keep their text. Input display fields are cloned by type and then
        /// get PromptChar. Any other type throws.
        /// </summary>
        internal static DateDisplayField CloneDisplayField(DateDisplayField field)
        {
            if (field is DateLiteralDisplayField)
            {
                var newDispField = new DateLiteralDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newDispField, DateLiteralDisplayField.TextProperty);
                return newDispField;
            }
            else if (field is DateInputDisplayField)
            {
                var inputDispField = CloneInputDisplayField(field);
                BuiltinCellTypeBase.CopyDependencyValue(field, inputDispField, DateInputDisplayField.PromptCharProperty);
                return inputDispField;
            }
            throw new Exception();
        }

        /// <summary>
        /// One branch per display field type, copying that type's pattern, leading-zero and mode
        /// values. DateADDisplayField copies nothing beyond the PromptChar that CloneDisplayField
        /// adds. An unknown type throws.
        /// </summary>
        internal static DateInputDisplayField CloneInputDisplayField(DateDisplayField field)
        {
            if (field is DateAmPmDisplayField)
            {
                var newCopyInputField = new DateAmPmDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmDisplayField.AMDesignatorProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmDisplayField.PatternProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateAmPmDisplayField.PMDesignatorProperty);
                return newCopyInputField;
            }
            else if (field is DateDayDisplayField)
            {
                var newCopyInputField = new DateDayDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateDayDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateEraDisplayField)
            {
                var newCopyInputField = new DateEraDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateEraDisplayField.PatternProperty);
                return newCopyInputField;
            }
            else if (field is DateEraYearDisplayField)
            {
                var newCopyInputField = new DateEraYearDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateEraYearDisplayField.ShowLeadingZeroProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateEraYearDisplayField.ShowTraditionalFirstYearProperty);
                return newCopyInputField;
            }
            else if (field is DateHourDisplayField)
            {
                var newCopyInputField = new DateHourDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateHourDisplayField.MidnightAs24Property);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateHourDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateMinuteDisplayField)
            {
                var newCopyInputField = new DateMinuteDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateMinuteDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateMonthDisplayField)
            {
                var newCopyInputField = new DateMonthDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateMonthDisplayField.PatternProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateMonthDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateSecondDisplayField)
            {
                var newCopyInputField = new DateSecondDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateSecondDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateShortHourDisplayField)
            {
                var newCopyInputField = new DateShortHourDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateShortHourDisplayField.Hour12ModeProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateShortHourDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateYearDisplayField)
            {
                var newCopyInputField = new DateYearDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateYearDisplayField.YearDigitProperty);
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateYearDisplayField.ShowLeadingZeroProperty);
                return newCopyInputField;
            }
            else if (field is DateADDisplayField)
            {
                var newCopyInputField = new DateADDisplayField();
                return newCopyInputField;
            }
            else if (field is DateSystemFormatDisplayField)
            {
                var newCopyInputField = new DateSystemFormatDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateSystemFormatDisplayField.PatternProperty);
                return newCopyInputField;
            }
            else if (field is DateWeekdayDisplayField)
            {
                var newCopyInputField = new DateWeekdayDisplayField();
                BuiltinCellTypeBase.CopyDependencyValue(field, newCopyInputField, DateWeekdayDisplayField.PatternProperty);
                return newCopyInputField;
            }
            throw new Exception();
        }

        /// <summary>
        /// Turns a cell value into a date, returning null instead of throwing. A DateTime passes
        /// through and null gives null. Strings use DateTime.TryParse with the current culture. int
        /// and double go through DateTimeParser and count only if it yields a DateTime. Other
        /// IConvertible values use Convert.ChangeType with the current culture. Example: a bool is
        /// IConvertible, ChangeType throws InvalidCastException, and the catch returns null.
        /// </summary>
        internal static DateTime? ToNullableDateTime(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            try
            {
                if (object.Equals(value, null))
                {
                    return null;
                }
                else if (value is string)
                {
                    DateTime dt;
                    if (DateTime.TryParse((string)value, out dt))
                    {
                        return dt;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (value is double || value is int)
                {
                    DateTimeParser parser = new DateTimeParser();
                    var dt = parser.ParseDate(value);
                    if (dt is DateTime)
                    {
                        return (DateTime)dt;
                    }
                }
                else if (value is IConvertible)
                {
                    return (DateTime)Convert.ChangeType(value, typeof(DateTime), CultureInfo.CurrentCulture);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone gets its own blackout collection.
        /// </summary>
        protected override ICellType Clone()
        {
            return new DateTimeCellType(this);
        }

        internal class DateTimeDisplayElement : GcDateTime, IBackgroundHoverSupport
        {
            /// <summary>
            /// Must be assigned before the template is applied, because OnApplyTemplate places it
            /// as the presenter's content.
            /// </summary>
            internal TextBlock displayTextBlock;

            internal Panel spinButtonPanel;

            internal ToggleButton dropDownToggle;

            internal FieldsPresenter fieldsPresenter;

            internal override bool IsHoverEnabled => false;

            public DateTimeDisplayElement()
            {
                this.BorderThickness = new Thickness(0);
            }

            internal override InputContainer GetInputContainer()
            {
                return null;
            }

            /// <summary>
            /// Looks up template parts by name: the presenter named by FieldsPresenterName,
            /// "SpinButtonPanel" and "DropDownButton". Each button is Visible only for
            /// ButtonVisibility.ShowAlways and Collapsed for every other value, so the choice is
            /// fixed when the template is applied. GetPreferredSize sets the visibility again
            /// directly when measuring.
            /// </summary>
            public override void OnApplyTemplate()
            {
                base.OnApplyTemplate();

                this.fieldsPresenter = this.GetTemplateChild(FieldsPresenterName) as FieldsPresenter;
                this.fieldsPresenter.Margin = new Thickness(3, 1, 3, 1);
                this.fieldsPresenter.Content = this.displayTextBlock;

                this.spinButtonPanel = this.GetTemplateChild("SpinButtonPanel") as Panel;
                if (this.SpinButtonVisibility == ButtonVisibility.ShowAlways)
                {
                    this.spinButtonPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spinButtonPanel.Visibility = Visibility.Collapsed;
                }
                this.dropDownToggle = this.GetTemplateChild("DropDownButton") as ToggleButton;
                if (this.DropDownButtonVisibility == ButtonVisibility.ShowAlways)
                {
                    this.dropDownToggle.Visibility = Visibility.Visible;
                }
                else
                {
                    this.dropDownToggle.Visibility = Visibility.Collapsed;
                }
            }
            #region IBackgroundHoverSupport

            /// <summary>
            /// Assigned through the interface. OnMouseMove calls it when the pointer is over one of
            /// this element's buttons, so it must be set before that happens.
            /// </summary>
            private IBackgroundHoverManager hoverManager = null;

            IBackgroundHoverManager IBackgroundHoverSupport.HoverManager { get { return hoverManager; }
                set {
                    hoverManager = value;
                }
            }

            /// <summary>
            /// Highlight and Clear do nothing here; highlighting goes through the manager from
            /// OnMouseMove.
            /// </summary>
            void IBackgroundHoverSupport.Highlight()
            {
            }

            void IBackgroundHoverSupport.Clear()
            {
            }

            /// <summary>
            /// Hit-tests the mouse position and walks up from the hit visual to find a drop-down or
            /// spin button. When that button belongs to this element, the manager highlights this
            /// element and the event is marked handled. The drop-down check comes first, so a spin
            /// button is looked for only when no drop-down button is found.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                HitTestResult result = VisualTreeHelper.HitTest(this, e.GetPosition(this));
                var dropDownBtn = TreeHelper.FindVisualParrent<DropDownButton>(result.VisualHit);
                if (dropDownBtn != null)
                {
                    if (TreeHelper.IsBelongTo(this, dropDownBtn))
                    {
                        this.hoverManager.Highlight(this);
                        e.Handled = true;
                    }
                }
                else
                {
                    var spinBtn = TreeHelper.FindVisualParrent<SpinButton>(result.VisualHit);
                    if (spinBtn != null)

                    {
                        if (TreeHelper.IsBelongTo(this, spinBtn))
                        {
                            this.hoverManager.Highlight(this);
                            e.Handled = true;
                        }
                    }
                }
            }
            #endregion

            public global::System.Windows.Style SpinButtonStyle { get; set; }
            public global::System.Windows.Style DropDownButtonStyle { get; set; }
            public bool AllowDropDownOpen { get; set; }
            internal string FieldsPresenterName { get; set; }
            public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility SpinButtonVisibility { get; set; }
            public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility DropDownButtonVisibility { get; set; }
        }

        /// <summary>
        /// Pool holding the display element that is reused for size measurement.
        /// </summary>
        private ElementFactory<DateTimeDisplayElement> displayFactory;
        private ElementHandle<DateTimeDisplayElement> displayHandle;

        /// <summary>
        /// Unlike GetDateTimeElement, a newly taken item is not configured here; GetPreferredSize
        /// applies the display style itself on each call.
        /// </summary>
        private DateTimeDisplayElement GetPooledDisplayElement()
        {
            if (displayFactory == null)
            {
                displayFactory = ElementFactory2.Create<DateTimeDisplayElement>();
            }
            if (displayHandle == null || !displayHandle.IsInUse)
            {
                displayHandle = displayFactory.GetItem();
            }

            return displayHandle.Value;

        }

        /// <summary>
        /// Width and height share GetPreferredSize, and the other dimension is passed in as the
        /// fixed constraint.
        /// </summary>
        protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
        {
            return GetPreferredSize(true, paintingContext, cellValue, ref cellFormat, height);
        }

        protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
        {
            return GetPreferredSize(false, paintingContext, cellValue, ref cellFormat, width);
        }

        /// <summary>
        /// Measures the pooled display element for a cell value. For width, it adds the ceiling of
        /// the text presenter's width and of each always-shown button's width. For height, it adds
        /// the text height, then takes the maximum with each button's height. Example for width:
        /// text 60.2, spin 16.5 and drop-down 18 add 61, 17 and 18 to the starting value. When the
        /// font was scaled for zoom, the total is divided by ZoomScale before the final ceiling.
        /// </summary>
        private int GetPreferredSize(bool isWidth, PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double length)
        {
            var scaled = EditBaseCellType.ScaleFontSize(paintingContext, ref cellFormat);
            var cellData = CellData.Create(cellValue, cellFormat);
            DateTimeDisplayElement content = GetPooledDisplayElement();
            this.ApplyDisplayStyle(content);

            Style style = EditBaseCellType.CreateCellStyle(false, DisplayElementStyle, cellData, paintingContext, TextAlignment.Right);
            content.Style = style;
            // Only the first time: the element gets a CellBorder parent and its TextBlock, and
            // ApplyTemplate is called explicitly so the presenter and button fields are filled.
            // Later calls find a parent and reuse them.
            if (content.Parent == null)
            {
                CellBorder border = new CellBorder(paintingContext.HoverCellBackground);

                border.Child = content;
                TextBlock display = new TextBlock();
                display.IsHitTestVisible = false;
                display.Focusable = false;
                display.Background = Brushes.Transparent;
                content.displayTextBlock = display;
                content.ApplyTemplate();
            }
            content.DropDownButtonVisibility = EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, false);
            content.SpinButtonVisibility = EditBaseCellType.ToButtonVisibility(SpinButtonVisibility, false);

            double result = BuiltinCellTypeBase.FormatVersion;
            // The measured dimension is unbounded; the other is held at length.
            var sizeLimit = isWidth ? new Size(double.PositiveInfinity, length) : new Size(length, double.PositiveInfinity);

            //+ size of text
            {
                var textBlock = content.displayTextBlock;
                textBlock.Style = style;
                Brush brush;
                // The text comes from ValueToText, as in PaintContent; the brush is not needed for
                // measuring.
                textBlock.Text = this.ValueToText(cellData.Value, out brush);
                var fieldsPresenter = content.fieldsPresenter;
                fieldsPresenter.Measure(sizeLimit);
                result += Math.Ceiling(isWidth
                    ? fieldsPresenter.DesiredSize.Width
                    : fieldsPresenter.DesiredSize.Height);
            }
            // Buttons count only for AlwaysShow. They are made Visible before Measure because a
            // Collapsed WPF element measures as zero.
            if (content.spinButtonPanel != null && this.SpinButtonVisibility == CellButtonVisibility.AlwaysShow)
            {
                content.spinButtonPanel.Visibility = Visibility.Visible;
                content.spinButtonPanel.Measure(sizeLimit);
                if (isWidth)
                {
                    result += Math.Ceiling(content.spinButtonPanel.DesiredSize.Width);
                }
                else
                {
                    // Button heights are not rounded up here; the final ceiling covers them.
                    result = Math.Max(result, content.spinButtonPanel.DesiredSize.Height);
                }
            }
            if (content.dropDownToggle != null && this.DropDownButtonVisibility == CellButtonVisibility.AlwaysShow)
            {
                content.dropDownToggle.Visibility = Visibility.Visible;
                content.dropDownToggle.Measure(sizeLimit);
                if (isWidth)
                {
                    result += Math.Ceiling(content.dropDownToggle.DesiredSize.Width);
                }
                else
                {
                    result = Math.Max(result, content.dropDownToggle.DesiredSize.Height);
                }
            }

            if (scaled)
            {
                result /= paintingContext.ZoomScale;
            }

            return (int)Math.Ceiling(result);
        }

        /// <summary>
        /// Background painting is handed to the workbook's universal cell type.
        /// </summary>
        public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            return UniversalCellType.FromWorkbook(paintingContext.Workbook).PaintBackground(paintingContext, row, column, cellData, true);
        }

        /// <summary>
        /// Builds a new painted cell: a CellBorder around a new display element whose template will
        /// show a TextBlock of the formatted value. The same cell style goes on the border, the
        /// display element and the text. A brush returned by ValueToText overrides the text
        /// foreground. displayTextBlock is assigned before returning, so it exists when the
        /// template is applied.
        /// </summary>
        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            CellBorder border = new CellBorder(paintingContext.HoverCellBackground);
            DateTimeDisplayElement disp = this.CreateDisplayElement() as DateTimeDisplayElement;
            TextBlock content = new TextBlock();
            
            content.IsHitTestVisible = false;
            content.Focusable = false;
            Brush brush;
            content.Text = this.ValueToText(cellData.Value, out brush);
            if (brush != null)
            {
                content.Foreground = brush;
            }

            content.TextTrimming = this.TextTrimming;
            var style = EditBaseCellType.CreateCellStyle(false, this.DisplayElementStyle, cellData, paintingContext, TextAlignment.Right);
            border.Style = style;
            disp.Style = style;
            content.Style = style;
            content.Background = Brushes.Transparent;

            border.Child = disp;
            disp.displayTextBlock = content;
            return border;
        }

        /// <summary>
        /// Turns the event that started editing into an edit command. A mouse event inside a spin
        /// button gives a spin command whose flag is true for the button in grid row 0. Inside a
        /// drop-down button it gives a drop-down click. A double click or more gives a
        /// left-mouse-down command with the caret at the mouse. Keyboard events, other events and
        /// single clicks elsewhere give the default command.
        /// </summary>
        private EditTriggerContext RetriveEditCommand(EventArgs triggerArgs)
        {
            MouseEventArgs mouseArgs = triggerArgs as MouseEventArgs;
            if (mouseArgs != null)
            {
                FrameworkElement originalElement = mouseArgs.OriginalSource as FrameworkElement;
                SpinButton spin = TreeHelper.FindVisualParrent<SpinButton>(originalElement);
                if (spin != null)
                {
                    return EditTriggerContext.FromSpinButtonControl((int)spin.GetValue(Grid.RowProperty) == 0);
                }
                DropDownButton ddButton = TreeHelper.FindVisualParrent<DropDownButton>(originalElement);
                if (ddButton != null)
                {
                    return EditTriggerContext.FromDropDownButtonClick();
                }

                var mouseButtonEventArgs = mouseArgs as MouseButtonEventArgs;
                if (mouseButtonEventArgs != null)
                {
                    if (mouseButtonEventArgs.ClickCount >= 2)
                    {
                        var ret = EditTriggerContext.FromLeftMouseDown(mouseButtonEventArgs);
                        ret.PreferredCaretPosition = EditCaretPosition.MouseLocation;
                        return ret;
                    }
                }
            }

            return EditTriggerContext.CreateDefault();
        }

        /// <summary>
        /// Creates and primes the editor for a cell. Backspace or typed text starts from an empty
        /// value, unless the cell type is read-only, in which case the cell value is loaded anyway.
        /// The command from RetriveEditCommand is run through HandleEditorKey. Then the cell style
        /// replaces the style HandleEditorKey set, and text decorations found in that style are
        /// copied onto the editor.
        /// </summary>
        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData paintingData, EventArgs triggerArgs)
        {
            bool useCellValue = true;
            var keyArgs = triggerArgs as KeyEventArgs;
            if (keyArgs != null)
            {
                if (keyArgs.Key == Key.Back)
                {
                    useCellValue = false;
                }
            }

            if (triggerArgs is TextCompositionEventArgs)
            {
                useCellValue = false;
            }
            var editControl = this.CreateEditElement() as DateTimeCellEditor;
            if (this.IsReadOnly || useCellValue)
            {
                this.SetEditValue(editControl, paintingData.Value);
            }
            else
            {
                this.SetEditValue(editControl, null);
            }
            EditTriggerContext commandContext = this.RetriveEditCommand(triggerArgs);
            // Every edit started here lets the editor handle navigation keys.
            commandContext.NavigationKeys = ProcessNavigationKeys.Editor;

            this.HandleEditorKey(editControl, commandContext);

            var elementStyle = EditBaseCellType.CreateCellStyle(true, this.EditElementStyle, paintingData, paintingContext, TextAlignment.Right);
            editControl.Style = elementStyle;

            // Setters are scanned by value type, so any setter whose value is a
            // TextDecorationCollection is applied, whatever property it targets.
            if (EditBaseCellType.HasSetter(elementStyle, Inline.TextDecorationsProperty))
            {
                foreach (var setter in elementStyle.Setters.OfType<Setter>())
                {
                    if (setter.Value is TextDecorationCollection)
                    {
                        editControl.SetValue(Inline.TextDecorationsProperty, (TextDecorationCollection)setter.Value);
                    }
                }
            }

            return editControl;
        }

        /// <summary>
        /// An editor with no date returns EditingData.Empty rather than a value.
        /// </summary>
        public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            var dateTime = ((GcDateTime)editor).Value;
            if (dateTime.HasValue)
            {
                return EditingData.FromValue(dateTime.Value);
            }
            return EditingData.Empty;
        }

        /// <summary>
        /// Only a DateTimeCellEditor takes the text directly; any other control is passed to the
        /// base.
        /// </summary>
        public override bool SetEditingText(FrameworkElement editingControl, string text)
        {
            var edit = editingControl as DateTimeCellEditor;
            if (edit != null)
            {
                edit.Text = text;
                return true;
            }
            return base.SetEditingText(editingControl, text);
        }


        #region IFormatter

        /// <summary>
        /// IFormatter view of this cell type: always the current culture, one section, and a format
        /// code that FormatCodeBuilder builds from these settings.
        /// </summary>
        CultureInfo IFormatter.Culture
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        string IFormatter.FormatCode
        {
            get
            {
                return FormatCodeBuilder.DateFormatString(this);
            }
        }

        int IFormatter.SectionCount
        {
            get { return 1; }
        }

        bool IFormatter.IsExportCustomizable()
        {
            return false;
        }

        FormatResult IFormatter.Format(DateTime value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        /// <summary>
        /// All Format overloads land here. Formatting reuses FormatValue without the custom
        /// foreground, so the text comes from the preview element. The options are not consulted,
        /// and the result is always DisplayValueStyle.General with no color.
        /// </summary>
        private FormatResult FormatInternal(object value, FormatOptions options)
        {
            Brush foreground;
            var text = this.FormatValue(value, false, out foreground);
            return FormatResult.Create(text, DisplayValueStyle.General, FormatColorEnum.None);
        }

        bool IFormatter.IsGeneral()
        {
            return false;
        }

        bool IFormatter.IsFormattedWithDBNum()
        {
            return false;
        }

        /// <summary>
        /// The remaining answers are constants for a date format: yes for date and date-time
        /// formats; no for time, number, currency, percentage, fraction, scientific and grouping.
        /// </summary>
        bool IFormatter.IsDateGeneral()
        {
            return true;
        }

        bool IFormatter.ContainsDateFormat()
        {
            return true;
        }

        bool IFormatter.ContainsPercentage(int sectionIndex)
        {
            return false;
        }

        bool IFormatter.ContainsDateTimeFormat()
        {
            return true;
        }

        bool IFormatter.ContainsTimeFormat()
        {
            return false;
        }

        bool IFormatter.ContainsCurrencyFormat(int sectionIndex)
        {
            return false;
        }

        bool IFormatter.ContainsNumberFormat(int sectionIndex)
        {
            return false;
        }

        bool IFormatter.ContainsScientificFormat(int sectionIndex)
        {
            return false;
        }

        int IFormatter.GetDecimalPartLength(int sectionIndex)
        {
            return 0;
        }

        object IFormatter.ParseText(string value)
        {
            return null;
        }

        bool IFormatter.ContainsGroupSeparator(int sectionIndex)
        {
            return false;
        }

        bool IFormatter.ContainsFraction()
        {
            return false;
        }

        bool IFormatter.IsFormattedColorForNegativeValues()
        {
            return false;
        }

        /// <summary>
        /// Every double counts as formatted as numeric, and no value counts as formatted as text.
        /// </summary>
        bool IFormatter.IsFormattedAsNumeric(double value)
        {
            return true;
        }

        bool IFormatter.IsFormattedAsText(double value)
        {
            return false;
        }

        bool IFormatter.IsFormattedAsText(object value)
        {
            return false;
        }

        bool IFormatter.IsFormattedWithParenthesesForPositiveValues()
        {
            return false;
        }

        FormatResult IFormatter.Format(TimeSpan value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        FormatResult IFormatter.Format(double value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        FormatResult IFormatter.Format(string value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        FormatResult IFormatter.Format(bool value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        FormatResult IFormatter.Format(object value, FormatOptions options)
        {
            return this.FormatInternal(value, options);
        }

        bool IFormatter.Parse(string value, NumberFormatConvertMode convertMode)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// The cell type is its own formatter, whatever culture is asked for.
        /// </summary>
        protected override IFormatter GetFormatter(CultureInfo culture)
        {
            return this;
        }

        /// <summary>
        /// Builds the number format from the same code string that IFormatter.FormatCode returns.
        /// </summary>
        protected override NumberFormat ToNumberFormat()
        {
            var str = FormatCodeBuilder.DateFormatString(this);
            var numberFormat = new NumberFormat(str);
            return numberFormat;
        }

        protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
        {
            return false;
        }

        protected override Guid UniqueKey
        {
            get { return BuiltinCellTypeBase.DateTimeCellTypeId; }
        }

        /// <summary>
        /// This cell type is always written out on export.
        /// </summary>
        protected override bool IsRequiredExport()
        {
            return true;
        }

        /// <summary>
        /// Reads the settings written by Export. IsEmptyElement is captured before moving to the
        /// attributes, because on an attribute node it no longer describes the element. Each
        /// attribute goes through its property setter, so the setters' validation and checks apply.
        /// Unknown names go to the base. Child elements are then read until the loop meets an end
        /// element.
        /// </summary>
        protected override void Import(XmlReader reader, ImportContext context)
        {
            var isEmpty = reader.IsEmptyElement;

            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    var name = reader.Name;
                    switch (name)
                    {
                        case "AllowDropDownOpen":
                            this.AllowDropDownOpen = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "AutoOpenDropDown":
                            this.AutoOpenDropDown = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "DefaultActiveFieldIndex":
                            this.DefaultActiveFieldIndex = int.Parse(reader.Value);
                            break;
                        case "DropDownButtonVisibility":
                            // Enums are stored as their integer values and cast back here, then
                            // pass through the property setter.
                            this.DropDownButtonVisibility = (CellButtonVisibility)int.Parse(reader.Value);
                            break;
                        case "ExitOnLastChar":
                            this.ExitOnLastChar = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "FieldsEditMode":
                            this.FieldsEditMode = (FieldsEditMode)int.Parse(reader.Value);
                            break;
                        case "FirstDayOfWeek":
                            this.FirstDayOfWeek = (DayOfWeek)int.Parse(reader.Value);
                            break;
                        case "HighlightText":
                            this.HighlightText = (HighlightText)int.Parse(reader.Value);
                            break;
                        case "ImeConversionMode":
                            this.ImeConversionMode = (ImeConversionModeValues)int.Parse(reader.Value);
                            break;
                        case "ImeSentenceMode":
                            this.ImeSentenceMode = (ImeSentenceModeValues)int.Parse(reader.Value);
                            break;
                        case "ImeState":
                            this.ImeState = (InputMethodState)int.Parse(reader.Value);
                            break;
                        case "IsInputMethodEnabled":
                            this.IsInputMethodEnabled = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "IsTodayHighlighted":
                            this.IsTodayHighlighted = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "MaxDate":
                            // Dates use DateTime.FromBinary, the inverse of the ToBinary written
                            // by Export, which keeps the DateTime Kind.
                            this.MaxDate = DateTime.FromBinary(long.Parse(reader.Value));
                            break;
                        case "MinDate":
                            this.MinDate = DateTime.FromBinary(long.Parse(reader.Value));
                            break;
                        case "PromptChar":
                            // Only the first character of the attribute value is used.
                            this.PromptChar = reader.Value[0];
                            break;
                        case "RecommendedValue":
                            this.RecommendedValue = DateTime.FromBinary(long.Parse(reader.Value));
                            break;
                        case "ShowLiterals":
                            this.ShowLiterals = (ShowLiterals)int.Parse(reader.Value);
                            break;
                        case "ShowRecommendedValue":
                            this.ShowRecommendedValue = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "SpinButtonVisibility":
                            this.SpinButtonVisibility = (CellButtonVisibility)int.Parse(reader.Value);
                            break;
                        case "SpinIncrementValue":
                            this.SpinIncrementValue = TimeSpan.FromTicks(long.Parse(reader.Value));
                            break;
                        case "SpinMode":
                            this.SpinMode = (DateSpinMode)int.Parse(reader.Value);
                            break;
                        case "TabAction":
                            this.TabAction = (TabAction)int.Parse(reader.Value);
                            break;
                        case "WatermarkDisplayEmptyEra":
                            // Goes through the watermark setter, so it is checked against the
                            // field sets already in place at this point.
                            this.WatermarkDisplayEmptyEra = reader.Value;
                            break;

                        case "WatermarkEmptyEra":
                            this.WatermarkEmptyEra = reader.Value;
                            break;

                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }

            if (!isEmpty)
            {
                // Stops at the first EndElement node this loop meets; the CellContentSerializer
                // readers handle the inside of each child element.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "BlackoutDates":
                                // Blackout ranges are read into the existing collection rather
                                // than a new one.
                                CellContentSerializer.ReadBlackoutDates(reader, this.BlackoutDates);
                                break;
                            case "DisplayFieldSet":

                                // Each field set is replaced by a new empty one before it is
                                // filled, so the constructor's default layout does not mix with
                                // the imported fields.
                                this.DisplayFieldSet = new DateDisplayFieldSet();
                                CellContentSerializer.ReadDisplayFieldSet(reader, this.DisplayFieldSet);
                                break;
                            case "FieldSet":
                                this.FieldSet = new DateFieldSet();
                                CellContentSerializer.ReadFieldSet(reader, this.FieldSet);
                                break;
                            case "InputScope":
                                this.InputScope = CellContentSerializer.ReadInputScope(reader);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a dtc element: base attributes first, then each setting that HasValue reports as
        /// stored, so unset defaults are left out. Booleans are written as "1"/"0", enums as
        /// integers, dates through ToBinary and SpinIncrementValue as ticks, all in the invariant
        /// culture. Child elements follow for non-empty blackout dates, field sets that are stored
        /// and have a field collection, and a stored InputScope.
        /// </summary>
        protected override void Export(XmlWriter writer, ExportContext context)
        {
            writer.WriteStartElement("dtc");

            //Writes base properties
            base.WriteXmlAttributes(writer);


            if (HasValue("AllowDropDownOpen"))
            {
                writer.WriteAttributeString("AllowDropDownOpen", AllowDropDownOpen ? "1" : "0");
            }
            if (HasValue("AutoOpenDropDown"))
            {
                writer.WriteAttributeString("AutoOpenDropDown", AutoOpenDropDown ? "1" : "0");
            }
            if (HasValue("DefaultActiveFieldIndex"))
            {
                writer.WriteAttributeString("DefaultActiveFieldIndex", DefaultActiveFieldIndex.ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("DropDownButtonVisibility"))
            {
                writer.WriteAttributeString("DropDownButtonVisibility", ((int)this.DropDownButtonVisibility).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ExitOnLastChar"))
            {
                writer.WriteAttributeString("ExitOnLastChar", ExitOnLastChar ? "1" : "0");
            }
            if (HasValue("FieldsEditMode"))
            {
                writer.WriteAttributeString("FieldsEditMode", ((int)this.FieldsEditMode).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("FirstDayOfWeek"))
            {
                writer.WriteAttributeString("FirstDayOfWeek", ((int)FirstDayOfWeek).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("HighlightText"))
            {
                writer.WriteAttributeString("HighlightText", ((int)HighlightText).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ImeConversionMode"))
            {
                writer.WriteAttributeString("ImeConversionMode", ((int)this.ImeConversionMode).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ImeSentenceMode"))
            {
                writer.WriteAttributeString("ImeSentenceMode", ((int)this.ImeSentenceMode).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ImeState"))
            {
                writer.WriteAttributeString("ImeState", ((int)ImeState).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("IsInputMethodEnabled"))
            {
                writer.WriteAttributeString("IsInputMethodEnabled", IsInputMethodEnabled ? "1" : "0");
            }
            if (HasValue("IsTodayHighlighted"))
            {
                writer.WriteAttributeString("IsTodayHighlighted", IsTodayHighlighted ? "1" : "0");
            }
            if (HasValue("MaxDate"))
            {
                writer.WriteAttributeString("MaxDate", MaxDate.ToBinary().ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("MinDate"))
            {
                writer.WriteAttributeString("MinDate", MinDate.ToBinary().ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("PromptChar"))
            {
                writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("RecommendedValue"))
            {
                writer.WriteAttributeString("RecommendedValue", RecommendedValue.ToBinary().ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ShowLiterals"))
            {
                writer.WriteAttributeString("ShowLiterals", ((int)ShowLiterals).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("ShowRecommendedValue"))
            {
                writer.WriteAttributeString("ShowRecommendedValue", ShowRecommendedValue ? "1" : "0");
            }
            if (HasValue("SpinButtonVisibility"))
            {
                writer.WriteAttributeString("SpinButtonVisibility", ((int)this.SpinButtonVisibility).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("SpinIncrementValue"))
            {
                writer.WriteAttributeString("SpinIncrementValue", SpinIncrementValue.Ticks.ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("SpinMode"))
            {
                writer.WriteAttributeString("SpinMode", ((int)SpinMode).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("TabAction"))
            {
                writer.WriteAttributeString("TabAction", ((int)TabAction).ToString(CultureInfo.InvariantCulture));
            }
            if (HasValue("WatermarkDisplayEmptyEra"))
            {
                writer.WriteAttributeString("WatermarkDisplayEmptyEra", WatermarkDisplayEmptyEra);
            }

            if (HasValue("WatermarkEmptyEra"))
            {
                writer.WriteAttributeString("WatermarkEmptyEra", WatermarkEmptyEra);
            }


            // Blackout dates are checked by count rather than HasValue, since the constructors
            // always store a collection.
            if (this.BlackoutDates.Count > 0)
            {
                CellContentSerializer.WriteBlackoutDates(writer, this.BlackoutDates, "BlackoutDates");
            }
            if (HasValue("DisplayFieldSet") && this.DisplayFieldSet.HasFieldCollection)
            {
                CellContentSerializer.WriteDisplayFieldSet(writer, this.DisplayFieldSet, "DisplayFieldSet");
            }
            if (HasValue("FieldSet") && this.FieldSet.HasFieldCollection)
            {
                CellContentSerializer.WriteFieldSet(writer, this.FieldSet, "FieldSet");
            }
            if (HasValue("InputScope"))
            {
                CellContentSerializer.WriteInputScope(writer, this.InputScope, "InputScope");
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Decides what certain keys do while editing. It returns NoOpCellTypeCommand for Tab when
        /// TabAction is Field, for Ctrl+Enter when the editor shows a recommended value, and for
        /// any key while one of the editor's fields has its drop-down open. All other cases go to
        /// the base.
        /// </summary>
        protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
        {
            if (e.Key == Key.Tab)
            {
                if (this.TabAction == TabAction.Field)
                {
                    return BuiltinCellTypeBase.NoOpCellTypeCommand.Instance;
                }
            }
            var edit = inputElement as DateTimeCellEditor;
            if (edit != null)
            {
                // Keyboard.Modifiers reads the current keyboard state, not a snapshot taken with
                // the event.
                if (edit.ShowRecommendedValue && e.Key == Key.Enter && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    return BuiltinCellTypeBase.NoOpCellTypeCommand.Instance;
                }
                if (edit.FieldSet != null && edit.FieldSet.Fields != null)
                {
                    for (int i = 0; i < edit.FieldSet.Fields.Count; i++)
                    {
                        var field = edit.FieldSet.Fields[i] as IDropDown;
                        if (field != null && field.IsDropDownOpen)
                        {
                            return BuiltinCellTypeBase.NoOpCellTypeCommand.Instance;
                        }
                    }
                }
            }

            return base.ProcessReversedKey(e, inputElement);
        }

        /// <summary>
        /// Text that ToNullableDateTime turns into a date becomes a DateTime. For other text it
        /// returns null and the base parser decides, for example with text that DateTime.TryParse
        /// cannot read.
        /// </summary>
        public override object Parse(string s)
        {
            var time = DateTimeCellType.ToNullableDateTime(s);
            if (time != null)
            {
                return time.Value;
            }
            return base.Parse(s);
        }
        #endregion
    }
}
