/*
 * Runs a keyboard- and button-driven calculator as a WPF control and keeps its nullable decimal
 * Value in step with a lazily created CalculatorEngine. Every key or button press ends up as
 * ProcessCommand with a CalculatorOperation parameter. OnProcessExecuted hands that operation to
 * the engine, and m_UpdateData then copies the engine's error flag, memory flag, display text and
 * parsed number into read-only dependency properties and into Value. A Value set from outside goes
 * the other way, through CoerceValue and OnValuePropertyChanged into the engine. The m_IsSetting
 * flag separates those outside writes from the ones m_UpdateData makes itself. Key presses also
 * show the matching template CalculatorButtons as pressed until key up or loss of focus.
 */
using GrapeCity.Common;
using GrapeCity.Spreadsheet.Util;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Wpf.Controls.Input;
using GrapeCity.Wpf.SpreadSheet.Editing;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using Media = System.Windows.Media;
using GrapeCity.Windows.Core;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// The StyleTypedProperty attributes tell designers which element type each style property
    /// targets. The TemplateVisualState attributes name the states ChangeVisualState moves between:
    /// Disabled or Normal from IsEnabled, and HasErrors or Empty from HasError.
    /// </summary>
    [DesignTimeVisible(false)]
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    [StyleTypedProperty(Property = "EditButtonStyle", StyleTargetType = typeof(CalculatorButton))]
    [StyleTypedProperty(Property = "ErrorMessageStyle", StyleTargetType = typeof(TextBlock))]
    [StyleTypedProperty(Property = "HistoryStyle", StyleTargetType = typeof(TextBlock))]
    [StyleTypedProperty(Property = "MathButtonStyle", StyleTargetType = typeof(CalculatorButton))]
    [StyleTypedProperty(Property = "MemoryButtonStyle", StyleTargetType = typeof(CalculatorButton))]
    [StyleTypedProperty(Property = "MemoryStatusStyle", StyleTargetType = typeof(TextBlock))]
    [StyleTypedProperty(Property = "NumericButtonStyle", StyleTargetType = typeof(CalculatorButton))]
    [StyleTypedProperty(Property = "OutputStyle", StyleTargetType = typeof(TextBlock))]
    [StyleTypedProperty(Property = "ResetButtonStyle", StyleTargetType = typeof(CalculatorButton))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "HasErrors", GroupName = "CalculationStates")]
    [TemplateVisualState(Name = "Empty", GroupName = "CalculationStates")]
    public class GcDropDownCalculator : ControlBase
    {
        /// <summary>
        /// Backing field for m_Calculator, which creates the engine on first read. Code inside the
        /// class goes through that property so the engine always exists.
        /// </summary>
        private CalculatorEngine m_calc;
        /// <summary>
        /// Kind of the last engine error, stored as a SizeAxis value. m_UpdateData maps Horizontal
        /// to the divided-by-zero message, Vertical to the invalid-input message and Both to the
        /// overflow message. It resets the field to None whenever the engine reports no error.
        /// </summary>
        private SizeAxis m_state;
        /// <summary>
        /// Operation of the last ProcessCommand run that completed or ended in a
        /// CalculatorErrorException. RepeatCommand (Space) replays it, and m_GetMatchKeyGesture
        /// returns it for the Repeat gesture so the same button lights up.
        /// </summary>
        private CalculatorOperation m_lastOperation;
        /// <summary>
        /// True only while m_UpdateData writes ValueProperty itself. CoerceValue reads it so that
        /// the number just taken from the engine is not pushed back into the engine.
        /// </summary>
        private bool m_IsSetting;

        /// <summary>
        /// Read-only property. Only code holding m_textPropKey can change it, so the display text
        /// is set only by m_UpdateData and OnValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty;
        private static readonly DependencyPropertyKey m_textPropKey;
        public static readonly DependencyProperty HasErrorProperty;
        private static readonly DependencyPropertyKey m_hasErrorPropKey;
        public static readonly DependencyProperty HasMemoryProperty;
        private static readonly DependencyPropertyKey m_hasMemoryPropKey;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty EditButtonStyleProperty;
        public static readonly DependencyProperty MathButtonStyleProperty;
        public static readonly DependencyProperty MemoryButtonStyleProperty;
        public static readonly DependencyProperty NumericButtonStyleProperty;
        public static readonly DependencyProperty ResetButtonStyleProperty;
        public static readonly DependencyProperty MemoryStatusStyleProperty;
        public static readonly DependencyProperty OutputStyleProperty;
        public static readonly DependencyProperty HistoryStyleProperty;
        public static readonly DependencyProperty ErrorMessageStyleProperty;
        /// <summary>
        /// Bubbling routed event raised from OnValuePropertyChanged after every change of Value,
        /// including changes to null.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent;
        /// <summary>
        /// Replays m_lastOperation. It is bound to Space at class level in the static constructor
        /// and in the per-instance m_globalInputBindings list.
        /// </summary>
        internal static RoutedCommand RepeatCommand;
        /// <summary>
        /// Backing field for ProcessCommand, which is filled on first access to that property.
        /// </summary>
        private static RoutedUICommand m_processCommand;
        /// <summary>
        /// Key gesture matched on the last key down. HandleKeyUp compares the released keys against
        /// it to decide when to release the buttons shown as pressed. m_GetMatchKeyGesture sets it
        /// to null when nothing matched.
        /// </summary>
        private KeyGesture m_lastGesture;
        private static readonly DependencyPropertyKey m_historyPropKey;
        public static readonly DependencyProperty HistoryProperty;
        public static readonly DependencyProperty IsShowHistoryProperty;

        /// <summary>
        /// Registers every dependency property, the ValueChanged event, the command bindings, the
        /// keyboard shortcuts and the class event handlers once for the type. ProcessCommand is
        /// created on its first read, inside the CommandBinding at the class command binding step.
        /// </summary>
        static GcDropDownCalculator()
        {
            // All nine style properties default to null. They only forward a Style that the
            // control template is expected to apply to its buttons and text blocks.
            EditButtonStyleProperty =
                DependencyProperty.Register(
                "EditButtonStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            MathButtonStyleProperty =
                DependencyProperty.Register(
                "MathButtonStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            MemoryButtonStyleProperty =
                DependencyProperty.Register(
                "MemoryButtonStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            NumericButtonStyleProperty =
                DependencyProperty.Register(
                "NumericButtonStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            ResetButtonStyleProperty =
                DependencyProperty.Register(
                "ResetButtonStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            MemoryStatusStyleProperty =
                DependencyProperty.Register(
                "MemoryStatusStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            OutputStyleProperty =
                DependencyProperty.Register(
                "OutputStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            HistoryStyleProperty =
                DependencyProperty.Register(
                "HistoryStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            ErrorMessageStyleProperty =
                DependencyProperty.Register(
                "ErrorMessageStyle",
                typeof(Style),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(null));
            // History area is shown unless a caller turns it off.
            IsShowHistoryProperty =
                DependencyProperty.Register(
                "IsShowHistory",
                typeof(bool),
                typeof(GcDropDownCalculator),
                new PropertyMetadata(true)
                );

            // Runs before any other registration in this constructor, so anything it sets up is in
            // place when the metadata below is built.
            InitializeStaticProperties();

            var ownerType = typeof(GcDropDownCalculator);
            // Points the default style key at this type, so the theme style keyed by
            // GcDropDownCalculator supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));

            // "0." is the text shown before the engine has produced any text of its own.
            m_textPropKey =
                DependencyProperty.RegisterReadOnly(
                    "DisplayText",
                    typeof(string),
                    ownerType,
                    new PropertyMetadata("0."));
            DisplayTextProperty = m_textPropKey.DependencyProperty;

            // HasError gets ControlPropertyChanged as its change callback, read as it stands at
            // this point of the static constructor.
            m_hasErrorPropKey =
                DependencyProperty.RegisterReadOnly(
                    "HasError",
                    typeof(bool),
                    ownerType,
                    new PropertyMetadata(false, ControlPropertyChanged));
            HasErrorProperty = m_hasErrorPropKey.DependencyProperty;

            m_hasMemoryPropKey =
                DependencyProperty.RegisterReadOnly(
                    "HasMemory",
                    typeof(bool),
                    ownerType,
                    new PropertyMetadata(false));
            HasMemoryProperty = m_hasMemoryPropKey.DependencyProperty;

            // Value defaults to zero and binds two-way by default. WPF runs CoerceValue before
            // OnValuePropertyChanged. Coercion can therefore replace the incoming number with the
            // engine's reading of it before the changed callback sees it.
            ValueProperty =
                DependencyProperty.Register(
                    "Value",
                    typeof(decimal?),
                    ownerType,
                    new FrameworkPropertyMetadata(
                        decimal.Zero,
                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        new PropertyChangedCallback(OnValuePropertyChanged),
                        new CoerceValueCallback(CoerceValue)
                    )
                );
            // IsEnabled changes on this type also go to ControlPropertyChanged, as HasError
            // changes do.
            IsEnabledProperty.OverrideMetadata(ownerType, new UIPropertyMetadata(new PropertyChangedCallback(ControlPropertyChanged)));

            ValueChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "ValueChanged",
                    RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    ownerType
                );

            // Class-level binding: any instance that receives ProcessCommand runs
            // OnProcessExecuted. OnProcessCanExecuted decides whether the command is currently
            // allowed.
            CommandManager.RegisterClassCommandBinding(ownerType,
                new CommandBinding(ProcessCommand, OnProcessExecuted, OnProcessCanExecuted));
            // Adds the class-wide keyboard shortcuts that execute ProcessCommand with a fixed
            // operation.
            RegisterInputBindingsToCommand(ownerType, ProcessCommand);

            // Repeat is created here with Space as its only gesture. Its handlers reuse
            // ProcessCommand, so repeated operations follow the same path as fresh ones.
            RepeatCommand = new RoutedCommand("Repeat", ownerType);
            CommandBindingHelper.RegisterClassCommandBinding(ownerType,
                RepeatCommand, OnRepeatExecuted, OnRepeatCanExecuted,
                new KeyBinding { Key = Key.Space }.Gesture);

            // SubmitCommand belongs to DropDownWindow. Binding it here lets the host window commit
            // the calculator's result through this control.
            CommandBindingHelper.RegisterClassCommandBinding(ownerType,
                DropDownWindow.SubmitCommand, OnSubmitExecuted, OnSubmitCanExecuted);

            // Turns off the input method for the control, so keys arrive as plain key events that
            // the bindings below can match.
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(ownerType, new PropertyMetadata(false));
            // The last argument true registers the handler for events already marked handled. A
            // click on any child, buttons included, therefore still moves focus to the calculator.
            EventManager.RegisterClassHandler(ownerType, MouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            // Key down and key up are handled only to show template buttons as pressed. The
            // calculation itself runs through the input bindings.
            EventManager.RegisterClassHandler(ownerType, KeyDownEvent, new KeyEventHandler(OnKeyDown));
            EventManager.RegisterClassHandler(ownerType, KeyUpEvent, new KeyEventHandler(OnKeyUp));

            // History starts empty. OnProcessExecuted, OnValuePropertyChanged and CoerceValue
            // refresh it from the engine.
            m_historyPropKey = DependencyProperty.RegisterReadOnly("History", typeof(string), typeof(GcDropDownCalculator), new PropertyMetadata(string.Empty));
            HistoryProperty = m_historyPropKey.DependencyProperty;
        }

        /// <summary>
        /// Per-instance copy of the class shortcuts plus Space for Repeat. m_GetMatchKeyGesture
        /// consults it only to find which operation a key stands for, so the right buttons can be
        /// shown as pressed. Executing the command is left to the class bindings.
        /// </summary>
        List<KeyBinding> m_globalInputBindings = new List<KeyBinding>();
        /// <summary>
        /// Operation to the template buttons whose CommandParameter names it. Several buttons may
        /// share one operation. InitializeButtons rebuilds the map.
        /// </summary>
        Dictionary<CalculatorOperation, List<CalculatorButton>> m_operationButtonMapping = new Dictionary<CalculatorOperation, List<CalculatorButton>>();
        /// <summary>
        /// Buttons currently shown as pressed because of a key. m_ResetKeyboadButtonPressed
        /// releases and empties them.
        /// </summary>
        List<CalculatorButton> m_keyboardPressedButtons = new List<CalculatorButton>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GcDropDownCalculator"/> class.
        /// </summary>
        public GcDropDownCalculator()
        {
            // 对于控件执行授权验证
            SpreadLicenseProvider.ValidateLicense(this, this.GetType());
            // Each instance needs its own binding list because m_GetMatchKeyGesture reads it after
            // the instance's own InputBindings.
            RegisterGlocalInputBidingComanndToCalculatorOperation();
        }
        /// <summary>
        /// Alternate constructor whose argument is ignored. Instead of full license validation it
        /// checks the base type's assembly, then builds the same binding list.
        /// </summary>
        internal GcDropDownCalculator(object _)
        {
            LicenseGuard.CheckBaseTypeAssembly(this, typeof(GcDropDownCalculator));
            RegisterGlocalInputBidingComanndToCalculatorOperation();
        }

        /// <summary>
        /// Gets the text currently shown by the <see cref="GcDropDownCalculator"/>.
        /// </summary>
        public string DisplayText
        {
            // Shows the engine text when there is no error, and otherwise the localized message
            // for ErrorType or for a null Value.
            get { return (string)GetValue(DisplayTextProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether the current calculation has an error.
        /// </summary>
        public bool HasError
        {
            // Mirrors the engine's error flag through m_UpdateData. OnValuePropertyChanged also
            // sets it to true when Value becomes null while the engine still held a number.
            get { return (bool)GetValue(HasErrorProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether a value is stored in memory.
        /// </summary>
        public bool HasMemory
        {
            // Copied from the engine by m_UpdateData after each operation or outside Value change.
            get { return (bool)GetValue(HasMemoryProperty); }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="GcDropDownCalculator"/>.
        /// </summary>
        [TypeConverter(typeof(DecimalConverter))]
        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            // Setting Value runs CoerceValue and then OnValuePropertyChanged. Both push the number
            // into the engine when it differs from what the engine shows.
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets the command that performs a <see cref="CalculatorOperation"/>.
        /// </summary>
        public static RoutedUICommand ProcessCommand
        {
            // Creates the command on first use with a localized text and the name
            // "ProcessCommand". Later reads return the stored instance. The static constructor's
            // first read therefore fixes the instance that every binding compares against.
            get
            {
                if (m_processCommand == null)
                {
                    return CommandBindingHelper.EnsureCommand(ref m_processCommand,
                        SR.GetString("GcDropDownCalculator.ProcessCommandText"),
                        "ProcessCommand", typeof(GcDropDownCalculator));
                }
                return m_processCommand;
            }
        }

        public Style EditButtonStyle
        {
            get { return (Style)GetValue(EditButtonStyleProperty); }
            set { SetValue(EditButtonStyleProperty, value); }
        }

        public Style MathButtonStyle
        {
            get { return (Style)GetValue(MathButtonStyleProperty); }
            set { SetValue(MathButtonStyleProperty, value); }
        }

        public Style MemoryButtonStyle
        {
            get { return (Style)GetValue(MemoryButtonStyleProperty); }
            set { SetValue(MemoryButtonStyleProperty, value); }
        }

        public Style NumericButtonStyle
        {
            get { return (Style)GetValue(NumericButtonStyleProperty); }
            set { SetValue(NumericButtonStyleProperty, value); }
        }

        public Style ResetButtonStyle
        {
            get { return (Style)GetValue(ResetButtonStyleProperty); }
            set { SetValue(ResetButtonStyleProperty, value); }
        }

        public Style MemoryStatusStyle
        {
            get { return (Style)GetValue(MemoryStatusStyleProperty); }
            set { SetValue(MemoryStatusStyleProperty, value); }
        }

        public Style OutputStyle
        {
            get { return (Style)GetValue(OutputStyleProperty); }
            set { SetValue(OutputStyleProperty, value); }
        }

        public Style HistoryStyle
        {
            get { return (Style)GetValue(HistoryStyleProperty); }
            set { SetValue(HistoryStyleProperty, value); }
        }

        public Style ErrorMessageStyle
        {
            get { return (Style)GetValue(ErrorMessageStyleProperty); }
            set { SetValue(ErrorMessageStyleProperty, value); }
        }

        /// <summary>
        /// Occurs when the <see cref="Value"/> property changes.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when <see cref="OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs)"/> method is called.
        /// </summary>
        /// <param name="e">Provides the event data for the <see cref="UIElement.IsKeyboardFocusWithinChanged"/> event.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // When focus leaves the control and its children, any button shown as pressed by a key
            // is released. Otherwise the matching key-up would never reach this control.
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
            {
                m_ResetKeyboadButtonPressed();
            }
        }

        /// <summary>
        /// Acts only when the key event started on the calculator itself. Key events that start on
        /// a focused child element are left alone here.
        /// </summary>
        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            var control = e.OriginalSource as GcDropDownCalculator;
            if (control != null)
            {
                control.HandleKeyDown(sender, e);
            }
        }

        private static void OnKeyUp(object sender, KeyEventArgs e)
        {
            var control = e.OriginalSource as GcDropDownCalculator;
            if (control != null)
            {
                control.HandleKeyUp(sender, e);
            }
        }

        /// <summary>
        /// Derived types can override this to react to Value changes. Calling the base version
        /// raises ValueChanged.
        /// </summary>
        protected virtual void OnValueChanged(RoutedEventArgs e)
        {
            m_OnValueChanged(e);
        }

        private void m_OnValueChanged(RoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        private void InitializeDefaultValues()
        {
        }

        /// <summary>
        /// Executes the command specified in <see cref="RepeatCommand"/>.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnRepeatExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Replays the stored operation by handing it to ProcessCommand. The can-execute rules
            // and error handling of OnProcessExecuted therefore apply to repeats as well.
            GcDropDownCalculator control = sender as GcDropDownCalculator;
            if (control != null && control.IsEnabled)
            {
                CommandBindingHelper.ExecuteCommand(ProcessCommand, control.m_lastOperation, control);
            }
        }

        /// <summary>
        /// Determines whether <see cref="RepeatCommand"/> is able to execute in its current state.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnRepeatCanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // Leaves CanExecute at its default of false for a disabled control.
            GcDropDownCalculator control = sender as GcDropDownCalculator;
            if (control != null && control.IsEnabled)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Executes the command specified in <see cref="ProcessCommand"/> with the operation specified in the <see cref="ExecutedRoutedEventArgs.Parameter"/> property.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnProcessExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Validation runs before the enabled check, so a bad parameter throws even on a
            // disabled control. Enum.IsDefined accepts an enum value or an exact, case-sensitive
            // member name. A string such as "Digit7" from XAML passes and is parsed below.
            if (e.Parameter == null || !Enum.IsDefined(typeof(CalculatorOperation), e.Parameter))
            {
                throw new ArgumentException(SR.GetString("InvalidArgument",
                    typeof(CalculatorOperation).ToString(), e.Parameter),
                    "Parameter");
            }

            GcDropDownCalculator control = sender as GcDropDownCalculator;
            // A disabled control ignores the command without touching the engine or the display.
            if (control == null || !control.IsEnabled)
            {
                return;
            }

            CalculatorOperation operationType = CalculatorOperation.None;
            // Parameters typed as the enum are used directly. Anything else that passed validation
            // is taken as a member name string.
            if (e.Parameter is CalculatorOperation)
            {
                operationType = (CalculatorOperation)e.Parameter;
            }
            else
            {
                operationType = (CalculatorOperation)Enum.Parse(typeof(CalculatorOperation), (string)e.Parameter, false);
            }

            // The engine reports calculation errors by throwing CalculatorErrorException. Its Type
            // is stored before the finally block, because m_UpdateData reads ErrorType to choose
            // the error message.
            try
            {
                control.m_Calculator.Calculate(operationType);
            }
            catch (CalculatorErrorException ex)
            {
                control.ErrorType = ex.Type;
            }
            finally
            {
                // Runs even if an exception escapes. History and the display are refreshed first.
                // m_UpdateData(false) then also writes the engine's parsed result into Value, or
                // null on an error.
                control.SetValue(m_historyPropKey, control.m_Calculator.History);
                control.m_UpdateData(false);
            }

            // Reached only when the engine returned normally or threw CalculatorErrorException. An
            // operation that ended in a calculator error is still remembered for Repeat.
            control.m_lastOperation = operationType;
        }

        /// <summary>
        /// Determines whether a command specified in the <see cref="ProcessCommand"/> is able to execute with the operation specified in the <see cref="ExecutedRoutedEventArgs.Parameter"/> property in its current state.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnProcessCanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            GcDropDownCalculator control = sender as GcDropDownCalculator;
            // For a missing or disabled control the event is left unhandled, so routing can
            // continue to other handlers.
            if (control == null || !control.IsEnabled)
            {
                return;
            }

            CalculatorOperation operationType = CalculatorOperation.None;

            // Marks the query handled and denied up front, so the early return for an unknown
            // parameter reports that the command cannot run.
            e.Handled = true;
            e.CanExecute = false;
            if (e.Parameter != null && Enum.IsDefined(typeof(CalculatorOperation), e.Parameter))

            {
                if (e.Parameter is CalculatorOperation)
                {
                    operationType = (CalculatorOperation)e.Parameter;
                }
                else
                {
                    operationType = (CalculatorOperation)Enum.Parse(typeof(CalculatorOperation), (string)e.Parameter, false);
                }
            }
            else
            {
                return;
            }

            // While an error is shown, only C and CE are allowed, so the user must clear before
            // entering anything else. For example, after a division by zero the Escape key (C)
            // stays enabled but the digit keys do not.
            if (!control.HasError ||
                operationType == CalculatorOperation.C ||
                operationType == CalculatorOperation.CE)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Executes when the <see cref="DropDownWindow.SubmitCommand"/> is invoked.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnSubmitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalculator control = sender as GcDropDownCalculator;

            if (control != null)
            {
                // Unless the engine already has a pending equal error, Equal runs first, so an
                // unfinished entry such as 2 + 3 becomes 5 before Value is read. On an error,
                // m_UpdateData has set Value to null, and that null is what the submitted event
                // carries.
                if (!control.m_Calculator.HasEqualError)
                {
                    ProcessCommand.Execute(CalculatorOperation.Equal, control);
                }

                control.RaiseEvent(new SubmittedEventArgs(true, control.Value, control));
            }
        }

        /// <summary>
        /// Determines whether <see cref="DropDownWindow.SubmitCommand"/> is able to execute in its current state.
        /// </summary>
        /// <param name="sender">The <see cref="GcDropDownCalculator"/> object.</param>
        /// <param name="e">Information about the event.</param>
        private static void OnSubmitCanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // Submit is allowed for any enabled calculator, even one showing an error.
            e.CanExecute = CanExecuteSubmitCommand(sender);
        }

        private static bool CanExecuteSubmitCommand(object sender)
        {
            GcDropDownCalculator control = sender as GcDropDownCalculator;
            return control != null && control.IsEnabled;
        }

        /// <summary>
        /// Creates the engine on first read and keeps it for the control's lifetime. CoerceValue,
        /// OnValuePropertyChanged and the command handlers all share this one instance.
        /// </summary>
        private CalculatorEngine m_Calculator
        {
            get
            {
                if (m_calc == null)
                {
                    m_calc = new CalculatorEngine();
                }
                return m_calc;
            }
        }

        /// <summary>
        /// Reads the engine text as an invariant-culture decimal, so the decimal point is always a
        /// period whatever the UI culture. For example "12.5" gives 12.5. Empty text, or text that
        /// cannot be converted, gives null, and any conversion exception is swallowed.
        /// </summary>
        internal decimal? ParsedValue
        {
            get
            {
                decimal? result = null;

                try
                {
                    string engineText = m_Calculator.Text;

                    if (string.IsNullOrEmpty(engineText))
                    {
                        return null;
                    }

                    result = new decimal?(Convert.ToDecimal(engineText, CultureInfo.InvariantCulture));
                }
                catch
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Only this class writes it: OnProcessExecuted from the caught exception, and m_UpdateData
        /// when it resets it to None.
        /// </summary>
        internal SizeAxis ErrorType
        {
            get { return m_state; }
            private set { m_state = value; }
        }

        /// <summary>
        /// Runs after CoerceValue. A non-null value is pushed into the engine only when it differs
        /// from the engine's own reading, which is never the case for writes made by m_UpdateData.
        /// A null value clears the engine and shows the null-value message, but only if the engine
        /// held a number. ValueChanged is raised in every case.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GcDropDownCalculator calculator = d as GcDropDownCalculator;
            if (calculator == null)
            {
                return;
            }

            decimal? nullable = (decimal?)e.NewValue;
            if (nullable != null)
            {
                if (calculator.ParsedValue != nullable.Value)
                {
                    // The engine stores a double, so the decimal is converted here.
                    // m_UpdateData(true) then refreshes the display without writing Value back,
                    // which would otherwise re-enter this callback.
                    calculator.m_Calculator.Value = Convert.ToDouble(nullable.Value);
                    calculator.SetValue(m_historyPropKey, calculator.m_Calculator.History);
                    calculator.m_UpdateData(true);
                }
            }
            else if (calculator.ParsedValue != null)
            {
                // Clearing the engine and forcing HasError to true leaves ErrorType unchanged.
                // Only C or CE can then run until the user clears.
                calculator.m_Calculator.Clear();
                calculator.SetValue(m_hasErrorPropKey, true);
                calculator.SetValue(m_textPropKey, SR.GetString("GcDropDownCalculator.SetValueToNull"));
            }

            calculator.AssignCollectionOnValueChange();
            calculator.OnValueChanged(new RoutedEventArgs(ValueChangedEvent, calculator));
        }

        /// <summary>
        /// Null values pass through unchanged. A non-null value set from outside, or one that
        /// differs from the engine, goes into the engine as a double. The engine's parsed text is
        /// returned in its place, so Value ends up equal to what the display shows. For example,
        /// setting 3 puts 3.0 in the engine and returns whatever the engine text parses to.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            GcDropDownCalculator calculator = d as GcDropDownCalculator;
            if (d == null)
            {
                return baseValue;
            }

            decimal? coercedValue = (decimal?)baseValue;
            if (coercedValue != null)
            {
                // Skips the round trip only for the write m_UpdateData makes under m_IsSetting,
                // whose number already came from the engine.
                if (coercedValue != calculator.ParsedValue || !calculator.m_IsSetting)
                {
                    calculator.m_Calculator.Value = Convert.ToDouble(coercedValue.Value);
                    calculator.SetValue(m_historyPropKey, calculator.m_Calculator.History);
                    // The returned number is the engine's reading, not the caller's. It becomes
                    // null if the engine text is empty or cannot be converted.
                    coercedValue = calculator.ParsedValue;

                    calculator.m_UpdateData(true);
                }
            }
            return coercedValue;
        }

        /// <summary>
        /// Copies the engine state into the read-only properties. isCalculated is true when the
        /// change came from a Value assignment, which is already being stored, so Value is not
        /// rewritten. It is false after a user operation, which must publish its result.
        /// </summary>
        private void m_UpdateData(bool isCalculated)
        {
            SetValue(m_hasErrorPropKey, m_Calculator.HasError);
            SetValue(m_hasMemoryPropKey, m_Calculator.HasMemory);

            // Reads the property just set above, so this branch follows the engine's current error
            // flag.
            if (!HasError)
            {
                ErrorType = SizeAxis.None;
                SetValue(m_textPropKey, m_Calculator.Text);
                if (!isCalculated)
                {
                    // The flag is raised around the write so CoerceValue returns the engine's
                    // number as it is, instead of sending it back into the engine.
                    m_IsSetting = true;
                    SetValue(ValueProperty, ParsedValue);
                    m_IsSetting = false;
                }
            }
            else
            {
                var text = string.Empty;
                // Any ErrorType other than the three mapped values, None included, leaves the
                // display text empty.
                switch (ErrorType)
                {
                    case SizeAxis.Horizontal:
                        text = SR.GetString("GcDropDownCalculator.DividedByZero");
                        break;
                    case SizeAxis.Vertical:
                        text = SR.GetString("GcDropDownCalculator.InvalidInput");
                        break;
                    case SizeAxis.Both:
                        text = SR.GetString("GcDropDownCalculator.Overflow");
                        break;
                    default:
                        break;
                }
                SetValue(m_textPropKey, text);
                m_IsSetting = true;
                // An error always clears Value, whichever way m_UpdateData was reached, so
                // bindings never keep a stale number while an error is shown.
                SetValue(ValueProperty, (decimal?)null);
                m_IsSetting = false;
            }
        }

        /// <summary>
        /// Invoked when an unhandled MouseDown routed event reaches a class in its event route.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere in the control gives it keyboard focus unless focus is already
            // inside it, so keys typed next reach the calculator's bindings. The event is then
            // marked handled.
            GcDropDownCalculator ctrl = sender as GcDropDownCalculator;
            if (ctrl != null)
            {
                if (!ctrl.IsKeyboardFocusWithin)
                {
                    ctrl.Focus();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// After the base setup, a background-priority request makes WPF requery CanExecute.
        /// Buttons bound to ProcessCommand then pick up the current error state once pending work
        /// has run. The key-to-button map is built last.
        /// </summary>
        internal override void InitializeVisuals()
        {
            base.InitializeVisuals();

            InitializeDefaultValues();

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
            InitializeButtons();
        }

        /// <summary>
        /// Collapses the template parts the helper decides to hide, then applies visual states
        /// without transitions.
        /// </summary>
        internal override void OnPostApplyTemplate()
        {
            TemplateHelper.CollapseVisualIfRequired();
            UpdateVisualState(false);
        }

        /// <summary>
        /// Walks the visual descendants and groups every CalculatorButton by the operation its
        /// CommandParameter names. Buttons whose parameter is not an operation are skipped. The map
        /// is cleared first, so a second call does not add the same buttons twice.
        /// </summary>
        private void InitializeButtons()
        {
            m_operationButtonMapping.Clear();

            CalculatorOperation key = CalculatorOperation.None;
            var allButtons = VisualTreeUtilities.FindDescendants<CalculatorButton>(this);
            if (allButtons != null)
            {
                foreach (var item in allButtons)
                {
                    if (item != null
                        && TryGetOperation(item.CommandParameter, out key))
                    {
                        List<CalculatorButton> list;
                        if (m_operationButtonMapping.TryGetValue(key, out list))
                        {
                            if (list != null)
                            {
                                list.Add(item);
                            }
                        }
                        else
                        {
                            list = new List<CalculatorButton>();
                            list.Add(item);
                            m_operationButtonMapping.Add(key, list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers class-wide shortcuts, several of which share an operation. Both digit rows go
        /// to Digit0 to Digit9. The decimal, comma and period keys all give DecimalPoint. Escape
        /// and Ctrl+Delete give C, and Delete alone gives CE. A KeyGesture matches only when the
        /// held modifiers equal its own, so Shift+5 reaches Percentage and not Digit5.
        /// </summary>
        private static void RegisterInputBindingsToCommand(Type type, RoutedUICommand command)
        {
            InputBinding item = new KeyBinding
            {
                Command = command,
                Key = Key.Escape,
                CommandParameter = CalculatorOperation.C
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Delete,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.C
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Delete,
                CommandParameter = CalculatorOperation.CE
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Back,
                CommandParameter = CalculatorOperation.Backspace
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D0,
                Modifiers = ModifierKeys.None,
                CommandParameter = CalculatorOperation.Digit0
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad0,
                CommandParameter = CalculatorOperation.Digit0
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D1,
                CommandParameter = CalculatorOperation.Digit1
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad1,
                CommandParameter = CalculatorOperation.Digit1
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D2,
                CommandParameter = CalculatorOperation.Digit2
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad2,
                CommandParameter = CalculatorOperation.Digit2
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D3,
                CommandParameter = CalculatorOperation.Digit3
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad3,
                CommandParameter = CalculatorOperation.Digit3
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D4,
                CommandParameter = CalculatorOperation.Digit4
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad4,
                CommandParameter = CalculatorOperation.Digit4
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D5,
                CommandParameter = CalculatorOperation.Digit5
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad5,
                CommandParameter = CalculatorOperation.Digit5
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D6,
                CommandParameter = CalculatorOperation.Digit6
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad6,
                CommandParameter = CalculatorOperation.Digit6
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D7,
                CommandParameter = CalculatorOperation.Digit7
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad7,
                CommandParameter = CalculatorOperation.Digit7
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D8,
                CommandParameter = CalculatorOperation.Digit8
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad8,
                CommandParameter = CalculatorOperation.Digit8
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D9,
                CommandParameter = CalculatorOperation.Digit9
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad9,
                CommandParameter = CalculatorOperation.Digit9
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Decimal,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemComma,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemPeriod,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.F9,
                CommandParameter = CalculatorOperation.Sign
            };
            CommandManager.RegisterClassInputBinding(type, item);

            // Plus comes from the numpad Add key or from Shift with the plus/equals key. Minus
            // comes from the numpad Subtract key or from the minus key without Shift.
            item = new KeyBinding
            {
                Command = command,
                Key = Key.Add,
                CommandParameter = CalculatorOperation.Add
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemPlus,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Add
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Subtract,
                CommandParameter = CalculatorOperation.Subtract
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemMinus,
                CommandParameter = CalculatorOperation.Subtract
            };
            CommandManager.RegisterClassInputBinding(type, item);

            // Multiply also comes from Shift with the semicolon key. Divide comes from the numpad
            // Divide key or from the question-mark key.
            item = new KeyBinding
            {
                Command = command,
                Key = Key.Multiply,
                CommandParameter = CalculatorOperation.Multiply
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemSemicolon,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Multiply
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Divide,
                CommandParameter = CalculatorOperation.Divide
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemQuestion,
                CommandParameter = CalculatorOperation.Divide
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D5,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Percentage
            };
            CommandManager.RegisterClassInputBinding(type, item);

            // Square root is bound to Oem3 and reciprocal to R, each without modifiers.
            item = new KeyBinding
            {
                Command = command,
                Key = Key.Oem3,
                CommandParameter = CalculatorOperation.SquareRoot
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.R,
                CommandParameter = CalculatorOperation.Reciprocal
            };
            CommandManager.RegisterClassInputBinding(type, item);

            // Equal comes from Enter or from Shift with the minus key. Without Shift, that minus
            // key is Subtract.
            item = new KeyBinding
            {
                Command = command,
                Key = Key.Enter,
                CommandParameter = CalculatorOperation.Equal
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemMinus,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Equal
            };
            CommandManager.RegisterClassInputBinding(type, item);

            // The five memory operations all need Ctrl: L clears, R recalls, M saves, P adds and Q
            // subtracts. R without Ctrl remains Reciprocal.
            item = new KeyBinding
            {
                Command = command,
                Key = Key.L,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryClear
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.R,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryRecall
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.M,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemorySave
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.P,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryPlus
            };
            CommandManager.RegisterClassInputBinding(type, item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Q,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryMinus
            };
            CommandManager.RegisterClassInputBinding(type, item);
        }

        /// <summary>
        /// Builds the same key-to-operation table as RegisterInputBindingsToCommand, plus Space for
        /// Repeat. The entries are kept per instance and are never added to InputBindings. They
        /// only let m_GetMatchKeyGesture find the pressed operation when the instance's own
        /// InputBindings have no match.
        /// </summary>
        private void RegisterGlocalInputBidingComanndToCalculatorOperation()
        {
            // Repeat comes first in the list. Its operation is read from m_lastOperation at match
            // time, not from a fixed parameter.
            m_globalInputBindings.Add(new KeyBinding { Command = RepeatCommand, Key = Key.Space });

            var command = ProcessCommand;
            var item = new KeyBinding
            {
                Command = command,
                Key = Key.Escape,
                CommandParameter = CalculatorOperation.C
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Delete,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.C
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Delete,
                CommandParameter = CalculatorOperation.CE
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Back,
                CommandParameter = CalculatorOperation.Backspace
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D0,
                Modifiers = ModifierKeys.None,
                CommandParameter = CalculatorOperation.Digit0
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad0,
                CommandParameter = CalculatorOperation.Digit0
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D1,
                CommandParameter = CalculatorOperation.Digit1
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad1,
                CommandParameter = CalculatorOperation.Digit1
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D2,
                CommandParameter = CalculatorOperation.Digit2
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad2,
                CommandParameter = CalculatorOperation.Digit2
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D3,
                CommandParameter = CalculatorOperation.Digit3
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad3,
                CommandParameter = CalculatorOperation.Digit3
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D4,
                CommandParameter = CalculatorOperation.Digit4
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad4,
                CommandParameter = CalculatorOperation.Digit4
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D5,
                CommandParameter = CalculatorOperation.Digit5
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad5,
                CommandParameter = CalculatorOperation.Digit5
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D6,
                CommandParameter = CalculatorOperation.Digit6
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad6,
                CommandParameter = CalculatorOperation.Digit6
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D7,
                CommandParameter = CalculatorOperation.Digit7
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad7,
                CommandParameter = CalculatorOperation.Digit7
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D8,
                CommandParameter = CalculatorOperation.Digit8
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad8,
                CommandParameter = CalculatorOperation.Digit8
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D9,
                CommandParameter = CalculatorOperation.Digit9
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.NumPad9,
                CommandParameter = CalculatorOperation.Digit9
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Decimal,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemComma,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemPeriod,
                CommandParameter = CalculatorOperation.DecimalPoint
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.F9,
                CommandParameter = CalculatorOperation.Sign
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Add,
                CommandParameter = CalculatorOperation.Add
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemPlus,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Add
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Subtract,
                CommandParameter = CalculatorOperation.Subtract
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemMinus,
                CommandParameter = CalculatorOperation.Subtract
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Multiply,
                CommandParameter = CalculatorOperation.Multiply
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemSemicolon,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Multiply
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Divide,
                CommandParameter = CalculatorOperation.Divide
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemQuestion,
                CommandParameter = CalculatorOperation.Divide
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.D5,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Percentage
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Oem3,
                CommandParameter = CalculatorOperation.SquareRoot
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.R,
                CommandParameter = CalculatorOperation.Reciprocal
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Enter,
                CommandParameter = CalculatorOperation.Equal
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.OemMinus,
                Modifiers = ModifierKeys.Shift,
                CommandParameter = CalculatorOperation.Equal
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.L,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryClear
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.R,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryRecall
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.M,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemorySave
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.P,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryPlus
            };
            m_globalInputBindings.Add(item);

            item = new KeyBinding
            {
                Command = command,
                Key = Key.Q,
                Modifiers = ModifierKeys.Control,
                CommandParameter = CalculatorOperation.MemoryMinus
            };
            m_globalInputBindings.Add(item);
        }

        /// <summary>
        /// Called before the KeyUp event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            // Releases the buttons shown as pressed when the released keys match the last gesture,
            // or when a modifier that gesture needs is no longer held. For Ctrl+M, letting go of
            // Ctrl first drops Control from the held modifiers, so the buttons are released even
            // though M is still down.
            if (IsEnabled && m_lastGesture != null)
            {
                if (m_lastGesture.Matches(this, e) ||
                  (e.KeyboardDevice.Modifiers & m_lastGesture.Modifiers) != m_lastGesture.Modifiers)
                {
                    m_ResetKeyboadButtonPressed();
                }
            }
        }

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Each key down first releases earlier presses, so at most one operation's buttons
            // appear pressed. While an error is shown, only C and CE buttons are pressed, matching
            // the rule in OnProcessCanExecuted.
            if (!IsEnabled)
            {
                return;
            }

            m_ResetKeyboadButtonPressed();
            var operation = m_GetKeyGestureMatchOperation(e);
            if ((HasError && (operation == CalculatorOperation.C || operation == CalculatorOperation.CE))
                || !HasError)
            {
                var buttons = m_GetButtons(operation);
                // Operations without a template button, and keys that matched nothing (operation
                // None), normally find no list, and nothing is pressed.
                if (buttons != null && buttons.Count > 0)
                {
                    foreach (var button in buttons)
                    {
                        button.SetIsPressed(true);
                    }
                    m_keyboardPressedButtons.AddRange(buttons);
                }
            }
        }

        /// <summary>
        /// Tries the parameter's ToString as a case-sensitive enum name first. Enum.TryParse also
        /// accepts a numeric string and returns that number. If parsing fails and EnumConverter can
        /// convert from the parameter's type, the converter result is used. For example, "Digit7"
        /// gives Digit7 and true. Null gives None and false.
        /// </summary>
        internal bool TryGetOperation(object target, out CalculatorOperation value)
        {
            CalculatorOperation op = CalculatorOperation.None;
            bool isValid = false;

            if (target != null)
            {
                if (Enum.TryParse<CalculatorOperation>(
                target.ToString(),
                false, out op))
                {
                    isValid = true;
                }
                else
                {
                    var converter = new EnumConverter(typeof(CalculatorOperation));

                    if (converter.CanConvertFrom(target.GetType()))
                    {
                        op = (CalculatorOperation)converter.ConvertFrom(target);
                        isValid = true;
                    }
                }
            }

            value = op;
            return isValid;
        }

        /// <summary>
        /// On the control's own thread it matches the key directly. From any other thread it goes
        /// through the control's Dispatcher and returns None when that call yields null.
        /// </summary>
        private CalculatorOperation m_GetKeyGestureMatchOperation(KeyEventArgs e)
        {
            if (CheckAccess())
            {
                return m_GetMatchKeyGesture(e);
            }
            else
            {
                CalculatorOperation operation = CalculatorOperation.None;
                var invokeResult = Dispatcher.Invoke(new KeyOperationFunc(m_GetKeyGestureMatchOperation));
                if (invokeResult != null)
                {
                    operation = (CalculatorOperation)invokeResult;
                }
                return operation;
            }
        }

        /// <summary>
        /// Delegate shape used to hand the key-matching method to the Dispatcher.
        /// </summary>
        private delegate CalculatorOperation KeyOperationFunc(KeyEventArgs e);

        /// <summary>
        /// Unpresses every recorded button and empties the list. With nothing recorded it does
        /// nothing.
        /// </summary>
        private void m_ResetKeyboadButtonPressed()
        {
            foreach (var item in m_keyboardPressedButtons)
            {
                item.SetIsPressed(false);
            }
            m_keyboardPressedButtons.Clear();
        }

        /// <summary>
        /// Searches the instance's InputBindings first. The first binding whose gesture matches
        /// decides the result: ProcessCommand with a valid operation gives that operation, and
        /// RepeatCommand gives m_lastOperation. Any other command gives None and stops the search.
        /// Only when no instance binding matches is m_globalInputBindings scanned. There the loop
        /// does not break, so the last matching entry wins.
        /// </summary>
        private CalculatorOperation m_GetMatchKeyGesture(KeyEventArgs e)
        {
            CalculatorOperation operation = CalculatorOperation.None;
            bool matched = false;
            foreach (InputBinding input in InputBindings)
            {
                if (input.Gesture != null && input.Gesture.Matches(this, e))
                {
                    if ((input.Command == ProcessCommand) && this.TryGetOperation(input.CommandParameter, out operation))
                    {
                        this.m_lastGesture = input.Gesture as KeyGesture;
                        matched = true;
                    }
                    else if (input.Command == RepeatCommand && input.Gesture != null && input.Gesture.Matches(this, e))
                    {
                        operation = m_lastOperation;
                        this.m_lastGesture = input.Gesture as KeyGesture;
                        matched = true;
                    }

                    if (matched)
                    {
                        return operation;
                    }
                    else
                    {
                        // A matching binding for some other command clears the stored gesture, so
                        // a later key up does not release buttons on its behalf.
                        m_lastGesture = null;
                        return CalculatorOperation.None;
                    }
                }
            }

            if (!matched)
            {
                foreach (var input in m_globalInputBindings)
                {
                    if (input.Command == ProcessCommand && input.Gesture != null && input.Gesture.Matches(this, e))
                    {
                        // Every ProcessCommand entry in the global list carries a
                        // CalculatorOperation value, so the parameter can be cast directly.
                        operation = (CalculatorOperation)input.CommandParameter;
                        this.m_lastGesture = input.Gesture as KeyGesture;
                        matched = true;
                    }
                    else if (input.Command == RepeatCommand && input.Gesture != null && input.Gesture.Matches(this, e))
                    {
                        // The global Space entry maps to the last processed operation, so Space
                        // shows the same button as the operation it repeats.
                        operation = m_lastOperation;
                        this.m_lastGesture = input.Gesture as KeyGesture;
                        matched = true;
                    }
                }
            }

            if (matched)
            {
                return operation;
            }

            // With no match anywhere, the stored gesture is cleared and HandleKeyUp will not
            // release anything on the next key up.
            m_lastGesture = null;
            return CalculatorOperation.None;
        }

        /// <summary>
        /// Returns the buttons recorded for the operation by InitializeButtons, or null when none
        /// were found.
        /// </summary>
        private List<CalculatorButton> m_GetButtons(CalculatorOperation operation)
        {
            List<CalculatorButton> list;
            if (m_operationButtonMapping.TryGetValue(operation, out list))
            {
                return list;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 获取 <see cref="GcDropDownCalculator"/> 的历史记录列表。
        /// </summary>
        internal ObservableCollection<string> HistoryEntries => m_Calculator.HistoryEntries;

        /// <summary>
        /// Gets the current history of the <see cref="GcDropDownCalculator"/>.
        /// </summary>
        public string History { get { return (string)GetValue(HistoryProperty); } }

        /// <summary>
        /// 是否显示历史区域。
        /// </summary>
        public bool IsShowHistory
        {
            // Defaults to true through its registered metadata. The template is what reacts to
            // this flag.
            get => (bool)GetValue(IsShowHistoryProperty);
            set => SetValue(IsShowHistoryProperty, value);
        }

        /// <summary>
        /// The two state groups are set independently: Disabled or Normal from IsEnabled, then
        /// HasErrors or Empty from HasError. The base class runs its own state logic afterwards.
        /// </summary>
        internal override void ChangeVisualState(bool useTransitions)
        {
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }

            if (HasError)
            {
                VisualStateManager.GoToState(this, "HasErrors", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Empty", useTransitions);
            }
            base.ChangeVisualState(useTransitions);
        }

        /// <summary>
        /// Called by OnValuePropertyChanged just before ValueChanged is raised. The body shown here
        /// does nothing.
        /// </summary>
        public void AssignCollectionOnValueChange() { }
        internal static void InitializeStaticProperties() { }
        /// <summary>
        /// The static constructor reads this property when it builds the HasError and IsEnabled
        /// metadata. Those properties keep whatever callback it held at that moment.
        /// </summary>
        internal static global::System.Windows.PropertyChangedCallback ControlPropertyChanged { get; set; }
        internal void UpdateVisualState(bool arg0) { }
        internal virtual void InitializeEditor() { }
    }
}
