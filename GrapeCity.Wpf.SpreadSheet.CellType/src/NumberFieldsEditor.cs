/*
 * Keeps a five-field number layout (sign prefix, integer part, decimal separator, decimal part,
 * sign suffix) in step with a DigitFormatter segment model and with the owning GcNumber control's
 * value. Edits and programmatic sets run as callbacks through SegmentsActionExecutor. The
 * after-execute, text-changed and pending-event hooks then push the segment value to the control
 * with SetValueInternal, refresh fields and display fields, and raise ValueChanged when the value
 * differs from lastValue. Range handling has two layers: MaxValue/MinValue are bounded by the
 * digit format, and the Limit properties drive validation, whose out-of-range handling comes from
 * the first RangeValidator. Spinning works by whole value, by field increment or by the digit at
 * the caret, and static RegisterCommands binds the routed commands once per type hierarchy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Text;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Windows.Automation.Provider;
using GrapeCity.Windows.Views;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using DecimalRange = GrapeCity.Wpf.SpreadSheet.CellType.DecimalRange;

/// <summary>
/// Most members index Fields[0] to Fields[4] with as-casts, so they need exactly five fields in
/// sign-prefix, integer, separator, decimal, sign-suffix order; any other type at an index gives
/// null and a NullReferenceException on first use.
/// </summary>
internal class NumberFieldsEditor : GrapeCity.Windows.Views.FieldsEditor {

	//constructor
	public NumberFieldsEditor(GcNumber numberControl)
		: base(numberControl) {
		this.numberControl = numberControl;
		actionExecutor = new SegmentEditor(new DigitFormatter());
		currentMinValue = MinDecimalLimit;
		currentMaxValue = MaxDecimalLimit;
		minValueLimit = MinDecimalLimit;
		maxValueLimit = MaxDecimalLimit;
		displayController = new FieldsDisplayController(this);
		displayAlternateTextManager = new AlternateTextDisplay(this, displayController);
		// Seeds lastValue from the segment value, so the first edit's change test has a baseline
		// rather than comparing against null.
		lastValue = Value;
	}
	/// <summary>
	/// 28 nines, the largest 28-digit integer, which stays below decimal.MaxValue; the MaxValue and
	/// MaxValueLimit setters clamp to it.
	/// </summary>
	public static decimal MaxDecimalLimit = decimal.Parse(new string('9', 28));
	/// <summary>
	/// Builds the negative text with the current culture's sign and parses it with that same
	/// culture, so sign and parser agree; the culture is that of the thread running the static
	/// initializer.
	/// </summary>
	public static decimal MinDecimalLimit = decimal.Parse(string.Format("{0}{1}", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign, new string('9', 28)));
	/// <summary>
	/// Per-instance validation limits start at the static extremes; the MaxValueLimit and
	/// MinValueLimit setters clamp requested values into them.
	/// </summary>
	private decimal maxValueLimit = MaxDecimalLimit;
	private decimal minValueLimit = MinDecimalLimit;

	//event
	private static readonly object ValueChangedKey = new object();
	/// <summary>
	/// Handlers live in the base Events list under ValueChangedKey, so the control needs no
	/// per-instance delegate field.
	/// </summary>
	public event EventHandler ValueChanged {
		add {
			base.Events.AddHandler(ValueChangedKey, value);
		}
		remove {
			base.Events.RemoveHandler(ValueChangedKey, value);
		}
	}

	/// <summary>
	/// Before notifying, pushes the editor value to the control when the two are not bit-identical
	/// (AreIdentical also compares scale, so 1.0 and 1.00 differ) and the control does not coerce.
	/// If the control's setter alters the value, the altered value is written back into the editor.
	/// isValueUpdating is true only during that exchange, which is what IsValueUpdating reports.
	/// </summary>
	protected virtual void RaiseValueChanged(EventArgs a) {
		if (!AreIdentical(this.Value, numberControl.Value) && !numberControl.CoercesValue) {
			isValueUpdating = true;
			numberControl.SetValueInternal(this.Value);
			if (numberControl.Value != this.Value) {
				this.Value = numberControl.Value;
			}
			isValueUpdating = false;
		}
		numberControl.UpdateDisplayState();
		EventHandler valueChanged = (EventHandler)Events[ValueChangedKey];
		if (valueChanged != null) {
			valueChanged(this, a);
		}
	}

	//software-related variables
	private GcNumber numberControl;
	private bool isValueUpdating = false;
	private decimal? lastValue;
	/// <summary>
	/// Shared by all instances and read only inside the lock in RegisterCommands; the capacity of 4
	/// is only an initial size.
	/// </summary>
	private static List<System.Type> registeredTypes = new List<System.Type>(4);

	/// <summary>
	/// Builds the raw editing string that ApplyFieldsText feeds into the segment target. It takes
	/// the decimal part's EditingText rather than its display text, so pending decimal input is
	/// included even when it differs from the shown text.
	/// </summary>
	internal string FieldsText {
		get {
			NumberSignPrefixField signPrefix = this.Fields[0] as NumberSignPrefixField;
			NumberIntegerPartField integerPart = this.Fields[1] as NumberIntegerPartField;
			NumberDecimalSeparatorField decimalSeparator = this.Fields[2] as NumberDecimalSeparatorField;
			NumberDecimalPartField decimalPart = this.Fields[3] as NumberDecimalPartField;
			NumberSignSuffixField signSuffix = this.Fields[4] as NumberSignSuffixField;

			StringBuilder sb = new StringBuilder();
			sb.Append(signPrefix.DisplayText);
			sb.Append(integerPart.DisplayText);
			sb.Append(decimalSeparator.SeparatorDisplayText);
			sb.Append(decimalPart.EditingText);
			sb.Append(signSuffix.DisplayText);

			return sb.ToString();
		}
	}

	private SegmentEditor actionExecutor;
	/// <summary>
	/// The caller-requested bounds saved by the MaxValue and MinValue setters; the getters combine
	/// them with the digit-format ceiling and the sign mode on each read.
	/// </summary>
	private decimal currentMaxValue;
	private decimal currentMinValue;
	private FieldsDisplayController displayController;
	private AlternateTextDisplay displayAlternateTextManager;
	private bool fieldsActive = false;
	/// <summary>
	/// Cached copy of the value last applied through ApplyStoredValue; it reads 0 when that apply
	/// failed or left the segments empty.
	/// </summary>
	private decimal storedValue = 0;
	/// <summary>
	/// True while CommitFieldsInput runs; the Value setter then skips RaisePendingEvents and leaves
	/// lastValue unchanged.
	/// </summary>
	private bool isCommittingInput = false;

	/// <summary>
	/// Does nothing unless a FieldSet exists with exactly five fields. Runs under Lock so the
	/// after-execute handler sees the executor locked and raises no ValueChanged. It sets the
	/// segment value, falling back to 0 on failure, then copies the segment texts and values into
	/// each field's cache.
	/// </summary>
	private void ApplyStoredValue(decimal value) {

		if (numberControl.FieldSet == null || Fields.Count != 5) {
			return;
		}

		var fieldsChanged = false;
		decimal originalValue = storedValue;

		// isSettingStoredValue stops SegmentsActionExecutor_AfterExecuteAction from coercing
		// RecommendedValueProperty during this call; the finally block resets it and releases the
		// lock even when the callback throws.
		try {
			isSettingStoredValue = true;
			SegmentsActionExecutor.Lock();
			SegmentsActionExecutor.Execute(new OperationCallback((instance, context) => {
				context.OperationResult = this.TypedSegments.SetValue(value, false);
				if (context.OperationResult != OperationResult.Success) {
					this.storedValue = 0;
					this.TypedSegments.SetValue(0, false);
				} else {
					// On success the cache takes the segment value as it ends up after SetValue,
					// so a value the segments adjusted is cached in adjusted form; an empty result
					// caches 0.
					this.storedValue = this.Value.HasValue ? (decimal)this.Value : 0;
				}

				var signPrefix = this.Fields[0] as NumberSignPrefixField;
				var integerPart = this.Fields[1] as NumberIntegerPartField;
				var decimalPart = this.Fields[3] as NumberDecimalPartField;
				var signSuffix = this.Fields[4] as NumberSignSuffixField;

				if (signPrefix.Segment != null) {
					if (signPrefix.CachedSignState != signPrefix.SignState) {
						signPrefix.CachedSignState = signPrefix.SignState;
						fieldsChanged = true;
					}
				}
				var sgmtInteger = integerPart.Segment as IntegerSegment;
				if (sgmtInteger != null) {
					var str = integerPart.DisplayText;
					integerPart.DisplayText = sgmtInteger.Text;
					integerPart.CachedValue = sgmtInteger.Value.HasValue ? sgmtInteger.Value.Value : 0m;
					if (integerPart.DisplayText != str) {
						fieldsChanged = true;
					}
				}

				var sgmtDecimal = decimalPart.Segment as FractionSegment;
				if (sgmtDecimal != null) {
					var str = decimalPart.EditingText;
					decimalPart.EditingText = sgmtDecimal.Text;
					decimalPart.PendingDecimalValue = sgmtDecimal.Value.HasValue ? sgmtDecimal.Value.Value : 0m;
					if (decimalPart.EditingText != str) {
						fieldsChanged = true;
					}
				}

				if (signSuffix.Segment != null) {
					if (signSuffix.CachedSignState != signSuffix.SignState) {
						signSuffix.CachedSignState = signSuffix.SignState;
						fieldsChanged = true;
					}
				}
				// Marks the operation as failed, so the after-execute handler's text-refresh
				// branch, which needs the Fail bit clear, does not run for this internal sync.
				context.OperationResult = OperationResult.Fail;
			}), true, false);
		} catch {
			fieldsChanged = true;
		} finally {
			SegmentsActionExecutor.Unlock();
			isSettingStoredValue = false;
			var dummy = fieldsChanged; //just to eliminate compile warning
		}
	}

	//controls
	private NumberSpinSettings spinSettings = null;

	//system-related property
	internal bool IsValueUpdating {
		get { return isValueUpdating; }
	}
	/// <summary>
	/// CommitFieldsInput tests this rather than FieldsActive, so a subclass can widen or narrow
	/// when committing is allowed.
	/// </summary>
	protected virtual bool IsFieldsEditing {
		get {
			return FieldsActive;
		}
	}
	public bool FieldsActive {
		get { return fieldsActive; }
		// Acts only on a real change: each field redraws its text for the new mode, and the caret
		// is placed again only if the control is active and a field has focus.
		set {
			if (fieldsActive != value) {
				fieldsActive = value;
				if (HasFields) {
					foreach (Field f in Fields) {
						f.RefreshText();
					}
				}
				if (this.UiScope.IsActive && ActiveField != null) {
					UpdateCaretOnField(ActiveField);
				}
			}
		}
	}

	//user
	public decimal StoredValue {
		get { return storedValue; }
		set {
			ApplyStoredValue(value);
			if (FieldsActive && HasFields) {
				foreach (Field f in Fields) {
					f.RefreshText();
				}
			}
		}
	}

	//input processing
	internal void CommitFieldsInput() {
		if (IsFieldsEditing) {
			try {
				isCommittingInput = true;
				NeedCheckModified = true;
				var context = SegmentsActionExecutor.Execute(new OperationCallback(this.ApplyFieldsText), true, true);
				NeedCheckModified = false;
				var t = (context.OperationResult & OperationResult.Fail) != OperationResult.Fail;
				if (t && CanExitOnLastChar) {
					OnKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
				}
			} finally {
				isCommittingInput = false;
			}
		}
	}

	//read-only properties for hiding Segments property
	internal decimal FieldsValue {
		get {
			if (Value.HasValue) {
				NumberSignPrefixField signPrefix = this.Fields[0] as NumberSignPrefixField;
				SignState signState = signPrefix.ParsedSignState;

				NumberIntegerPartField integerPart = this.Fields[1] as NumberIntegerPartField;
				decimal integerValue = integerPart.ParsedValue;

				NumberDecimalPartField decimalPart = this.Fields[3] as NumberDecimalPartField;
				decimal decimalValue = decimalPart.ParsedDecimal;

				if (signState == SignState.Negative) {
					return decimal.Negate(integerValue + decimalValue);
				} else {
					return integerValue + decimalValue;
				}
			} else {
				return this.StoredValue;
			}
		}
	}

	/// <summary>
	/// Asks the control to coerce FieldSetProperty when no field set exists yet; if FieldSet is
	/// still null afterwards, the FieldsInternal read throws.
	/// </summary>
	internal override FieldCollection Fields {
		get {
			if (numberControl.FieldSet == null) {
				numberControl.CoerceValue(GcNumber.FieldSetProperty);
			}
			return numberControl.FieldSet.FieldsInternal;
		}
	}

	/// <summary>
	/// Unlike Fields, this never triggers coercion, so it is the check to use before touching
	/// Fields when no set may exist.
	/// </summary>
	internal override bool HasFields {
		get {
			return numberControl.FieldSet != null && numberControl.FieldSet.HasFields;
		}
	}

	/// <summary>
	/// Rewrites four delete-key entries in the action type table of the executor built in the
	/// constructor, and returns that same instance on every call.
	/// </summary>
	protected override SegmentEditor CreateSegmentsActionExecutor() {
		actionExecutor.ActionTypes[ActionRegistry.DeleteLeftActionKey] = typeof(SegmentsInsertAction);
		actionExecutor.ActionTypes[ActionRegistry.DeleteRightActionKey] = typeof(SegmentsDeleteAction);
		actionExecutor.ActionTypes[ActionRegistry.DeleteLeftWordActionKey] = typeof(SegmentsCharInputAction);
		actionExecutor.ActionTypes[ActionRegistry.DeleteRightWordActionKey] = typeof(SegmentsSelectAction);
		return actionExecutor;
	}

	/// <summary>
	/// Lazily creates the settings with a double-checked lock on this, so concurrent first reads
	/// share a single NumberSpinSettings instance.
	/// </summary>
	internal override SpinController Spin {
		get {
			if (spinSettings == null) {
				lock (this) {
					if (spinSettings == null) {
						spinSettings = new NumberSpinSettings();
					}
				}
			}
			return spinSettings;
		}
	}

	internal NumberSpinSettings NumberSpin {
		get { return Spin as NumberSpinSettings; }
	}

	//value operation control
	public decimal? Value {
		get { return TypedSegments.Value; }
		// A positive value in Negative mode or a negative value in Positive mode becomes null, so
		// 5 under Negative clears the editor; zero passes in every mode.
		set {
			decimal? newValue = value;
			//用于处理正负值控制字符状态不匹配
			if (value.HasValue && value.Value > 0
				&& ValueSign == ValueSignControl.Negative) {
				newValue = default(decimal?);
			}
			if (value.HasValue && value.Value < 0
				&& ValueSign == ValueSignControl.Positive) {
				newValue = default(decimal?);
			}
			OperationContext context = null;
			SegmentsActionExecutor.Lock();
			// The set runs while the executor is locked. If it throws, the control is re-synced to
			// whatever the segments hold, and Unlock in finally releases the lock.
			try {
				context = SetValueCore(newValue);
			} catch {
				numberControl.SetValueInternal(this.Value);
			} finally {
				SegmentsActionExecutor.Unlock();
			}

			OnValueSetCompleted(context);

			// context is null when SetValueCore saw no numeric change, so pending events and the
			// lastValue update happen only for real changes made outside CommitFieldsInput.
			if (context != null && !isCommittingInput) {
				RaisePendingEvents(context);
				lastValue = Value;
			}
		}
	}

	/// <summary>
	/// The format ceiling is IntegerFormat.MaxDigits nines, a point, then nines for the decimal
	/// digits, capped so the total stays within DigitFormatter.MaxTotalDigits. For example, 3
	/// integer and 2 decimal digits give 999.99 when the total allows 5. The lower of that ceiling
	/// and currentMaxValue is returned. In Negative mode a positive result becomes zero with scale
	/// DecimalFormat.Length, for example 0.00.
	/// </summary>
	public decimal MaxValue {
		get {
			decimal value;
			var str = new string('9', TypedSegments.IntegerFormat.MaxDigits) + "." + new string('9', Math.Min(DigitFormatter.MaxTotalDigits - TypedSegments.IntegerFormat.MaxDigits, TypedSegments.DecimalFormat.MaxDigits));
			if (!decimal.TryParse(str, out value)) {
				value = decimal.MaxValue;
			}
			if (currentMaxValue <= value) {
				value = currentMaxValue;
			}
			if (ValueSign == ValueSignControl.Negative) {
				if (value > 0) {
					return new decimal(0, 0, 0, false, (byte)TypedSegments.DecimalFormat.Length);
				} else {
					return value;
				}
			} else {
				return value;
			}
		}
		// Keeps the request only when it is below the format ceiling and not below MinValue; a
		// request under MinValue becomes MinValue, and anything else keeps the ceiling. With
		// ceiling 999.99 and MinValue -10, a request of 5000 stores 999.99 and -20 stores -10.
		set {
			decimal maxValue;
			var str = new string('9', TypedSegments.IntegerFormat.MaxDigits) + "." + new string('9', Math.Min(DigitFormatter.MaxTotalDigits - TypedSegments.IntegerFormat.MaxDigits, TypedSegments.DecimalFormat.MaxDigits));
			if (!decimal.TryParse(str, out maxValue)) {
				maxValue = decimal.MaxValue;
			}
			if (value < maxValue && value >= MinValue) {
				maxValue = value;
			} else if (value < MinValue) {
				maxValue = MinValue;
			}

			//设置最大值尽量使用大值
			if (maxValue > MaxDecimalLimit) {
				maxValue = MaxDecimalLimit;
			}

			currentMaxValue = maxValue;
		}
	}
	/// <summary>
	/// Mirrors MaxValue with a negative floor such as -999.99 and the higher of that floor and
	/// currentMinValue; in Positive mode a negative result becomes a zero carrying
	/// DecimalFormat.Length as its scale.
	/// </summary>
	public decimal MinValue {
		get {
			decimal value;
			var str = "-" + new string('9', TypedSegments.IntegerFormat.MaxDigits) + "." + new string('9', Math.Min(DigitFormatter.MaxTotalDigits - TypedSegments.IntegerFormat.MaxDigits, TypedSegments.DecimalFormat.MaxDigits));
			if (!decimal.TryParse(str, out value)) {
				value = decimal.MinValue;
			}
			if (currentMinValue >= value) {
				value = currentMinValue;
			}

			if (ValueSign == ValueSignControl.Positive) {
				if (value < 0) {
					return new decimal(0, 0, 0, false, (byte)TypedSegments.DecimalFormat.Length);
				} else {
					return value;
				}
			} else {
				return value;
			}
		}
		// Keeps the request only when it is above the format floor and not above MaxValue; a
		// request over MaxValue becomes MaxValue, then the result is raised to at least
		// MinDecimalLimit.
		set {
			decimal minValue;
			var str = "-" + new string('9', TypedSegments.IntegerFormat.MaxDigits) + "." + new string('9', Math.Min(DigitFormatter.MaxTotalDigits - TypedSegments.IntegerFormat.MaxDigits, TypedSegments.DecimalFormat.MaxDigits));
			if (!decimal.TryParse(str, out minValue)) {
				minValue = decimal.MinValue;
			}
			if (value > minValue && value <= MaxValue) {
				minValue = value;
			} else if (value > MaxValue) {
				minValue = MaxValue;
			}

			//设置最小值尽量使用小值
			if (minValue < MinDecimalLimit) {
				minValue = MinDecimalLimit;
			}

			currentMinValue = minValue;
		}
	}

	/// <summary>
	/// Truncation goes toward zero, so -3.7 gives -3, and FractionPart then gives -3.7 - (-3) =
	/// -0.7, keeping the sign.
	/// </summary>
	public decimal? IntegerPart {
		get {
			var currentValue = Value;
			if (currentValue.HasValue) {
				return decimal.Truncate(currentValue.Value);
			} else {
				return null;
			}
		}
	}

	public decimal? FractionPart {
		get {
			var currentValue = Value;
			if (currentValue.HasValue) {
				return currentValue.Value - decimal.Truncate(currentValue.Value);
			} else {
				return null;
			}
		}
	}

	public ValueSignControl ValueSign {
		get { return TypedSegments.ValueSign; }
		// The new sign mode is set and the current value is validated in one executor operation.
		// The StoredValue check afterwards therefore sees the new mode: a stored value of the
		// wrong sign becomes 0, otherwise it follows the control's RecommendedValue.
		set {
			if (value != ValueSign) {
				SegmentsActionExecutor.Execute(new OperationCallback((instance, context) => {
					this.TypedSegments.ValueSign = value;
					this.CommitValue(this.Value, true);
				}), false, true, false);

				if (StoredValue > 0 && ValueSign == ValueSignControl.Negative || StoredValue < 0 && ValueSign == ValueSignControl.Positive) {
					StoredValue = 0;
				} else if (StoredValue != numberControl.RecommendedValue) {
					StoredValue = numberControl.RecommendedValue;
				}
			}
		}
	}

	public SignState CurrentSignState {
		get { return TypedSegments.SignState; }
	}

	/// <summary>
	/// Null when Segments is not a DigitFormatter; most members dereference it unchecked, so the
	/// segment model must be a DigitFormatter.
	/// </summary>
	internal DigitFormatter TypedSegments {
		get { return this.Segments as DigitFormatter; }
	}

	public override AlternateTextDisplay DisplayAlternateTextManager {
		get { return displayAlternateTextManager; }
	}

	public override DisplayController2 DisplayController {
		get { return displayController; }
	}
	/// <summary>
	/// Set after a digit spin and cleared at the end of each after-execute pass.
	/// </summary>
	private bool needsFieldsRefresh = false;
	internal bool NeedsFieldsRefresh {
		get { return needsFieldsRefresh; }
		set { needsFieldsRefresh = value; }
	}

	private bool isSettingStoredValue = false;
	private bool IsSettingStoredValue {
		get { return isSettingStoredValue; }
		set { isSettingStoredValue = value; }
	}

	public bool SegmentsEnabled {
		get {
			return TypedSegments.SegmentsEnabled;
		}
		set { TypedSegments.SegmentsEnabled = value; }
	}

	/// <summary>
	/// The lower of the segment model's maximum and the control's MaxValue rounded down to the
	/// decimal digits, so a control maximum of 10.129 with 2 digits becomes 10.12 and stays
	/// reachable.
	/// </summary>
	internal decimal EffectiveMaxValue {
		get {
			return Math.Min(TypedSegments.MaxValue, RoundToDigits(numberControl.MaxValue, TypedSegments.DecimalFormat.MaxDigits, false));
		}
	}

	/// <summary>
	/// Rounds the control minimum up, so -10.129 with 2 digits becomes -10.12; the value stays
	/// inside the original bound.
	/// </summary>
	internal decimal EffectiveMinValue {
		get {
			return Math.Max(TypedSegments.MinValue, RoundToDigits(numberControl.MinValue, TypedSegments.DecimalFormat.MaxDigits, true));
		}
	}

	/// <summary>
	/// Clamps the integer part to as many nines as IntegerFormat.MaxDigits allows, so 12345 with 3
	/// digits becomes 999 and any value becomes 0 when 0 digits are allowed. Digit counts come from
	/// ToString lengths of absolute values; the fractional text includes a leading "0.", hence the
	/// +2. For example, 0.12345 has length 7, which exceeds 2 + 2, so it rounds to 0.12.
	/// </summary>
	private decimal FitToDigits(decimal value) {
		var integralPart = decimal.Truncate(value);
		var fractionalPart = value - integralPart;
		if (Math.Abs(integralPart).ToString().Length > TypedSegments.IntegerFormat.MaxDigits) {
			if (TypedSegments.IntegerFormat.MaxDigits == 0) {
				integralPart = 0;
			} else if (integralPart >= 0) {
				integralPart = decimal.Parse(new string('9', TypedSegments.IntegerFormat.MaxDigits));
			} else {
				integralPart = decimal.Negate(decimal.Parse(new string('9', TypedSegments.IntegerFormat.MaxDigits)));
			}
		}

		if (Math.Abs(fractionalPart).ToString().Length > TypedSegments.DecimalFormat.MaxDigits + 2) {
			if (fractionalPart >= 0) {
				fractionalPart = decimal.Round(fractionalPart, TypedSegments.DecimalFormat.MaxDigits);
			} else {
				fractionalPart = decimal.Negate(decimal.Round(fractionalPart, TypedSegments.DecimalFormat.MaxDigits));
			}
		}

		return integralPart + fractionalPart;
	}

	/// <summary>
	/// For positive digits the integral part is split off, the fraction is scaled by 10^digits, any
	/// remainder is resolved by Ceiling (adjustFlag true) or Floor, and the result is scaled back.
	/// Trace for 10.129, 2, false: 0.129 becomes 12.9, floors to 12, becomes 0.12, and 10.12 is
	/// returned. For digits of zero or less no split happens; 1234, -2, true gives 12.34, ceils to
	/// 13, and returns 1300.
	/// </summary>
	public static decimal RoundToDigits(decimal value, int digits, bool adjustFlag) {
		decimal integralPart = 0;
		if (digits > 0) {
			integralPart = decimal.Truncate(value);
			value = value - integralPart;
		}

		var remaining = digits;
		while (remaining != 0) {
			if (remaining > 0) {
				value *= 10;
				remaining--;
			} else if (remaining < 0) {
				value /= 10;
				remaining++;
			}
		}
		var factionalPart = decimal.Truncate(value);
		if ((value - factionalPart) != 0) {
			if (adjustFlag) {
				value = decimal.Ceiling(value);
			} else {
				value = decimal.Floor(value);
			}
		}
		while (digits != 0) {
			if (digits > 0) {
				value = value / 10;
				digits--;
			} else if (digits < 0) {
				value = value * 10;
				digits++;
			}
		}
		if (integralPart != 0) {
			value = value + integralPart;
		}
		return value;
	}

	//spin operation control
	internal override bool CanSpin(bool byIncrement) {
		bool canSpin = false;
		SpinnableField fieldSpinable = GetSpinableField();
		switch (NumberSpin.SpinMode) {
			case NumberSpinMode.Digits:
				canSpin = CanSpinDigits(fieldSpinable, byIncrement);
				break;
			case NumberSpinMode.Field:
				if (fieldSpinable != null) {
					canSpin = CanSpinField(fieldSpinable, ((fieldSpinable as NumberIntegerPartField) != null ?
												(fieldSpinable as NumberIntegerPartField).SpinIncrement :
												(fieldSpinable as NumberDecimalPartField).SpinIncrement), byIncrement);
				}
				break;
			case NumberSpinMode.Value:
				canSpin = CanSpinValue(NumberSpin.Increment, byIncrement);
				break;
		}
		return canSpin;
	}

	/// <summary>
	/// Fails when the effective range is empty. Without Wrap it also fails when the value already
	/// sits on the bound it would move toward: with max 100 and Value 100, spinning up is refused.
	/// An empty value can always spin.
	/// </summary>
	private bool CanSpinValue(decimal value, bool byIncrement) {
		value = byIncrement ? value : -value;

		decimal minValue, maxValue;
		var canRangeEnabled = TryGetSpinRange(out minValue, out maxValue);

		var canSpin = true;
		if (canRangeEnabled) {
			if (!Spin.Wrap) {
				if (Value != null) {
					if (value > 0 && Value == maxValue || value < 0 && Value == minValue) {
						canSpin = false;
					}
				}
			}
		} else {
			canSpin = false;
		}

		return canSpin;
	}

	/// <summary>
	/// Uses the same range and bound test as CanSpinValue, and also requires the field to have at
	/// least one digit position.
	/// </summary>
	internal bool CanSpinField(SpinnableField field, decimal increment, bool byIncrement) {
		if (field != null) {
			decimal minValue, maxValue;
			var canRangeEnabled = TryGetSpinRange(out minValue, out maxValue);

			var canSpin = true;
			if (canRangeEnabled) {
				increment = byIncrement ? increment : -increment;
				if (!Spin.Wrap) {
					if (Value != null) {
						if (increment > 0 && Value == maxValue || increment < 0 && Value == minValue) {
							canSpin = false;
						}
					}
				}
				if (!HasSpinDigits(field)) {
					canSpin = false;
				}
			} else {
				canSpin = false;
			}

			return canSpin;
		}
		return false;
	}

	internal bool CanSpinDigits(SpinnableField field, bool byIncrement) {
		return (field != null) && HasSpinDigits(field);
	}

	/// <summary>
	/// True only for integer or decimal part fields with MaxDigits above zero; sign and separator
	/// fields never spin.
	/// </summary>
	private bool HasSpinDigits(SpinnableField field) {
		if (field != null) {
			var hasDigits = false;
			if (field as NumberIntegerPartField != null) {
				hasDigits = (field as NumberIntegerPartField).MaxDigits > 0;
			} else if (field as NumberDecimalPartField != null) {
				hasDigits = (field as NumberDecimalPartField).MaxDigits > 0;
			}
			return hasDigits;
		}
		return false;
	}

	/// <summary>
	/// Reports false for an inverted range, for example an effective minimum of 5 and maximum of 3,
	/// which blocks every value and field spin.
	/// </summary>
	private bool TryGetSpinRange(out decimal minValue, out decimal maxValue) {
		maxValue = EffectiveMaxValue;
		minValue = EffectiveMinValue;
		return minValue <= maxValue;
	}

	protected override void SegmentsActionExecutor_BeforeExecuteAction(object sender, OperationEventArgs2 e) {
		base.SegmentsActionExecutor_BeforeExecuteAction(sender, e);
	}

	/// <summary>
	/// The refresh branch runs only for operations that were not cancelled, left the Fail bit
	/// clear, and changed or announced text. The base handler runs only when the control has a
	/// FieldSet. ValueChanged needs both a new value and an unlocked executor, so locked sets such
	/// as the Value setter and ApplyStoredValue are silent here.
	/// </summary>
	protected override void SegmentsActionExecutor_AfterExecuteAction(object sender, OperationEventArgs2 e) {
		if ((!e.Context.Canceled) && ((e.Context.OperationResult & OperationResult.Fail) != OperationResult.Fail)) {
			if (e.Context.NotifyTextChanging || e.Context.OriginalText != this.TypedSegments.Text) {
				if (this.DisplayAlternateTextManager != null) {
					this.DisplayAlternateTextManager.UpdateText();
					if (!numberControl.IsActive) {
						if (DisplayController.IsEmpty) {
							DisplayController.ShowEmptyText();
						} else {
							DisplayController.ShowFormattedText();
						}
					}
				}
				UpdateFieldText();
			}
		}

		numberControl.UpdateDisplayState();

		if (this.UiScope != null && ((this.UiScope as GcNumber).FieldSet != null)) {
			base.SegmentsActionExecutor_AfterExecuteAction(sender, e);
		}

		if (e.Context.NotifyTextChanging || e.Context.OriginalText != this.TypedSegments.Text) {
			var currentValue = Value;
			if (lastValue != currentValue && SegmentsActionExecutor.IsUnlocked) {
				lastValue = currentValue;
				RaiseValueChanged(EventArgs.Empty);
			}
		}

		if (this.NeedsFieldsRefresh) {
			this.NeedsFieldsRefresh = false;
		}

		// Skipped during ApplyStoredValue so that syncing the stored value does not itself
		// re-coerce the recommended value.
		if (!this.IsSettingStoredValue) {
			this.UiScope.CoerceValue(GcNumber.RecommendedValueProperty);
		}
	}

	/// <summary>
	/// Refreshes input status only after an operation that announced text changes, succeeded, and
	/// runs while a FieldSet exists.
	/// </summary>
	protected override void SegmentsActionExecutor_ActionExecuted(object sender, OperationEventArgs2 e) {
		if ((e.Context.NotifyTextChanging) &&
			(!e.Context.Canceled) && ((e.Context.OperationResult & OperationResult.Fail) != OperationResult.Fail)) {
			if (this.UiScope != null && ((this.UiScope as GcNumber).FieldSet != null)) {
				UpdateInputStatus();
			}
		}
	}

	/// <summary>
	/// changed is captured before the sync below, because the sync overwrites lastValue. The
	/// control receives the segment value and any value it alters is written back. After the base
	/// handler, both sign fields redraw and display fields are told the editor is attached;
	/// ValueChanged is raised only when the executor is unlocked.
	/// </summary>
	protected override void SegmentsActionExecutor_TextChanged(object sender, EventArgs e) {
		var changed = false;
		if (numberControl != null && lastValue != this.Value) {
			changed = true;
		}
		if (!AreIdentical(this.Value, this.lastValue) && !numberControl.CoercesValue) {
			lastValue = this.Value;
			isValueUpdating = true;
			numberControl.SetValueInternal(this.Value);
			if (numberControl.Value != this.Value) {
				this.Value = numberControl.Value;
			}
			isValueUpdating = false;
		}

		base.SegmentsActionExecutor_TextChanged(sender, e);
		numberControl.FieldSet.SignPrefix.RefreshText();
		numberControl.FieldSet.SignSuffix.RefreshText();
		if (numberControl.DisplayFields != null) {
			foreach (DisplayField df in numberControl.DisplayFields) {
				df.OnEditorAttached();
			}
		}
		if (changed && SegmentsActionExecutor.IsUnlocked) {
			RaiseValueChanged(EventArgs.Empty);
		}

		numberControl.UpdateDisplayState();
	}
	protected internal override void OnAfterEditing() {
		base.OnAfterEditing();
	}

	/// <summary>
	/// e.NewValue must be a bool; true selects the whole text and false clears the highlight.
	/// </summary>
	internal override void OnHighlightTextChanged(DependencyPropertyChangedEventArgs e) {
		if ((bool)(e.NewValue)) {
			HighlightText = HighlightText.All;
		} else {
			HighlightText = HighlightText.None;
		}
	}

	/// <summary>
	/// Routes through this class's OnTextChanged, which also refreshes the recommended value via
	/// UpdateRangeState.
	/// </summary>
	internal override void RaiseTextChangedEvents(EventArgs e) {
		OnTextChanged(e);
	}

	//spin operation implementation
	public void SpinUpBy(decimal value) {
		if (TypedSegments.Segments.Count > 0) {
			SegmentsActionExecutor.Execute(new OperationCallback((instance, context) => {
				this.SpinByIncrement(value, true);
			}), false, true, true);
		}
		OnSpinUp(EventArgs.Empty);
	}
	public void SpinDownBy(decimal value) {
		if (TypedSegments.Segments.Count > 0) {
			SegmentsActionExecutor.Execute(new OperationCallback((instance, context) => {
				this.SpinByIncrement(value, false);
			}), false, true, true);
		}
		OnSpinDown(EventArgs.Empty);
	}

	//spin control
	protected override void ProcessSpin(bool byIncrement) {
		NumberSpinSettings ns = Spin as NumberSpinSettings;

		if (ns.SpinMode == NumberSpinMode.Value) {
			SpinByIncrement(ns.Increment, byIncrement);
		} else if (ns.SpinMode == NumberSpinMode.Digits) {
			SpinFieldDigit(byIncrement);
		} else {
			ProcessSpinByField(byIncrement);
		}
	}

	/// <summary>
	/// Does nothing without segments or with a zero increment; a downward spin negates the
	/// increment, and Wrap comes from the spin settings.
	/// </summary>
	protected void SpinByIncrement(decimal increment, bool byIncrement) {
		if (TypedSegments.Segments.Count <= 0) {
			return;
		}
		if (Math.Abs(increment) == 0) {
			return;
		}

		SpinValue(byIncrement ? increment : -increment, Spin.Wrap);
	}

	/// <summary>
	/// Changes the single digit under the caret of the focused integer or decimal field. A negative
	/// SpinIncrement is made positive and the direction is flipped, so positiveIncrement is always
	/// at least 1 below this point.
	/// </summary>
	protected void SpinFieldDigit(bool byIncrement) {
		if (TypedSegments.Segments.Count <= 0) {
			return;
		}
		var index = CaretPosition.SegmentIndex;
		if (index < 0 || !HasFields || index >= Fields.Count) {
			return;
		}

		NumberIntegerPartField integerField = null;
		NumberDecimalPartField decimalField = null;
		var positiveIncrement = 0;

		integerField = Fields[index] as NumberIntegerPartField;
		if (integerField != null) {
			if (integerField.SpinIncrement == 0) {
				return;
			}
			if (integerField.SpinIncrement < 0) {
				positiveIncrement = -integerField.SpinIncrement;
				byIncrement = !byIncrement;
			} else {
				positiveIncrement = integerField.SpinIncrement;
			}
		} else {
			decimalField = Fields[index] as NumberDecimalPartField;
			if (decimalField != null) {
				if (decimalField.SpinIncrement == 0) {
					return;
				}
				if (decimalField.SpinIncrement < 0) {
					positiveIncrement = -decimalField.SpinIncrement;
					byIncrement = !byIncrement;
				} else {
					positiveIncrement = decimalField.SpinIncrement;
				}
			} else {
				return;
			}
		}

		var increments = default(decimal);
		// A caret outside the text or on a non-digit, such as a group separator, ends the spin
		// without change.
		if (integerField != null) {
			var fieldText = integerField.Segment.Text;
			var selectionStart = integerField.Segment.SelectionEnd;
			if (selectionStart >= fieldText.Length || selectionStart < 0) {
				return;
			}

			var DigitAtCaret = 0;
			if (!int.TryParse(fieldText.Substring(selectionStart, 1), out DigitAtCaret)) {
				return;
			}

			var IncrementedValue = ComputeDigit(DigitAtCaret, positiveIncrement, byIncrement, Spin.Wrap);

			// When the leading digit would drop to 0 and the field holds more digits than
			// MinDigits, it becomes 1 or 9 instead. Because positiveIncrement is positive here,
			// spinning up gives 1 with Wrap and 9 without, and spinning down gives 9 with Wrap and
			// 1 without.
			if (IncrementedValue == 0 && selectionStart == 0) {
				if (fieldText.Replace(integerField.GroupSeparator.ToString(), "").Length > integerField.MinDigits) {
					if (byIncrement) {
						if ((Spin.Wrap && positiveIncrement > 0) || (!Spin.Wrap && positiveIncrement < 0)) {
							IncrementedValue = 1;
						} else {
							IncrementedValue = 9;
						}
					} else {
						if ((Spin.Wrap && positiveIncrement > 0) || (!Spin.Wrap && positiveIncrement < 0)) {
							IncrementedValue = 9;
						} else {
							IncrementedValue = 1;
						}
					}
				}
			}

			// The place value is the number of digits from the caret to the end, without
			// separators, minus one. For "1,234" with the caret on 2, "234" gives 2, so the weight
			// is 100, and spinning 2 up to 3 adds 100.
			selectionStart = fieldText.Substring(selectionStart).Replace(integerField.GroupSeparator.ToString(), "").Length;
			if (selectionStart > 0) {
				selectionStart--;
			}
			increments = (decimal)(IncrementedValue - DigitAtCaret) * (decimal)Math.Pow(10, selectionStart);
		} else if (decimalField != null) {
			var fieldText = decimalField.Segment.Text;
			var selectionStart = decimalField.Segment.SelectionEnd;
			if (selectionStart < 0 || selectionStart >= fieldText.Length) {
				return;
			}

			var DigitAtCaret = 0;
			if (!int.TryParse(fieldText.Substring(selectionStart, 1), out DigitAtCaret)) {
				return;
			}

			var IncrementedValue = ComputeDigit(DigitAtCaret, positiveIncrement, byIncrement, Spin.Wrap);
			// Decimal digits weigh 10^-(index+1): for text "50" with the caret on the 0, spinning
			// up by 1 adds 0.01.
			selectionStart += 1;
			increments = (decimal)(IncrementedValue - DigitAtCaret) * (decimal)Math.Pow(10, -selectionStart);
		}

		// For negative numbers the delta is negated so the shown digit moves as asked: -1234 with
		// the hundreds digit spun up becomes -1334.
		if (CurrentSignState == SignState.Negative) {
			increments = increments * (-1);
		}

		// An empty value counts as 0; the sum is rounded to the decimal digits, set into the
		// segments, and the caret is put back where it was.
		var newValue = (Value != null ? Value.Value : 0) + increments;
		newValue = decimal.Round(newValue, TypedSegments.DecimalFormat.MaxDigits, MidpointRounding.AwayFromZero);
		var position = TypedSegments.SelectionEnd;
		TypedSegments.SetValue(newValue, true);
		TypedSegments.SetSelection(position, position);
		NeedsFieldsRefresh = true;
	}

	/// <summary>
	/// Clamps the digit to the range 0 to 9, and wraps only from the exact end digit. With rotate,
	/// 9 up by 1 gives 0, but 8 up by 3 gives 9; 0 down gives 9, but 2 down by 5 gives 0. An
	/// increment of 0 returns 0.
	/// </summary>
	private int ComputeDigit(int digitValue, int increment, bool byIncrement, bool rotate) {
		var newDigitValue = 0;
		if ((byIncrement && increment > 0) || (!byIncrement && increment < 0)) {
			increment = increment > 0 ? increment : -increment;
			if (increment + digitValue > 9) {
				if (digitValue == 9 && rotate == true) {
					newDigitValue = 0;
				} else {
					newDigitValue = 9;
				}
			} else {
				newDigitValue = increment + digitValue;
			}
		} else if ((!byIncrement && increment > 0) || (byIncrement && increment < 0)) {
			increment = increment > 0 ? increment : -increment;
			if (digitValue - increment < 0) {
				if (digitValue == 0 && rotate == true) {
					newDigitValue = 9;
				} else {
					newDigitValue = 0;
				}
			} else {
				newDigitValue = digitValue - increment;
			}
		}
		return newDigitValue;
	}

	/// <summary>
	/// An inverted effective range clears the value. At the bound being moved toward, the value
	/// wraps to the other bound when rotate is set and otherwise stays unchanged. A value already
	/// outside the range jumps to the minimum when going up or the maximum when going down, and an
	/// overshoot or OverflowException lands on the bound. With range 0 to 10, 9 plus 5 gives 10.
	/// </summary>
	internal void SpinValue(decimal increment, bool rotate) {
		if (increment == 0) {
			return;
		}

		decimal? value = default(decimal?);
		var v = Value;
		var maxValue = EffectiveMaxValue;
		var minValue = EffectiveMinValue;
		if (maxValue < minValue) {
			value = default(decimal?);
		} else {
			if (v != null) {
				value = v.Value;
				if (increment > 0) {
					if (value == maxValue) {
						if (rotate) {
							value = minValue;
						} else {
							return;
						}
					} else if (value > maxValue || value < minValue) {
						value = minValue;

					} else {
						try {
							value = value + increment;
							if (value > maxValue || value < minValue) {
								if (v.Value >= minValue && v.Value <= maxValue) {
									value = maxValue;
								} else {
									value = minValue;
								}
							}
						} catch (System.OverflowException) {
							value = maxValue;
						}
					}

				} else {
					if (value == minValue) {
						if (rotate) {
							value = maxValue;
						} else {
							return;
						}
					} else if (value > maxValue || value < minValue) {
						value = maxValue;

					} else {
						try {
							value = value + increment;
							if (value < minValue || value > maxValue) {
								if (v.Value >= minValue && v.Value <= maxValue) {
									value = minValue;
								} else {
									value = maxValue;
								}
							}
						} catch (System.OverflowException) {
							value = minValue;
						}
					}

				}
			} else {
				// An empty value starts from the minimum when spinning up and from the maximum
				// when spinning down.
				if (increment >= 0) {
					value = minValue;
				} else {
					value = maxValue;
				}
			}

			// Rounding uses AwayFromZero at the decimal digit count, so the result always fits the
			// decimal field.
			value = decimal.Round(value.Value, TypedSegments.DecimalFormat.MaxDigits, MidpointRounding.AwayFromZero);
		}
		var position = TypedSegments.SelectionEnd;
		TypedSegments.SetValue(value, true);
		TypedSegments.SetSelection(position, position);
	}

	/// <summary>
	/// When the control's value lies outside MinValue/MaxValue, Redo is called on the executor and
	/// input status is refreshed; the executor's saved state is cleared in every case.
	/// </summary>
	internal void RestoreIfOutOfRange() {
		var control = (UiScope as GcNumber);
		if (control.Value != null) {
			if (control.Value.Value < MinValue || control.Value.Value > MaxValue) {
				SegmentsActionExecutor.Redo();
				UpdateInputStatus();
			}
		}
		SegmentsActionExecutor.ClearSavedState();
	}

	public void SetZero() {
		SegmentsActionExecutor.Execute(new OperationCallback(ApplyZeroValue), false, true);
	}

	public void InsertThreeZeros() {
		SegmentsActionExecutor.Execute(new OperationCallback(ApplyThreeZeros), true, true);
	}

	/// <summary>
	/// The sign changes through ProcessCharKey, like a typed key, so the usual input path and its
	/// validation run. An empty value with no sign gets a minus; a non-empty unsigned value is left
	/// as it is.
	/// </summary>
	public void ToggleSign() {
		var oldSelectionStart = this.SelectionStart;
		var oldSelectionLength = this.SelectionLength;
		var oldPartEndBeforeMethodCall = this.TypedSegments.SelectionStart;
		var oldPartStartBeforeMethodCall = this.TypedSegments.SelectionEnd;
		switch (this.TypedSegments.SignState) {
			case SignState.None:
				if (!this.Value.HasValue) {
					this.ProcessCharKey('-');
				}
				break;
			case SignState.Positive:
				this.ProcessCharKey('-');
				break;
			case SignState.Negative:
				this.ProcessCharKey('+');
				break;
		}
		// SelectionChanged is raised only when the editor-level selection moved while the
		// segment-level selection kept its values, so the notification is not doubled.
		if ((oldSelectionStart != this.SelectionStart) || (oldSelectionLength != this.SelectionLength)) {
			if ((oldPartEndBeforeMethodCall == this.TypedSegments.SelectionStart)
				&& (oldPartStartBeforeMethodCall == this.TypedSegments.SelectionEnd)) {
				this.OnSelectionChanged(new EventArgs());
			}
		}
	}

	#region command binding
	#region internal methods
	/// <summary>
	/// Registers once per type hierarchy: a type already covered by itself or a registered base
	/// returns early, and registering a base after one of its derived types throws
	/// InvalidOperationException. Only the bookkeeping is inside the lock; the drop-down toggle is
	/// bound to Alt+Up, Alt+Down and F4, and the other commands are bound only when startSignUsed
	/// is true.
	/// </summary>
	[System.Security.SecuritySafeCriticalAttribute, System.Security.SecurityCriticalAttribute]
	public static void RegisterCommands(Type type, bool startSignUsed) {
		lock (registeredTypes) {
			for (int i = 0; i < registeredTypes.Count; ++i) {
				if (registeredTypes[i].IsAssignableFrom(type)) {
					return;
				}

				if (type.IsAssignableFrom(registeredTypes[i])) {
					throw new InvalidOperationException(SR.GetString("CanNotRegisterCommandHandler", registeredTypes[i].Name, type.Name));
				}
			}

			registeredTypes.Add(type);
		}

		CommandBindingHelper.RegisterCommandBinding(
			type,
			GcNumber.SwitchDropDownCommand,
			ExecuteToggleDropDown,
			CanExecuteToggleDropDown,
			new KeyGesture(Key.Up, ModifierKeys.Alt),
			new KeyGesture(Key.Down, ModifierKeys.Alt),
			new KeyGesture(Key.F4));

		if (startSignUsed) {
			CommandManager.RegisterClassCommandBinding(type, new CommandBinding(GcNumber.ThreeZeroCommand, ExecuteThreeZero, CanExecuteThreeZero));
			CommandManager.RegisterClassCommandBinding(type, new CommandBinding(FieldsEditingCommands.Clear, OnClearCommandExecuted, OnClearCommandCanExecute));
			CommandBindingHelper.RegisterCommandBinding(type, GcNumber.SetZeroCommand, ExecuteSetZero, CanExecuteSetZero, CommandBindingHelper.ParseKeyGesture(SR.GetString("GcNumber.SetZero"), SR.GetString("GcNumber.SetZeroDisplayString")));
			CommandBindingHelper.RegisterCommandBinding(type, GcNumber.SwitchSignCommand, ExecuteSwitchSign, CanExecuteSwitchSign);
			CommandBindingHelper.RegisterCommandBinding(type, GcNumber.ApplyRecommendedValueCommand, OnApplyRecommendedValueExecuted, OnApplyRecommendedValueCanExecute,
				CommandBindingHelper.CreateKeyGesture(Key.Enter, ModifierKeys.Control));
		}
	}

	/// <summary>
	/// Runs only for an editable, enabled editor whose event source lies within its scope and which
	/// is not in IME composition; otherwise the event stays unhandled for other bindings.
	/// </summary>
	internal static void ExecuteSetZero(object sender, ExecutedRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.Enabled
			&& editor.IsSourceInScope(e.Source)
			&& !editor.IsInIMEProcessing) {
			new SetZeroAction(editor).Run();
			e.Handled = true;
		}
	}

	/// <summary>
	/// Only grants execution; when the editor is missing, read-only or disabled, CanExecute is left
	/// untouched and the event is not marked handled.
	/// </summary>
	internal static void CanExecuteSetZero(object sender, CanExecuteRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.Enabled) {
			e.CanExecute = true;
			e.Handled = true;
		}
	}

	internal static void ExecuteThreeZero(object sender, ExecutedRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.Enabled
			&& editor.IsSourceInScope(e.Source)
			&& !editor.IsInIMEProcessing) {
			new InsertThreeZerosAction(editor).Run();
			e.Handled = true;
		}
	}

	internal static void CanExecuteThreeZero(object sender, CanExecuteRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.Enabled) {
			e.CanExecute = true;
			e.Handled = true;
		}
	}

	/// <summary>
	/// Checks read-only state and event source only; Enabled and IME state are not tested here,
	/// although CanExecuteSwitchSign requires Enabled.
	/// </summary>
	internal static void ExecuteSwitchSign(object sender, ExecutedRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.IsSourceInScope(e.Source)) {
			new ToggleSignAction(editor).Run();
			e.Handled = true;
		}
	}

	internal static void CanExecuteSwitchSign(object sender, CanExecuteRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& !editor.ReadOnly
			&& editor.Enabled) {
			e.CanExecute = true;
			e.Handled = true;
		}
	}

	private static void OnApplyRecommendedValueExecuted(object sender, ExecutedRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& editor.Enabled
			&& !editor.ReadOnly
			&& !editor.IsInIMEProcessing) {
			new CommitInputAction(editor).Run();
			e.Handled = true;
		}
	}

	/// <summary>
	/// Ctrl+Enter commits only while the control is active with fields in editing mode, on top of
	/// the usual enabled and editable checks.
	/// </summary>
	private static void OnApplyRecommendedValueCanExecute(object sender, CanExecuteRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& editor.Enabled
			&& !editor.ReadOnly
			&& editor.UiScope.IsActive
			&& editor.FieldsActive) {
			e.Handled = true;
			e.CanExecute = true;
		}
	}
	#endregion

	#region nested class
	/// <summary>
	/// Base for the command actions; Editor is null when the owner is not a NumberFieldsEditor.
	/// </summary>
	public abstract class EditorAction : AbstractFieldsEditorAction {
		public EditorAction(NumberFieldsEditor editor)
			: base(editor) {
		}

		public NumberFieldsEditor Editor {
			get {
				return Owner as NumberFieldsEditor;
			}
		}
	}

	protected class SetZeroAction : EditorAction {
		public SetZeroAction(NumberFieldsEditor editor)
			: base(editor) {
		}

		/// <summary>
		/// Skipped while the drop-down is open. When the control is not active, the zero is
		/// validated and committed at once through CommitValue. The caret reset is queued at
		/// Background priority, so it runs after the current call and after higher-priority
		/// dispatcher work.
		/// </summary>
		public override void Run() {
			if (IgnoreActionWhenDropDownOpen) {
				return;
			}
			Editor.NeedCheckModified = true;
			try {
				Editor.SetZero();
				if (!Editor.UiScope.IsActive) {
					Editor.CommitValue(Editor.Value, false);
				}
			} finally {
				Editor.NeedCheckModified = false;
			}
			Editor.UiScope.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
				if (Editor.ActiveField != null) {
					Editor.ActiveField.ResetCaretPosition();
					Editor.UpdateCaret();
				}
			}));
		}
	}

	protected class InsertThreeZerosAction : EditorAction {
		public InsertThreeZerosAction(NumberFieldsEditor editor)
			: base(editor) {
		}

		/// <summary>
		/// Uses the same flow as SetZeroAction: modification tracking during the insert, an
		/// immediate commit when inactive, and a queued caret reset.
		/// </summary>
		public override void Run() {
			if (IgnoreActionWhenDropDownOpen) {
				return;
			}
			Editor.NeedCheckModified = true;
			try {
				Editor.InsertThreeZeros();
				if (!Editor.UiScope.IsActive) {
					Editor.CommitValue(Editor.Value, false);
				}
			} finally {
				Editor.NeedCheckModified = false;
			}
			Editor.UiScope.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
				if (Editor.ActiveField != null) {
					Editor.ActiveField.ResetCaretPosition();
					Editor.UpdateCaret();
				}
			}));
		}
	}

	protected class ToggleSignAction : EditorAction {
		public ToggleSignAction(NumberFieldsEditor editor)
			: base(editor) {
		}

		/// <summary>
		/// Unlike the zero actions, this queues no caret reset, so the caret stays where ToggleSign
		/// left it.
		/// </summary>
		public override void Run() {
			if (IgnoreActionWhenDropDownOpen) {
				return;
			}
			Editor.NeedCheckModified = true;
			try {
				Editor.ToggleSign();
				if (!Editor.UiScope.IsActive) {
					Editor.CommitValue(Editor.Value, false);
				}
			} finally {
				Editor.NeedCheckModified = false;
			}
		}
	}

	protected class CommitInputAction : EditorAction {
		public CommitInputAction(NumberFieldsEditor editor)
			: base(editor) {
		}

		/// <summary>
		/// Commits the typed field text; when the control is not active, the value is also
		/// validated through CommitValue.
		/// </summary>
		public override void Run() {
			if (IgnoreActionWhenDropDownOpen) {
				return;
			}
			Editor.NeedCheckModified = true;
			try {
				Editor.CommitFieldsInput();
				if (!Editor.UiScope.IsActive) {
					Editor.CommitValue(Editor.Value, false);
				}
			} finally {
				Editor.NeedCheckModified = false;
			}
		}
	}
	#endregion
	#endregion

	#region internal methods
	/// <summary>
	/// Copies the editor text to the control only when the operation changed it, and syncs the
	/// control value. It then calls base.OnSetTextCompleted directly, so this class's
	/// OnSetTextCompleted override, with its alternate-text updates, is not run for Value sets.
	/// </summary>
	private void OnValueSetCompleted(OperationContext context) {
		if ((context != null) && (context.OriginalText != this.Text)
			&& (this.UiScope.Text != this.Text)) {
			this.UiScope.SetTextInternal(this.Text);
		}

		var numberEditor = TypedSegments;
		if (numberEditor != null) {
			if (numberEditor.Value != numberControl.Value) {
				numberControl.SetValueInternal(numberEditor.Value);
			}
		}

		if (numberControl.DisplayFields != null) {
			foreach (DisplayField df in numberControl.DisplayFields) {
				df.OnEditorAttached();
			}
		}
		base.OnSetTextCompleted(context);
	}

	/// <summary>
	/// Alternate texts are refreshed only while the control is inactive, when they are shown in
	/// place of the fields.
	/// </summary>
	internal override void OnSetTextCompleted(OperationContext context) {
		var numberEditor = TypedSegments;
		if (numberEditor != null) {
			if (Value != numberControl.Value) {
				numberControl.SetValueInternal(Value);
			}
		}
		if (numberControl.DisplayFields != null) {
			foreach (DisplayField df in numberControl.DisplayFields) {
				df.OnEditorAttached();
			}
		}
		if (!this.UiScope.IsActive) {
			AlternateTextManager.UpdateText();
			DisplayAlternateTextManager.UpdateText();
		}
		base.OnSetTextCompleted(context);
	}

	/// <summary>
	/// Returns null without running an operation when the numeric value is equal; nullable decimal
	/// equality ignores scale, so 1.0 to 1.00 counts as no change. When the control coerces, its
	/// coerced value is used, with the second argument true when keyboard focus is outside. The
	/// range validation result is ORed into the operation result.
	/// </summary>
	private OperationContext SetValueCore(decimal? value) {
		OperationContext context = null;
		if (value != this.Value) {
			var coercedValue = value;
			if (numberControl.CoercesValue) {
				coercedValue = numberControl.CoerceValueInternal(value, !numberControl.IsKeyboardFocusWithin);
			}

			context = SegmentsActionExecutor.Execute(new OperationCallback((instance, opCtx) => {
				opCtx.OperationResult = this.TypedSegments.SetValue(coercedValue, false);
				this.TypedSegments.ResetSelection();
				opCtx.OperationResult = opCtx.OperationResult | this.RaiseSegmentsMaxMinValidateEvnet(true);
			}), false, true);
			foreach (Field f in Fields) {
				f.RefreshText();
			}
		}
		return context;
	}

	/// <summary>
	/// Compares all four bit words, so scale counts: 1.0 and 1.00 are equal numbers but have
	/// different low words (10 and 100) and return false. Two nulls are identical; a null and a
	/// value are not.
	/// </summary>
	private bool AreIdentical(decimal? value1, decimal? value2) {
		int[] bits1, bits2;
		if (value1.HasValue && value2.HasValue) {
			if (value1.Value == value2.Value) {
				bits1 = decimal.GetBits(value1.Value);
				bits2 = decimal.GetBits(value2.Value);
				return ((((((bits1[0] == bits2[0]) && (bits1[1] == bits2[1])) && (bits1[2] == bits2[2])) && true) && (bits1[3] == bits2[3])));
			}
			return false;
		}

		return (value1 == value2);
	}

	/// <summary>
	/// Same control sync as SegmentsActionExecutor_TextChanged, but ValueChanged is raised whenever
	/// the value changed, without the unlocked-executor test. Modified is set only when changes
	/// from drop-down submission count as modifications.
	/// </summary>
	internal override void OnRaisePendingTextChangedEvent(GrapeCity.Windows.Text.OperationContext e) {
		var changed = false;
		if (numberControl != null && lastValue != Value) {
			changed = true;
		}
		if (!AreIdentical(this.Value, this.lastValue) && !numberControl.CoercesValue) {
			lastValue = Value;
			isValueUpdating = true;
			numberControl.SetValueInternal(Value);
			if (numberControl.Value != Value) {
				Value = numberControl.Value;
			}
			isValueUpdating = false;
		}
		base.OnRaisePendingTextChangedEvent(e);
		if (changed && CheckModifiedOnDropDownValueSubmission) {
			Modified = true;
		}
		if (changed) {
			RaiseValueChanged(EventArgs.Empty);
		}
		if (numberControl.DisplayFields != null) {
			foreach (DisplayField df in numberControl.DisplayFields) {
				df.OnEditorAttached();
			}
		}
	}

	/// <summary>
	/// Checks the truncated magnitude against as many nines as the first IntegerSegment allows:
	/// with 3 digits, 999.99 passes and -1000 fails. With 0 digits only magnitudes below 1 pass,
	/// and with no IntegerSegment the result is false.
	/// </summary>
	internal bool IsWithinDigitRange(decimal value) {
		if (SegmentsActionExecutor == null || TypedSegments == null) {
			return false;
		}

		var ns_m = TypedSegments.Segments.FirstOfType<IntegerSegment>();
		if (ns_m != null) {
			var largestNum = ns_m.MaxDigits == 0 ? 0 : decimal.Parse(new string('9', ns_m.MaxDigits));
			return largestNum >= Math.Abs(decimal.Truncate(value));
		}

		return false;
	}

	/// <summary>
	/// Pads value with trailing zeros so it has as many fractional digits as the current Value.
	/// With Value 1.250, whose fraction text "0250" has length 4, an input of 3.5 ("05", length 2)
	/// becomes 3.500. An integral input of 3 gets a point added, giving 3.000. With no current
	/// value the input is returned unchanged.
	/// </summary>
	internal decimal AdjustToFieldScale(decimal value) {
		if (this.Value.HasValue) {
			var newValue = this.Value.Value;
			var newInputValue = value - decimal.Truncate(value);
			var formerValue = newValue - decimal.Truncate(newValue);
			var newInput = newInputValue.ToString().Replace(".", "");
			newInput = newInput.Replace("-", "");

			var former = formerValue.ToString().Replace(".", "");
			former = former.Replace("-", "");
			if (former.Length > newInput.Length) {
				var newResetValue = default(decimal);
				var appendZeroString = string.Empty;
				if (newInputValue == 0) {
					appendZeroString = value.ToString() + "." + new string('0', former.Length - newInput.Length);
				} else {
					appendZeroString = value.ToString() + new string('0', former.Length - newInput.Length);
				}
				if (decimal.TryParse(appendZeroString, out newResetValue)) {
					return newResetValue;
				}
			}
		}

		return value;
	}

	private decimal? PendingTransactionValue {
		get { return pendingTransactionValue; }
		set { pendingTransactionValue = value; }
	}

	private decimal? pendingTransactionValue = null;
	/// <summary>
	/// While the field set is rebuilt, the current value is saved and the segments hold 0;
	/// EndFieldSetTransaction restores the saved value and clears the target if it cannot be held.
	/// </summary>
	internal override void BeginFieldSetTransaction() {
		base.BeginFieldSetTransaction();
		if (this.Value != null && UiScope.IsInitialized) {
			PendingTransactionValue = Value;
			TypedSegments.SetValue(0, false);
		}
	}

	internal override void EndFieldSetTransaction(OperationContext context) {
		if (PendingTransactionValue != null && UiScope.IsInitialized) {
			SegmentsActionExecutor.Execute(new OperationCallback((instance, opContext) => {
				var data = instance as DigitFormatter;
				data.SetValue(PendingTransactionValue, false);
				if (!data.Value.HasValue) {
					instance.Clear();
				}
			}));
			PendingTransactionValue = null;
		}

		base.EndFieldSetTransaction(context);
	}

	/// <summary>
	/// The recommended value is re-coerced and field text redrawn only while fields are in editing
	/// mode.
	/// </summary>
	internal override void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e) {
		base.OnFieldsCollectionChanged(e);

		if (FieldsActive && HasFields) {
			numberControl.CoerceValue(GcNumber.RecommendedValueProperty);
			foreach (Field f in Fields) {
				f.RefreshText();
			}
		}
	}

	/// <summary>
	/// Detaches display fields that were removed and attaches new ones before refreshing text.
	/// Formatted text is shown only when not typing, and empty text wins over both.
	/// </summary>
	internal void OnDisplayFieldsChanged(NotifyCollectionChangedEventArgs e) {
		var input = InputContainer as FieldsInputContainer;
		if (input != null) {
			input.OnDisplayFieldsCollectionChanged(e);
		}

		if (e.OldItems != null) {
			foreach (var item in e.OldItems) {
				(item as DisplayField).DetachEditor();
			}
		}

		if (e.NewItems != null) {
			foreach (var item in e.NewItems) {
				(item as DisplayField).AttachEditor(this);
			}
		}

		DisplayAlternateTextManager.UpdateText();
		if (DisplayController.IsEmpty) {
			DisplayController.ShowEmptyText();
		} else if (!IsTyping) {
			DisplayController.ShowFormattedText();
		}
		foreach (DisplayField df in numberControl.DisplayFields) {
			df.OnEditorAttached();
		}
		Refresh();
	}

	/// <summary>
	/// Forces the result to Success, and raises TextChanging when text differs, before the pending
	/// events are raised; nothing happens until the control is initialized.
	/// </summary>
	protected override void TryRaisePendingEvents(OperationContext context) {
		if (UiScope.IsInitialized) {
			context.OperationResult = OperationResult.Success;
			if (context.OriginalText != Text) {
				OnTextChanging(new TextChangingEventArgs(false, this.Text));
			}
			RaisePendingEvents(context);
		}
	}
	/// <summary>
	/// Flips the drop-down state of the GcNumber owning the editor; the handler is skipped while
	/// IME processing is under way.
	/// </summary>
	internal static void ExecuteToggleDropDown(object sender, ExecutedRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement) as NumberFieldsEditor;
		if (editor != null
			&& editor.Enabled
			&& editor.IsSourceInScope(e.Source)
			&& !editor.IsIMEProcessing) {
			var numEditor = editor.UiScope as GcNumber;
			if (numEditor != null) {
				numEditor.IsDropDownOpen = !numEditor.IsDropDownOpen;
			}
			e.Handled = true;
		}
	}

	/// <summary>
	/// Works for any FieldsEditor, not only this type, and requires only that it is enabled.
	/// </summary>
	internal static void CanExecuteToggleDropDown(object sender, CanExecuteRoutedEventArgs e) {
		var editor = FieldsEditor.GetFieldsEditor(sender as FrameworkElement);
		if (editor != null && editor.Enabled) {
			e.CanExecute = true;
			e.Handled = true;
		}
	}

	/// <summary>
	/// Open only when the base reports open and the control's drop-down window exists and is open.
	/// </summary>
	internal override bool IsDropDownOpenInternal {
		get {
			var isDropDownWindowOpen = false;
			GcNumber numEditor = UiScope as GcNumber;
			if ((numEditor != null) && (numEditor.DropDownWindow != null)) {
				isDropDownWindowOpen = numEditor.DropDownWindow.IsOpen;
			}
			return base.IsDropDownOpenInternal && isDropDownWindowOpen;
		}
	}

	/// <summary>
	/// The limit and the validation range are clamped to MaxDecimalLimit, but MaxValue receives the
	/// raw request and applies its own clamping to the format ceiling and MinValue.
	/// </summary>
	public decimal MaxValueLimit {
		get {
			return maxValueLimit;
		}
		set {
			var maxval = Math.Min(value, MaxDecimalLimit);
			ValueRange.MaxValue = maxval;
			maxValueLimit = maxval;
			MaxValue = value;
		}
	}

	public decimal MinValueLimit {
		get {
			return minValueLimit;
		}
		set {
			var minval = Math.Max(value, MinDecimalLimit);
			ValueRange.MinValue = minval;
			minValueLimit = minval;
			MinValue = value;
		}
	}

	/// <summary>
	/// Every assignment is forwarded to the control's recommended-value adapter when one exists, so
	/// the two never diverge.
	/// </summary>
	private decimal? recommendedDecimal;
	internal decimal? RecommendedDecimal {
		get {
			return recommendedDecimal;
		}
		set {
			recommendedDecimal = value;
			if (numberControl.RecommendedValueAdapter != null) {
				numberControl.RecommendedValueAdapter.Value = value;
			}
		}
	}

	/// <summary>
	/// Hooks segment validation so out-of-range values are handled as the segments change;
	/// UnwireEvents removes the same handler.
	/// </summary>
	protected override void WireEvents() {
		base.WireEvents();
		if (TypedSegments != null) {
			TypedSegments.ValueValidating += OnNumberSegmentValueChanged;
		}
	}

	protected override void UnwireEvents() {
		base.UnwireEvents();
		if (TypedSegments != null) {
			TypedSegments.ValueValidating -= OnNumberSegmentValueChanged;
		}
	}

	/// <summary>
	/// Validates the segment value under the resolved action and applies the out-of-range handling
	/// on failure. Under CancelInput the Fail bit is added so the segment operation is rejected;
	/// otherwise only the bound flag is reported.
	/// </summary>
	private void OnNumberSegmentValueChanged(object sender, OperationEventArgs e) {
		var original = this.Value;
		var action = ResolveAction(e.Action);
		var result = ValidateValue(original, false, e.UpdateCoerceValue, action);

		if (result != OperationResult.Success) {
			ApplyOutOfRange(original, true, action);
			if (action == OperationOptions.CancelInput) {
				e.Result = OperationResult.Fail | result;
			} else {
				e.Result = result;
			}
		}
	}

	private DecimalRange decimalRange;
	/// <summary>
	/// Created on first use from the current limits; the Limit setters then overwrite its bounds.
	/// </summary>
	private DecimalRange ValueRange {
		get {
			if (decimalRange == null) {
				decimalRange = new DecimalRange(MinValueLimit, MaxValueLimit);
			}
			return decimalRange;
		}
	}
	#endregion

	#region begin/end editing
	/// <summary>
	/// An in-range value becomes the value Restore mode returns to. An empty value resets that
	/// value only when editing begins, and an out-of-range value leaves it unchanged.
	/// </summary>
	internal void UpdateRangeState(bool duringBeginEditing) {
		if (this.Value == null) {
			if (duringBeginEditing) {
				var reset = default(decimal?);
				RecommendedDecimal = reset;
			}
		} else if (this.Value != null && this.Value <= MaxValueLimit
			&& this.Value >= MinValueLimit) {
			RecommendedDecimal = Value;
		}
	}
	#endregion

	#region runtime validation
	internal OperationResult ValidateValue(decimal? value, bool causedByUser, bool updateCoerceValue) {
		return ValidateValue(value, causedByUser, updateCoerceValue, this.OutOfRangeMode);
	}
	/// <summary>
	/// Submit, the mapping for Keep, always passes. Non-user checks pass while validation is
	/// inactive, and an empty value always passes. When updateCoerceValue is set,
	/// ValueRange.Contains gets a final say, and its out parameters replace the bound flags before
	/// the lower bound is tested first.
	/// </summary>
	internal OperationResult ValidateValue(decimal? value, bool causedByUser, bool updateCoerceValue, OperationOptions action) {
		if (action == OperationOptions.Submit) {
			return OperationResult.Success;
		}
		//ignore not real user operation
		if (!causedByUser && !IsValidationActive()) {
			return OperationResult.Success;
		}
		if (value == null) {
			return OperationResult.Success;
		} else {
			bool valueOutOfLowerestBound = value < this.MinValueLimit;
			bool valueOutOfUpperestBound = value > this.MaxValueLimit;
			if (!valueOutOfLowerestBound && !valueOutOfUpperestBound) {
				return OperationResult.Success;
			}
			if (updateCoerceValue && ValueRange.Contains(value.Value, out valueOutOfLowerestBound, out valueOutOfUpperestBound)) {
				return OperationResult.Success;
			}
			if (valueOutOfLowerestBound) {
				return OperationResult.LessThanLowerBound;
			}
			if (valueOutOfUpperestBound) {
				return OperationResult.GreaterThanUpperBound;
			}
			return OperationResult.Success;
		}
	}
	/// <summary>
	/// Validation is off when the control's range spans the full decimal limits, when there are no
	/// fields, or in Digits spin mode.
	/// </summary>
	private bool IsValidationActive() {
		var control = numberControl;
		if (control != null) {
			if (control.MaxValue >= MaxDecimalLimit && control.MinValue <= MinDecimalLimit) {
				return false;
			}
			if (control.FieldSet == null || !control.FieldSet.HasFields) {
				return false;
			}
			if (control.SpinMode == NumberSpinMode.Digits) {
				return false;
			}
		}
		return true;
	}

	internal void ApplyOutOfRange(decimal? value, bool updateCoerceValue) {
		ApplyOutOfRange(value, updateCoerceValue, this.OutOfRangeMode);
	}

	/// <summary>
	/// Skipped while a drop-down value is being submitted outside a commit. None clamps to the
	/// limit rounded inward to the decimal digits, Clear empties the value, and Accept restores
	/// RecommendedDecimal; CancelInput and Submit leave the value as it is.
	/// </summary>
	internal void ApplyOutOfRange(decimal? value, bool updateCoerceValue, OperationOptions runtimeValidateAction) {
		if ((!UiScope.IsCommittingValue) && UiScope.IsSubmittingDropDownValue) {
			return;
		}
		switch (runtimeValidateAction) {
			default:
				break;
			case OperationOptions.None:
				if (value < this.MinValueLimit) {
					ApplyAdjustedValue(RoundToDigits(this.MinValueLimit, TypedSegments.DecimalFormat.MaxDigits, true), updateCoerceValue);
				} else if (value > this.MaxValueLimit) {
					ApplyAdjustedValue(RoundToDigits(this.MaxValueLimit, TypedSegments.DecimalFormat.MaxDigits, false), updateCoerceValue);
				}
				break;
			case OperationOptions.Clear:
				ApplyAdjustedValue(null, updateCoerceValue);
				break;
			case OperationOptions.Accept:
				ApplyAdjustedValue(this.RecommendedDecimal, updateCoerceValue);
				break;

			case OperationOptions.CancelInput:
				break;
			case OperationOptions.Submit:
				break;
		}
	}

	/// <summary>
	/// The replacement is kept only when MaxValue is not below MinValue and the replacement lies
	/// within the control's range; otherwise the value is cleared. With updateCoerceValue it is
	/// written inside the current operation, otherwise as a separate checked operation.
	/// </summary>
	private void ApplyAdjustedValue(decimal? value, bool updateCoerceValue) {
		if (MaxValue >= MinValue) {
			if ((value != null) && ((value >= numberControl.MinValue) && (value <= numberControl.MaxValue))) {
				//Don't need to update value
			} else {
				value = null;
			}
		} else {
			value = null;
		}
		if (updateCoerceValue) {
			TypedSegments.SetValue(value, false);
		} else {
			SetValueChecked(value);
		}

		var numberSegmentsDataSource = TypedSegments;
		if (numberSegmentsDataSource != null) {
			numberSegmentsDataSource.ResetSelection();
		}
		return;
	}

	/// <summary>
	/// A value whose sign conflicts with ValueSign is cleared, and a set whose result has the Fail
	/// bit falls back to an empty value.
	/// </summary>
	private void SetValueChecked(decimal? value) {
		if (value != null) {
			if (value > 0 && ValueSign == ValueSignControl.Negative) {
				value = null;
			}
			if (value < 0 && ValueSign == ValueSignControl.Positive) {
				value = null;
			}
		}

		SegmentsActionExecutor.Execute(new OperationCallback((instance, context) => {
			context.OperationResult = this.TypedSegments.SetValue(value, false);
			if ((context.OperationResult & OperationResult.Fail) == OperationResult.Fail) {
				this.TypedSegments.SetValue(null, false);
			}
		}), true, true);
	}

	/// <summary>
	/// Keep mode skips validation altogether. Otherwise the check runs as user-caused, so it is not
	/// bypassed by IsValidationActive, and the recommended value is reset afterwards.
	/// </summary>
	internal void CommitValue(decimal? value, bool updateCoerceValue) {
		var action = OutOfRangeMode;
		if (action == OperationOptions.Submit) {
			return;
		}
		var result = ValidateValue(value, true, false);
		if (result != OperationResult.Success) {
			ApplyOutOfRange(this.Value, updateCoerceValue);
		}
		ResetRecommended();
	}

	/// <summary>
	/// Clears the recommendation and the undo history only while validation is active.
	/// </summary>
	internal void ResetRecommended() {
		if (IsValidationActive()) {
			RecommendedDecimal = null;
			ClearUndo();
		}
	}

	/// <summary>
	/// Clamps to the limits rounded inward: with MinValueLimit 0.125 and 2 decimal digits, a
	/// smaller value becomes 0.13, not 0.12, so it stays within the limit.
	/// </summary>
	internal decimal? ClampToLimits(decimal? value) {
		if (value == null) {
			return value;
		}
		if (value < this.MinValueLimit) {
			return RoundToDigits(this.MinValueLimit, TypedSegments.DecimalFormat.MaxDigits, true);
		} else if (value > this.MaxValueLimit) {
			return RoundToDigits(this.MaxValueLimit, TypedSegments.DecimalFormat.MaxDigits, false);
		}
		return value;
	}

	protected override bool IsValueOutOfRange() {
		return ValidateValue(Value, true, false) != OperationResult.Success;
	}

	public static decimal RoundValue(decimal value, int digits, bool adjustFlag) {
		return RoundToDigits(value, digits, adjustFlag);
	}
	#endregion

	/// <summary>
	/// The format argument is not used; committing always validates the current value.
	/// </summary>
	internal void OnTextCommitted(string format) {
		CommitValue(Value, false);
	}

	#region overrides
	protected override void OnTextChanged(EventArgs e) {
		base.OnTextChanged(e);
		UpdateRangeState(false);
	}
	protected internal override void OnBeforeEditing() {
		base.OnBeforeEditing();
		UpdateRangeState(true);
	}
	#endregion

	/// <summary>
	/// With updateControlValue, the segments validate under the configured out-of-range mode;
	/// without it, no action is passed and the second flag is true.
	/// </summary>
	internal override OperationResult RaiseSegmentsMaxMinValidateEvnet(bool updateControlValue) {
		OperationOptions? runtimeValidateAction = default(OperationOptions?);
		if (updateControlValue) {
			runtimeValidateAction = OutOfRangeMode;
		}
		var retinfo = TypedSegments.ValidateRange(runtimeValidateAction, !updateControlValue);
		return retinfo;
	}

	#region Runtime Validation
	private OperationOptions outOfRangeMode;
	private bool adjustValueOnFocus;

	internal OperationOptions OutOfRangeMode {
		get {
			return outOfRangeMode;
		}
	}

	internal bool AdjustsValueOnFocus {
		get {
			return adjustValueOnFocus;
		}
	}

	/// <summary>
	/// Moves the collection and validator subscriptions from the old set to the new one, recomputes
	/// the out-of-range mode and the adjust-on-focus flag, then revalidates the current value.
	/// </summary>
	internal void OnValidatorSetChanged(DependencyPropertyChangedEventArgs e) {
		var oldValidatorSet = e.OldValue as ControlValidatorSet;
		var newValidatorSet = e.NewValue as ControlValidatorSet;
		if (oldValidatorSet != null) {
			oldValidatorSet.ControlValidators.CollectionChanged -= OnControlValidatorsChanged;
			DetachRangeValidator(oldValidatorSet.ControlValidators);
		}
		if (newValidatorSet != null) {
			newValidatorSet.ControlValidators.CollectionChanged += new NotifyCollectionChangedEventHandler(OnControlValidatorsChanged);
			AttachRangeValidator(newValidatorSet.ControlValidators);
		}

		var action = GetValueProcessAction();
		ApplyValueProcessAction(action);
		UpdateAdjustOnFocus();
		RevalidateValue();
	}

	/// <summary>
	/// Re-subscribes through the control's current validator set rather than the sender; the value
	/// is revalidated even when the sender is not a ControlValidatorCollection.
	/// </summary>
	internal void OnControlValidatorsChanged(object sender, NotifyCollectionChangedEventArgs e) {
		var collection = sender as ControlValidatorCollection;
		if (collection != null) {
			DetachRangeValidator(numberControl.ControlValidatorSet.ControlValidators);
			AttachRangeValidator(numberControl.ControlValidatorSet.ControlValidators);

			var action = GetValueProcessAction();
			ApplyValueProcessAction(action);
			UpdateAdjustOnFocus();
		}
		RevalidateValue();
	}

	/// <summary>
	/// Only the first RangeValidator in the collection is hooked, matching GetValueProcessAction
	/// and UpdateAdjustOnFocus, which also read only the first one.
	/// </summary>
	private void AttachRangeValidator(ControlValidatorCollection collection) {
		foreach (ControlValidator controlValidator in collection) {
			var validator = controlValidator as RangeValidator;
			if (validator != null) {
				validator.ValueProcessActionChanged += OnRangeValidatorValueProcessActionPropertyChanged;
				validator.AdjustValueOnFocusChanged += OnRangeValidatorAdjustValueOnFocusPropertyChanged;
				return;
			}
		}
	}

	private void DetachRangeValidator(ControlValidatorCollection collection) {
		foreach (ControlValidator controlValidator in collection) {
			var validator = controlValidator as RangeValidator;
			if (validator != null) {
				validator.ValueProcessActionChanged -= OnRangeValidatorValueProcessActionPropertyChanged;
				validator.AdjustValueOnFocusChanged -= OnRangeValidatorAdjustValueOnFocusPropertyChanged;
				return;
			}
		}
	}

	private void OnRangeValidatorValueProcessActionPropertyChanged(object sender, EventArgs e) {
		var validator = sender as RangeValidator;
		if (validator != null) {
			ApplyValueProcessAction(validator.ValueProcessAction);
		}
	}

	private void OnRangeValidatorAdjustValueOnFocusPropertyChanged(object sender, EventArgs e) {
		var validator = sender as RangeValidator;
		if (validator != null) {
			adjustValueOnFocus = validator.AdjustValueOnFocus;
		}
	}

	/// <summary>
	/// Without any RangeValidator the action is Keep, which maps to Submit and turns off range
	/// handling.
	/// </summary>
	private ValueProcessAction GetValueProcessAction() {
		if (numberControl.ControlValidatorSet != null) {
			foreach (ControlValidator controlValidator in numberControl.ControlValidatorSet.ControlValidators) {
				var validator = controlValidator as RangeValidator;
				if (validator != null) {
					return validator.ValueProcessAction;
				}
			}
		}
		return ValueProcessAction.Keep;
	}

	/// <summary>
	/// AdjustToMinMax maps to None (clamp), Clear to Clear, Keep to Submit (skip validation) and
	/// Restore to Accept (return to the recommended value); any other action leaves the mode
	/// unchanged.
	/// </summary>
	internal void ApplyValueProcessAction(ValueProcessAction adjustAction) {
		switch (adjustAction) {
			default:
				return;
			case ValueProcessAction.AdjustToMinMax:
				outOfRangeMode = OperationOptions.None;
				break;
			case ValueProcessAction.Clear:
				outOfRangeMode = OperationOptions.Clear;
				break;
			case ValueProcessAction.Keep:
				outOfRangeMode = OperationOptions.Submit;
				break;
			case ValueProcessAction.Restore:
				outOfRangeMode = OperationOptions.Accept;
				break;
		}
	}

	/// <summary>
	/// Leaves the flag unchanged when no RangeValidator is present.
	/// </summary>
	internal void UpdateAdjustOnFocus() {
		if (numberControl.ControlValidatorSet != null) {
			foreach (ControlValidator controlValidator in numberControl.ControlValidatorSet.ControlValidators) {
				var validator = controlValidator as RangeValidator;
				if (validator != null) {
					adjustValueOnFocus = validator.AdjustValueOnFocus;
					return;
				}
			}
		}
	}

	/// <summary>
	/// An explicit action from the segment model wins; otherwise out-of-range handling applies only
	/// during live validation and is skipped in all other cases.
	/// </summary>
	private OperationOptions ResolveAction(OperationOptions? action) {
		if (action != null) {
			return action.Value;
		}

		if (!IsLiveValidation) {
			return OperationOptions.Submit;
		}

		return OutOfRangeMode;
	}

	/// <summary>
	/// Live validation needs an active control, adjust-on-focus from the range validator, and the
	/// PropertyChanged validation trigger.
	/// </summary>
	private bool IsLiveValidation {
		get {
			return (UiScope.IsActive && AdjustsValueOnFocus && numberControl.ValidationTrigger == ValidationTrigger.PropertyChanged);
		}
	}

	private void RevalidateValue() {
		var checkResult = ValidateValue(Value, false, false);
		if (checkResult != OperationResult.Success) {
			ApplyOutOfRange(Value, false);
		}
	}
	#endregion

	#region new render
	/// <summary>
	/// The foreach casts every field to NumberField, so a field of another type throws
	/// InvalidCastException. Display fields are invalidated only while the control is inactive,
	/// when they are visible.
	/// </summary>
	public override void InvalidateRenderScopeVisual() {
		base.InvalidateRenderScopeVisual();
		if (HasFields) {
			foreach (NumberField field in Fields) {
				if (field.ContentVisual != null) {
					field.ContentVisual.InvalidateContent();
				}
			}
		}

		var control = UiScope as GcNumber;
		if (control != null && control.IsActive == false) {
			if (control.DisplayFieldSet != null) {
				foreach (DisplayField field in control.DisplayFields) {
					if (field.ContentVisual != null) {
						field.ContentVisual.InvalidateContent();
					}
				}
			}
		}
	}

	/// <summary>
	/// During IME composition and in the default case, the plain input rendering is used. An
	/// inactive control with display fields shows them instead, unless the value is empty or zero
	/// while the alternate text document is active.
	/// </summary>
	internal override void UpdateVisual() {
		//IME编辑状态下，不显示格式化后的值。
		if (IsInIMEProcessing) {
			if ((Value == null || (Value != null && Value == 0)) && DisplayAlternateTextManager.TextDocument.IsActive) {
				HideFieldsInputContainerDisplayFields();
			}
			base.UpdateVisual();
		} else if (DisplayController.IsDisplayActive && !UiScope.IsActive && numberControl.DisplayFields != null && numberControl.DisplayFields.Count > 0) {
			if ((Value == null || (Value != null && Value == 0)) && DisplayAlternateTextManager.TextDocument.IsActive) {
				HideFieldsInputContainerDisplayFields();
				base.UpdateVisual();
			} else {
				var input = InputContainer as FieldsInputContainer;
				if (input != null) {
					HideWatermark();
				}
				ShowFieldsInputContainerDisplayFields();
			}
		} else {
			HideFieldsInputContainerDisplayFields();
			base.UpdateVisual();
		}
	}

	private void ShowFieldsInputContainerDisplayFields() {
		var input = InputContainer as FieldsInputContainer;
		if (input != null && DisplayController != null) {
			input.ShouldShowDisplayFields = true;
			input.InvalidateMeasure();
			input.InvalidateArrange();
			foreach (DisplayField field in numberControl.DisplayFields) {
				if (field.ContentVisual != null) {
					field.ContentVisual.InvalidateContent();
				}
			}
		}
	}

	private void HideFieldsInputContainerDisplayFields() {
		var input = InputContainer as FieldsInputContainer;
		if (input != null && DisplayController != null) {
			input.ShouldShowDisplayFields = false;
			input.InvalidateMeasure();
			input.InvalidateArrange();
		}
	}

	internal override System.Windows.TextDecorationCollection RecommendedTextDecorations {
		get {
			return UiScope.TextDecorations;
		}
	}

	public override void InvalidateRecommendedDecorations() {
	}
	#endregion


	#region Autmoation - Logical Tree
	/// <summary>
	/// Returns base children followed by the display fields so automation sees both; the shared
	/// empty enumerator is returned when there are none.
	/// </summary>
	internal override IEnumerator GetLogicalChildren() {
		var itor = base.GetLogicalChildren();
		var childLst = new ArrayList();
		while (itor.MoveNext()) {
			childLst.Add(itor.Current);
		}

		if (numberControl.DisplayFields != null) {
			childLst.AddRange(numberControl.DisplayFields);
		}

		if (childLst.Count > 0) {
			return childLst.GetEnumerator();
		} else {
			return EmptyChildren.Enumerator;
		}
	}
	#endregion

	/// <summary>
	/// When the integer field's display text is longer than its segment's current length, the
	/// leading extra characters are measured and their width is taken off X. For example, 6 display
	/// characters over a 4-character segment subtract the width of the first 2, so hit testing maps
	/// into the segment text.
	/// </summary>
	protected override int GetCharPositionOffset(Field field, Point point) {
		var integer = field as NumberIntegerPartField;
		if (integer != null) {
			if (integer.IsTextActive) {
				var length = integer.Segment.CurrentLength;
				var value = integer.DisplayText ?? string.Empty;
				if (value.Length > length) {
					var heading = value.Substring(0, value.Length - length);
					var size = FieldMeasure.MeasureString(heading, integer);
					point = new Point(point.X - size.Width, point.Y);
				}
			}
		}
		return base.GetCharPositionOffset(field, point);
	}

	#region segment operations
	/// <summary>
	/// An active alternate text document is detached first so the raw field text, not the alternate
	/// text, is written. The caret then moves to the last position, whatever the validation result.
	/// </summary>
	private void ApplyFieldsText(OperationTarget target, OperationContext context) {
		var alternateText = target as AlternateTextDocument;
		if (alternateText != null && alternateText.IsActive) {
			alternateText.Detach();
		}
		string text = FieldsText;
		var result = target.SetText(ref text);
		if (result != OperationResult.Success) {
			context.OperationResult = OperationResult.Fail;
		}
		if (IsLiveValidation) {
			var value = Value;
			result = ValidateValue(value, false, false);
			if (result != OperationResult.Success) {
				if (OutOfRangeMode == OperationOptions.CancelInput) {
					context.OperationResult |= OperationResult.Fail | result;
				} else {
					context.OperationResult |= result;
				}
				ApplyOutOfRange(value, true);
			}
		}
		var lastPosition = TextPositionHelper.GetLastPosition(target, true, false);
		target.SelectRange(lastPosition, lastPosition);
	}

	/// <summary>
	/// Both alternate texts are refreshed because the zero is set on the segments directly, not
	/// typed.
	/// </summary>
	private void ApplyZeroValue(OperationTarget target, OperationContext context) {
		context.OperationResult = TypedSegments.SetValue(decimal.Zero, false);
		if (IsLiveValidation) {
			var value = Value;
			var result = ValidateValue(value, false, false);
			if (result != OperationResult.Success) {
				if (OutOfRangeMode == OperationOptions.CancelInput) {
					context.OperationResult |= OperationResult.Fail | result;
				} else {
					context.OperationResult |= result;
				}
				ApplyOutOfRange(value, true);
			}
		}
		AlternateTextManager.UpdateText();
		DisplayAlternateTextManager.UpdateText();
	}

	/// <summary>
	/// Inserts the three zeros through the target like typed input; under live validation, an
	/// out-of-range result is handled as in ApplyFieldsText.
	/// </summary>
	private void ApplyThreeZeros(OperationTarget target, OperationContext context) {
		string text = "000";
		target.Insert(ref text);
		if (IsLiveValidation) {
			var value = Value;
			var result = ValidateValue(value, false, false);
			if (result != OperationResult.Success) {
				if (OutOfRangeMode == OperationOptions.CancelInput) {
					context.OperationResult |= OperationResult.Fail | result;
				} else {
					context.OperationResult |= result;
				}
				ApplyOutOfRange(value, true);
			}
		}
	}
	#endregion

	public bool IsPatternActive { get; set; }
	/// <summary>
	/// Read by OnDisplayFieldsChanged to keep formatted text from replacing input while typing.
	/// </summary>
	internal bool IsTyping { get; set; }
	public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState p_rq { get; set; }
}
