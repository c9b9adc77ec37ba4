/*
 * Keeps the fractional digits of a number editor in step with a nullable decimal Value dependency
 * property. When Value changes, the new value is pushed through the ActionExecutor into the shared
 * DigitFormatter, combined with the integer segment and given the host value's sign. When the
 * segment changes, the value flows back through SyncValueWithSegment, and the IsUpdatingValue and
 * IsSyncing flags stop the two directions from feeding each other. Until an editor is attached,
 * MinDigits, MaxDigits and Value live in tags or stored values, and they are applied later in
 * OnAttached and OnTagsRestored. Spinning steps the host value by one unit of the last fraction
 * digit, and the editing members track pending or IME text beyond the committed segment.
 */
using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using GrapeCity.Windows.Text;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Represents the fractional part in a number input field.
	/// </summary>
	#region
	/// <remarks>
	/// The NumberDecimalPartField class represents the fraction segment in a number field.
	/// It lets you specify limits on the number of digits that can be entered,
	/// and manages the transition to other segments.
	/// NumberDecimalPartField is used by <see cref="GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberField"/>.
	/// Developers do not have to use it directly.
	/// </remarks>
	/// <exception cref="ArgumentException">
	///		<para>MinDigits is set to a value greater than MaxDigits</para>
	///		<para>-or-</para>
	///		<para>MinDigits is set to a value that is less than 0 or more than 27.</para>
	///		<para>-or-</para>
	///		<para>MinDigits is set to a value greater than MaxDigits.</para>
	///		<para>-or-</para>
	///		<para>MaxDigits is set to a value that is less than 0 or more than 27.</para>
	///</exception>
	#endregion
	[DesignTimeVisible(false)] 
	public class NumberDecimalPartField : NumberField, ISpinable, SpinnableField 
	{ 
		/// <summary>
		/// Tag keys are created on the first set; while one is null the matching getter returns the
		/// default, and OnTagsReset sets both back to null.
		/// </summary>
		private object m_minDigitsTag;
		private object m_maxDigitsTag;
		private decimal m_pendingDecimalValue;
		/// <summary>
		/// Raw pending input, which may run longer than the committed Text; EditingText merges the
		/// two.
		/// </summary>
		private string m_editingText;
		/// <summary>
		/// True while SyncValueWithSegment writes the segment's value into Value, so OnCoerceValue
		/// skips coercion and OnValueChanged does not push the value back into the segments.
		/// </summary>
		private bool m_isUpdatingValue;
		/// <summary>
		/// Cleared by SetDigitRange whenever the maximum actually changes, and restored only by
		/// ResetMaxDigits.
		/// </summary>
		private bool m_isDefaultMaxDigits = true;

		public static readonly DependencyProperty SpinIncrementProperty;
		public static readonly DependencyProperty ValueProperty;

		static NumberDecimalPartField() 
		{ 
			// The base type is initialized before this type registers properties taken from shared
			// owners.
			NumberField.EnsureTypeInitialized(); 
			Type declareType = typeof (NumberDecimalPartField); 
			// SpinIncrement inherits down the tree with a default of 1; OnCoerceSpinIncrement can
			// replace it with the editor's increment.
			SpinIncrementProperty = FieldsEditorControl.SpinIncrementProperty.AddOwner(declareType, new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.Inherits, null, new CoerceValueCallback(OnCoerceSpinIncrement))); 
			// Value defaults to 0m, binds two-way, is journaled and updates its source on lost
			// focus; changes go through OnCoerceValue and then OnValuePropertyChanged.
			ValueProperty = DependencyProperty.Register("Value", typeof(decimal?), declareType, new FrameworkPropertyMetadata(new decimal(0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback(OnValuePropertyChanged), new CoerceValueCallback(OnCoerceValue), true, UpdateSourceTrigger.LostFocus));
			DefaultStyleKeyProperty.OverrideMetadata(declareType, new FrameworkPropertyMetadata(declareType)); 
		} 
		#region Ctor
		public NumberDecimalPartField()
		{
		}
		#endregion
		#region Dependency Properties
		[TypeConverter(typeof(DecimalConverter))]
		internal decimal? Value
		{
			get { return (decimal?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// While syncing with an attached editor, and only when no local SpinIncrement is set, the
		/// editor's spin increment wins over the inherited value.
		/// </summary>
		private static object OnCoerceSpinIncrement(DependencyObject d, object baseValue)
		{
			NumberDecimalPartField field = d as NumberDecimalPartField;
			if (field != null && field.IsSyncing && field.Editor != null && field.ReadLocalValue(SpinIncrementProperty) == DependencyProperty.UnsetValue)
			{
				return field.Editor.Spin.Increment;
			}
			return baseValue;
		}

		private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NumberDecimalPartField field = d as NumberDecimalPartField;
			if (field != null)
			{
				field.OnValueChanged(e);
			}
		}

		/// <summary>
		/// Without an editor the new value is only stored for later. With an editor, a value still
		/// coming from the property default is coerced unless loading. Then, unless the change
		/// itself came from a segment sync, it is written into the formatter inside one executor
		/// update batch.
		/// </summary>
		private void OnValueChanged(DependencyPropertyChangedEventArgs e)
		{
			if (Editor == null)
			{
				StoreLocalValue(ValueProperty, e.NewValue);
				return;
			}
			ValueSource valueSource = DependencyPropertyHelper.GetValueSource(this, e.Property);
			if (valueSource.BaseValueSource == BaseValueSource.Default && !valueSource.IsCoerced && !IsLoading)
			{
				CoerceValue(e.Property);
			}
			if (ActionExecutor != null && !IsUpdatingValue && !IsSyncing)
			{
				OperationContext context = null;
				ActionExecutor.BeginUpdate();
				try
				{
					context = ActionExecutor.ApplyChanges(new global::OperationCallback(
						delegate(global::OperationTarget target, OperationContext operationContext)
						{
							DigitFormatter segments = target as DigitFormatter;
							decimal? newValue = (decimal?)e.NewValue;
							// A null Value while the integer part has digits does not clear the
							// number; Value is re-read from the segment instead.
							if (!newValue.HasValue && segments.IntegerSegment.Value.HasValue)
							{
								SyncValueWithSegment();
								return;
							}
							bool result = true;
							if (newValue.HasValue)
							{
								// Only a magnitude below 1 is kept as the fraction and is added to
								// the integer segment. For example, 0.25 with integer 12 gives
								// SetNumbers(12.25), while 3.5 with integer 12 gives 12.
								result = segments.SetNumbers((Math.Abs(newValue.Value) < 1 ? newValue.Value : 0) + (segments.IntegerSegment.Value ?? 0), false);
								if (result)
								{
									// The sign follows the host editor's value; if SetNumbers
									// fails, the sign is reset to None.
									if (HostEditor.Value.HasValue)
									{
										if (HostEditor.Value.Value >= 0)
										{
											segments.SetSignState(SignState.Positive);
										}
										else
										{
											segments.SetSignState(SignState.Negative);
										}
									}
								}
								else
								{
									segments.SetSignState(SignState.None);
								}
							}
							else
							{
								result = segments.SetNumbers(null, false);
							}
							// The max/min validation result is OR'd into the operation result, so
							// a failure there is reported alongside the edit.
							operationContext.OperationResult |= HostEditor.RaiseSegmentsMaxMinValidateEvnet(true);
							if (result)
							{
								CharPosition start = operationContext.OriginalSelectionStart;
								CharPosition end = operationContext.OriginalSelectionEnd;
								// If the text changed, the selection collapses to its end, and an
								// end inside this field moves to the segment's full length.
								if (operationContext.OriginalText != target.Text)
								{
									if (end.SegmentIndex == SegmentIndex)
									{
										end = new CharPosition(end.SegmentIndex, GetSegmentLength());
									}
									start = end;
								}
								target.SetSelection(start, end, false);
							}
						}), true, true);
				}
				finally
				{
					// EndUpdate runs in finally so the executor's update batch is always closed,
					// even when the callback throws.
					ActionExecutor.EndUpdate();
				}
				// After the batch closes, the field text is copied from the segment and the events
				// deferred in the context are raised.
				TextInternal = Segment.Text;
				Editor.RaisePendingEvents(context);
			}
		}

		private static object OnCoerceValue(DependencyObject d, object baseValue)
		{
			NumberDecimalPartField field = d as NumberDecimalPartField;
			// Coercion is skipped while IsUpdatingValue is set, because the value then already
			// comes from the segment.
			if (field != null && !field.IsUpdatingValue)
			{
				return field.CoerceValueCore(baseValue);
			}
			return baseValue;
		}

		/// <summary>
		/// During a sync the segment's value is returned whatever the base value is. Otherwise
		/// values outside the host's digit range, negative values, or values with an integer part
		/// are rejected by returning the current Value, so 0.75 passes but 1.5 and -0.2 do not. An
		/// accepted value is applied to the segments, and the value the decimal segment actually
		/// ends up holding becomes the result.
		/// </summary>
		private object CoerceValueCore(object baseValue)
		{
			if (IsSyncing || IsUpdatingValue)
			{
				if (TypedSegment == null)
				{
					return baseValue;
				}
				return TypedSegment.Value;
			}
			decimal? newValue = (decimal?)baseValue;
			if (newValue.HasValue)
			{
				if (HostEditor != null && !HostEditor.IsWithinDigitRange(newValue.Value))
				{
					return Value;
				}
				if (newValue.Value < 0 || decimal.Truncate(newValue.Value) != 0)
				{
					return Value;
				}
			}
			// While a non-editable field is canceling, the value is accepted as is, without
			// touching the segments.
			if (!IsEditable && Canceling)
			{
				return newValue;
			}
			if (newValue != Value && ActionExecutor != null)
			{
				// The context is created before the operation so that its result flags and its
				// Canceled state can be read afterwards.
				OperationContext context = ActionExecutor.CreateOperationContext(true, true, true);
				decimal? coercedValue = newValue;
				try
				{
					ActionExecutor.ExecuteOperation(new global::OperationCallback(
						delegate(global::OperationTarget target, OperationContext operationContext)
						{
							DigitFormatter segments = target as DigitFormatter;
							bool result = true;
							if (coercedValue.HasValue)
							{
								result = segments.SetNumbers((Math.Abs(coercedValue.Value) < 1 ? coercedValue.Value : 0) + (segments.IntegerSegment.Value ?? 0), false);
								if (result)
								{
									if (HostEditor.Value.HasValue)
									{
										if (HostEditor.Value.Value >= 0)
										{
											segments.SetSignState(SignState.Positive);
										}
										else
										{
											segments.SetSignState(SignState.Negative);
										}
									}
								}
								else
								{
									segments.SetSignState(SignState.None);
								}
							}
							else
							{
								result = segments.SetNumbers(null, false);
							}
							context.OperationResult |= HostEditor.RaiseSegmentsMaxMinValidateEvnet(true);
							// The result is what the decimal segment holds after SetNumbers, which
							// can differ from the request once the digit bounds are applied.
							coercedValue = segments.DecimalSegment.Value;
						}), context);
				}
				catch
				{
				}
				// A Fail flag, whether from SetNumbers validation or from the max/min event, turns
				// the coerced value into null.
				if ((context.OperationResult & OperationResult.Fail) == OperationResult.Fail)
				{
					coercedValue = null;
				}
				if (!context.Canceled)
				{
					return coercedValue;
				}
				// When the operation was canceled, the input status is refreshed and the old Value
				// is kept.
				if (Editor != null)
				{
					Editor.UpdateInputStatus();
				}
				else
				{
					UpdateStatus();
				}
				return Value;
			}
			return baseValue;
		}

		internal override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDependencyPropertyChanged(e);
			// Any dependency property change re-aligns Value with the fraction segment.
			SyncValueWithSegment();
		}
		#endregion

		#region MinDigits Property
		/// <summary>
		/// Gets or sets the minimum number of digits for the fraction portion of a number.
		/// </summary>
		/// <value>
		/// Gets or sets the minimum number of digits for the fraction portion of a number. The default is 0.
		/// </value>
		/// <exception cref="ArgumentException">
		///		<para>the value set to MinDigits property is greater than MaxDigits property</para>
		///		<para>-or-</para>
		///		<para>the value set to MinDigits property is less than 0 or MaxDigits property.</para>
		///</exception>
		public int MinDigits 
		{ 
			get 
			{
				// Without an editor, the value comes from the tag or defaults to 0; with an
				// editor, the fraction segment is the source.
				if (Editor == null)
				{
					if (m_minDigitsTag != null)
					{
						return (int)GetTag(m_minDigitsTag);
					}
					return 0;
				}
				return TypedSegment.MinDigits; 
			}
			set { 
				// With an editor, the value must lie in 0..MaxDigits or an ArgumentException is
				// thrown. The tag then records what the segment accepted, and the host is
				// notified. Without an editor, the value is only tagged and is not checked until
				// it is applied.
				if (m_minDigitsTag == null)
				{
					m_minDigitsTag = new object();
				}
				if (Editor != null) 
				{ 
					if (value < 0 || value > MaxDigits) 
					{ 
						throw new ArgumentException(SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", new object[] { "MinDigits", value.ToString(), 0, MaxDigits }), "MinDigits");
					} 
					SetDigitRange(value, MaxDigits);
					SetTag(m_minDigitsTag, TypedSegment.MinDigits);
					HostEditor.OnTextCommitted("MinDigits");
				} 
				else 
				{ 
					SetTag(m_minDigitsTag, value); 
				} 
			} 
		} 

		private bool ShouldSerializeMinDigits() 
		{ 
			return (MinDigits != 0); 
		} 
		#endregion

		#region MaxDigits Property
		/// <summary>
		/// Gets or sets the maximum number of digits for the fraction portion of a number.
		/// </summary>
		/// <value>
		/// Gets or sets the maximum number of digits for the fraction portion of a number. The default is 27.
		/// </value>
		/// <exception cref="ArgumentException">
		///		<para>the value set to MaxDigits property is less than MinDigits property or greater than 27.</para> 
		///</exception>
		[DefaultValue(27)]
		public int MaxDigits 
		{ 
			get 
			{
				// Without an editor, the value comes from the tag or falls back to
				// DigitFormatter.MaxAllowedDigits.
				if (Editor == null)
				{
					if (m_maxDigitsTag != null)
					{
						return (int)GetTag(m_maxDigitsTag);
					}
					return DigitFormatter.MaxAllowedDigits;
				}
				return TypedSegment.MaxDigits; 
			}
			set 
			{
				if (m_maxDigitsTag == null)
				{
					m_maxDigitsTag = new object();
				}
				// With an editor, the value must lie in MinDigits..MaxAllowedDigits, so lowering
				// the max below the current min throws; raise MaxDigits before raising MinDigits
				// above it.
				if (Editor != null) 
				{ 
					if (value < MinDigits || value > DigitFormatter.MaxAllowedDigits) 
					{ 
						throw new ArgumentException(SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", new object[] { "MaxDigits", value.ToString(), MinDigits, DigitFormatter.MaxAllowedDigits }), "MaxDigits");
					} 
					SetDigitRange(MinDigits, value);
					SetTag(m_maxDigitsTag, TypedSegment.MaxDigits);
					HostEditor.OnTextCommitted("MaxDigits");
				} 
				else 
				{ 
					SetTag(m_maxDigitsTag, value); 
				} 
			} 
		} 

		/// <summary>
		/// MaxDigits is serialized only when it differs from 27, the value in the DefaultValue
		/// attribute.
		/// </summary>
		private bool ShouldSerializeMaxDigits() 
		{ 
			return !(MaxDigits == 27); 
		} 
		#endregion

		#region Public Properties
		internal FractionSegment TypedSegment 
		{ 
			// Null when no editor is attached, because Segment is then null.
			get { return Segment as FractionSegment; } 
		}
		#endregion

		#region HasDefaultMaxDigits Property
		internal bool HasDefaultMaxDigits
		{
			// True until SetDigitRange changes the maximum, and true again after ResetMaxDigits.
			get { return m_isDefaultMaxDigits; }
		}
		#endregion

		#region Private Members
		#region IsUpdatingValue
		internal bool IsUpdatingValue
		{
			get { return m_isUpdatingValue; }
			set { m_isUpdatingValue = value; }
		}
		#endregion

		#region HasLocalEdits
		internal override bool HasLocalEdits
		{
			// The field counts as locally edited when either Text or Value has been set on it.
			get { return IsSetValue(NumberField.TextProperty) || IsSetValue(ValueProperty); }
		}
		#endregion

		#region ResetMaxDigits
		/// <summary>
		/// The flag is restored after the assignment, because the MaxDigits setter clears it
		/// through SetDigitRange whenever the maximum changes.
		/// </summary>
		internal void ResetMaxDigits()
		{
			MaxDigits = DigitFormatter.MaxAllowedDigits;
			m_isDefaultMaxDigits = true;
		}
		#endregion

		#region SetDigitRange
		/// <summary>
		/// The flag is decided before the bounds change, while MaxDigits still reports the old
		/// segment maximum; passing the current max leaves the flag as it is. With an executor, the
		/// bounds change runs as an operation that also resets the selection; without one, the
		/// segment is changed directly.
		/// </summary>
		internal void SetDigitRange(int min, int max)
		{
			bool needSetDefaultFlag = (max != MaxDigits) ? true : false;
			if (ActionExecutor != null)
			{
				ActionExecutor.ApplyChanges(new global::OperationCallback(
					delegate(global::OperationTarget segment, OperationContext operationContext)
					{
						TypedSegment.SetDigitBounds(min, max);
						((SegmentedText2)segment).ResetSelection();
					}), false, true, false);
			}
			else
			{
				TypedSegment.SetDigitBounds(min, max);
			}
			if (needSetDefaultFlag)
			{
				m_isDefaultMaxDigits = false;
			}
		}
		#endregion

		#region SyncValueWithSegment
		/// <summary>
		/// If the field is not editable, or is canceling or resetting, Value is coerced with
		/// IsSyncing set, so CoerceValueCore returns the segment's value. Otherwise a differing
		/// segment value is assigned under IsUpdatingValue, so the change is not pushed back.
		/// </summary>
		internal void SyncValueWithSegment()
		{
			if (!IsEditable || Canceling || Reseting)
			{
				IsSyncing = true;
				CoerceValue(ValueProperty);
				IsSyncing = false;
			}
			else
			{
				if (HostEditor != null) 
				{ 
					decimal? dtValue = Value; 
					decimal? dfValue = TypedSegment.Value; 
					if (dtValue != dfValue) 
					{ 
						IsUpdatingValue = true; 
						Value = TypedSegment.Value; 
						IsUpdatingValue = false; 
					} 
				} 
			}
		}
		#endregion

		#region OnAttached
		internal override void OnAttached() 
		{ 
			// Whether Value was set explicitly is read before the base attach step runs.
			bool isValueSet = (DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource != BaseValueSource.Default); 
			base.OnAttached();
			if (isValueSet) 
			{
				// An explicitly set Value is pushed into the formatter with the same fraction,
				// integer and sign rules as OnValueChanged.
				DigitFormatter segments = Editor.Segments as DigitFormatter;
				decimal? value = this.Value;
				bool result = true;
				if (value != null)
				{
					result = segments.SetNumbers((Math.Abs(value.Value) < 1 ? value.Value : 0) + (segments.IntegerSegment.Value == null ? 0 : segments.IntegerSegment.Value.Value), false);
					if (result)
					{
						if (HostEditor.Value != null)
						{
							if (HostEditor.Value.Value >= 0)
							{
								segments.SetSignState(SignState.Positive);
							}
							else
							{
								segments.SetSignState(SignState.Negative);
							}
						}
					}
					else
					{
						segments.SetSignState(SignState.None);
					}
				}
				else
				{
					result = segments.SetNumbers(null, false);
				}
			}
			if (Text != TypedSegment.Text)
			{
				TextInternal = TypedSegment.Text;
			}

			// When the fraction is empty, the separator field at index 2 re-renders its own
			// segment text if that differs.
			if (String.IsNullOrEmpty(Text))
			{
				NumberDecimalSeparatorField separatorField = HostEditor.GetField(2) as NumberDecimalSeparatorField;
				if (separatorField.Segment != null && separatorField.RenderedText != separatorField.Segment.Text)
				{
					separatorField.TextInternal = separatorField.Segment.Text;
				}
			}
		} 
		#endregion 

		#region OnTagsRestored
		/// <summary>
		/// Digit bounds are rebuilt from the tags, with 0 and 27 for any tag that is missing. If
		/// the current MaxDigits is below the restored min, it is first raised to 27 so the
		/// MinDigits check passes. For example, with current max 2 and restored min 4 and max 6,
		/// the order is max 27, then min 4, then max 6.
		/// </summary>
		internal override void OnTagsRestored()
		{
			base.OnTagsRestored();
			object minDigits = null;
			if (m_minDigitsTag != null)
			{
				minDigits = GetTag(m_minDigitsTag);
			}
			object maxDigits = null;
			if (m_maxDigitsTag != null)
			{
				maxDigits = GetTag(m_maxDigitsTag);
			}
			int max;
			int min;
			if (minDigits != null && maxDigits != null)
			{
				max = (int)maxDigits;
				min = (int)minDigits;
			}
			else if (minDigits != null)
			{
				min = (int)minDigits;
				max = 27;
			}
			else if (maxDigits != null)
			{
				max = (int)maxDigits;
				min = 0;
			}
			else
			{
				max = 27;
				min = 0;
			}
			if (MaxDigits < min)
			{
				MaxDigits = 27;
			}
			MinDigits = min;
			MaxDigits = max; 

			NumberFieldsEditor fields = HostEditor;
			// Unless the segments are resetting, the decimal separator field's text is re-synced
			// with its segment.
			if (!fields.SegmentsActionExecutor.Reseting)
			{
				NumberFieldCollection fieldCollection = fields.Fields as NumberFieldCollection;
				if (fieldCollection != null)
				{
					NumberDecimalSeparatorField separatorField = fieldCollection.DecimalSeparator;
					if (separatorField.Segment != null && separatorField.TextInternal != separatorField.Segment.Text)
					{
						separatorField.TextInternal = separatorField.Segment.Text;
					}
				}
			}
		}
		#endregion

		#region OnTagsReset
		internal override void OnTagsReset()
		{
			base.OnTagsReset();
			// Dropping the keys makes MinDigits and MaxDigits fall back to their defaults.
			m_minDigitsTag = null;
			m_maxDigitsTag = null;
		}
		#endregion

		#region IsFieldFull
		/// <summary>
		/// With no editor the field is never full, and with no segment it always counts as full.
		/// Otherwise the segment status must be Full and its text length must equal MaxDigits, so
		/// three digits under a max of 5 is not full.
		/// </summary>
		internal override bool IsFieldFull()
		{
			if (Editor == null)
			{
				return false;
			}
			if (Segment == null)
			{
				return true;
			}
			return ((Segment.Status == SegmentStatus.Full) && (((FractionSegment)Segment).MaxDigits == Segment.Text.Length));
		}
		#endregion

		#region OnTagsAbsent
		internal override void OnTagsAbsent()
		{
			// With no tags present, the segment gets bounds 0..27 and its default caret position.
			base.OnTagsAbsent();
			if (TypedSegment != null)
			{
				TypedSegment.MinDigits = 0;
				TypedSegment.MaxDigits = 27;
				TypedSegment.SetSelection(TypedSegment.DefaultSelection, TypedSegment.DefaultSelection);
			}
		}
		#endregion

		#region ClearValueState
		/// <summary>
		/// Only Value's local value is cleared; Text is left alone.
		/// </summary>
		internal override void ClearValueState()
		{
			Field.ClearLocalValue(this, ValueProperty);
		}
		#endregion

		#region ResetDigitSettings
		internal void ResetDigitSettings()
		{
			// Only the maximum is reset; MinDigits keeps its value.
			ResetMaxDigits();
		}
		#endregion
		#endregion

		#region ISpinable Members

		#region SpinIncrement Property
		/// <summary>
		/// Gets or sets the spin step length.
		/// </summary>
		/// <value>
		/// Gets or sets the spin step length. 
		/// The spin step 1, that is the next upper or lower value for the segment that spins.
		/// </value>
		public int SpinIncrement
		{
			get { return (int)GetValue(SpinIncrementProperty); }
			set { SetValue(SpinIncrementProperty, value); }
		}
		#endregion

		#region DoSpinDown
		/// <summary>
		/// Moves the field to the previous lower value.
		/// </summary>
		public void DoSpinDown()
		{
			DoSpinDown(SpinIncrement);
		}

		/// <summary>
		/// Moves the field to the previous lower value.
		/// </summary>
		public void DoSpinDown(int increment)
		{
			// A zero increment, or having no editor, does nothing. The spin itself is delegated to
			// the editor and runs as an executor operation, with true meaning up.
			if ((Editor == null) || (increment == 0))
			{
				return;
			}
			if (ActionExecutor != null)
			{
				ActionExecutor.ApplyChanges((global::OperationTarget segment, OperationContext context) =>
				{
					Editor.PerformSpinByField(this, increment, false);
				}, false, true, true);
			}
		}
		#endregion

		#region DoSpinUp
		/// <summary>
		/// Moves the field to the next higher value.
		/// </summary>
		public void DoSpinUp()
		{
			DoSpinUp(SpinIncrement);
		}

		/// <summary>
		/// Moves the field to the next higher value.
		/// </summary>
		public void DoSpinUp(int increment)
		{
			if ((Editor == null) || (increment == 0))
			{
				return;
			}
			if (ActionExecutor != null)
			{
				ActionExecutor.ApplyChanges((global::OperationTarget segment, OperationContext context) =>
				{
					Editor.PerformSpinByField(this, increment, true);
				}, false, true, true);
			}
		}
		#endregion

		/// <summary>
		/// The spin runs only while an editor is attached.
		/// </summary>
		void SpinnableField.Spin(int deltaValue, bool isRoundTrip)
		{
			if (Editor != null)
			{
				PerformSpin(deltaValue, isRoundTrip);
			}
		}

		/// <summary>
		/// The step is deltaValue divided by 10 raised to the segment length, with the length at
		/// least 1. For example, with length 2 and delta 1 the step is 0.01, so 3.45 becomes 3.46.
		/// Nothing happens when the delta is zero, the owner is disabled, or MaxDigits is 0.
		/// </summary>
		internal virtual void PerformSpin(int deltaValue, bool isRoundTrip)
		{
			if (deltaValue == 0)
			{
				return;
			}
			if (!HostEditor.TypedSegments.Owner.IsEnabled)
			{
				return;
			}
			// judge FractionSegment.MaxDigits isn't 0
			if (TypedSegment.MaxDigits <= 0)
			{
				return;
			}
			GcNumber numberFieldIntelligent = HostEditor.UiScope as GcNumber;
			int maxlength = Math.Max(1, this.Segment.Length);
			decimal value;
			value = 0;
			decimal? numValue = HostEditor.Value;
			// Here min is the smaller of the effective maximum and MaxDecimalLimit, and it clamps
			// from above; max is the larger of the effective minimum and MinDecimalLimit, and it
			// clamps from below.
			decimal min = Math.Min(HostEditor.EffectiveMaxValue, NumberFieldsEditor.MaxDecimalLimit);
			decimal max = Math.Max(HostEditor.EffectiveMinValue, NumberFieldsEditor.MinDecimalLimit);
			if (numValue != null)
			{
				value = numValue.Value;
				
				if (deltaValue > 0)
				{
					// Stepping up from the upper clamp wraps to the lower clamp only when
					// isRoundTrip is set; otherwise the spin stops.
					if (value == min)
					{
						if (isRoundTrip)
						{
							value = max;
						}
						else
						{
							return;
						}
					}
					else
					{
						// When spinning up, a value already outside the range snaps to the lower
						// clamp.
						if (value > min || value < max)
						{
							value = max;
						}
						else
						{
							try
							{
								value += deltaValue / (decimal)(Math.Pow(10, maxlength));
								if (value > min)
								{
									value = min;
								}
								else if (value < max)
								{
									value = max;
								}
							}
							catch (OverflowException)
							{
								// On decimal overflow, the value is pinned to the clamp in the
								// direction of travel.
								value = min;
							}
						}
					}
				}
				else
				{
					// judge isRoundTrip
					if (value == max)
					{
						if (isRoundTrip)
						{
							value = min;
						}
						else
						{
							return;
						}
					}
					else
					{
						// When spinning down, a value outside the range snaps to the upper clamp.
						if (value < max || value > min)
						{
							value = min;
						}
						else
						{
							try
							{
								value += deltaValue / (decimal)(Math.Pow(10, maxlength));
								if (value < max)
								{
									value = max;
								}
								else if (value > min)
								{
									value = min;
								}
							}
							catch (OverflowException)
							{
								value = max;
							}
						}
					}
				}
			}
			else
			{
				// With no value, spinning up starts from the lower clamp and spinning down from
				// the upper clamp.
				if (deltaValue >= 0)
				{
					value = max;
				}
				else
				{
					value = min;
				}
			}
			// The caret offset is kept across SetValue and then limited to the new segment length.
			int end = Segment.SelectionEnd;
			HostEditor.TypedSegments.SetValue(value, true);
			CharPosition position = new CharPosition(3, Math.Min(Segment.Length, end));

			HostEditor.TypedSegments.SetSelection(position, position);
		}

		#endregion

		#region Text Editing
		internal override bool IsTextEditing
		{
			get
			{
				// The field counts as editing only while the host fields and UI scope are active
				// and EditingText is not empty.
				if (HostEditor != null && HostEditor.FieldsActive && HostEditor.UiScope.IsActive)
				{
					string text = EditingText;
					if (string.IsNullOrEmpty(text))
					{
						return false;
					}
					return true;
				}
				return false;
			}
		}

		internal decimal PendingDecimalValue
		{
			get { return m_pendingDecimalValue; }
			set { m_pendingDecimalValue = value; }
		}

		/// <summary>
		/// The text is parsed as a fraction by putting the current culture's decimal separator in
		/// front, so "25" with "." gives 0.25. If parsing fails, the result is the current Value,
		/// or 0 when Value is null.
		/// </summary>
		internal decimal ParsedDecimal
		{
			get
			{
				string text = EditingText ?? string.Empty;
				string separator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
				string numberText = separator + text;
				decimal result;
				if (decimal.TryParse(numberText, out result))
				{
					return result;
				}
				if (!Value.HasValue)
				{
					return 0;
				}
				return Value.Value;
			}
		}

		internal string EditingText
		{
			get
			{
				// When the pending text is longer than Text, its extra characters are appended.
				// The result is then capped so that integer and fraction digits together stay
				// within MaxAllowedDigits; with a cap of 27 and 20 integer digits, at most 7
				// fraction digits remain.
				string editing = m_editingText ?? string.Empty;
				string text = Text ?? string.Empty;
				if (editing.Length > text.Length)
				{
					text += editing.Substring(text.Length);
					if (HostEditor == null || HostEditor.Fields.Count < 2)
					{
						return text;
					}
					NumberIntegerPartField integerField = HostEditor.Fields[1] as NumberIntegerPartField;
					if (integerField == null)
					{
						return text;
					}
					if (text.Length + integerField.DigitCount > DigitFormatter.MaxAllowedDigits)
					{
						text = text.Substring(0, DigitFormatter.MaxAllowedDigits - integerField.DigitCount);
					}
				}
				return text;
			}
			set { m_editingText = value; }
		}

		internal int EditingLength
		{
			get
			{
				// The longer of the pending text and the committed text.
				string editing = m_editingText ?? string.Empty;
				string text = Text ?? string.Empty;
				return Math.Max(editing.Length, text.Length);
			}
		}

		internal override int ExtraTextLength
		{
			get
			{
				// Extra length is the number of pending characters beyond the committed text,
				// counted only once the editing text outruns the segment.
				if (IsTextEditing && EditingText != null && EditingText.Length > Segment.CurrentLength)
				{
					return EditingText.Length - Text.Length;
				}
				return base.ExtraTextLength;
			}
		}

		internal override ISegment Segment
		{
			get
			{
				if (Editor != null)
				{
					return HostContainer.DecimalSegment;
				}
				return null;
			}
		}

		internal override bool IsInputable
		{
			get { return true; }
		}

		internal override int SelectionOffsetInText
		{
			get
			{
				if (IsTextEditing && Editor.SelectionLength > 0)
				{
					CharPosition start = Editor.Segments.SelectionStart < Editor.Segments.SelectionEnd ? Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
					CharPosition end = Editor.Segments.SelectionStart > Editor.Segments.SelectionEnd ? Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
					// When the selection starts at or before this field and ends in a later one,
					// the offset runs from the selection start to the end of the editing text.
					if (start.SegmentIndex <= SegmentIndex && end.SegmentIndex > SegmentIndex)
					{
						return EditingText.Length - SelectionStart;
					}
				}
				return base.SelectionOffsetInText;
			}
		}

		internal override AdornedTarget CreateSnapshot()
		{
			return new DecimalPartSnapshot(this);
		}

		internal override void SyncEditingText()
		{
			string previousText = RenderedText;
			// During IME processing, rendering is left entirely to the base logic.
			if (Editor != null && Editor.IsInIMEProcessing)
			{
				base.SyncEditingText();
				return;
			}
			if (IsTextEditing && HostEditor.UiScope.IsActive)
			{
				RenderedText = EditingText;
			}
			else
			{
				base.SyncEditingText();
			}
			// An unchanged string would not redraw on its own, so the presenter is refreshed
			// explicitly.
			if (RenderedText == previousText && TextPresenter != null)
			{
				TextPresenter.Refresh();
			}
			if (HostEditor != null)
			{
				NumberDecimalSeparatorField separatorField = HostEditor.Fields[2] as NumberDecimalSeparatorField;
				// When the fraction segment is empty, the separator field at index 2 refreshes its
				// text.
				if (separatorField != null && Segment.CurrentLength == 0)
				{
					separatorField.RefreshText();
				}
			}
		}

		internal override void SyncValueWithUi()
		{
			// Nothing is done while the GcNumber host is restoring.
			if (Editor != null && !(Editor.UiScope as GcNumber).IsRestoring)
			{
				if (HasLocalEdits || !(Editor.UiScope as GcNumber).FieldsInitialized)
				{
					object storedValue;
					bool hasStoredValue = TryGetStoredValue(ValueProperty, out storedValue);
					if (HasLocalEdits)
					{
						(Editor.UiScope as GcNumber).HighlightPending = true;
						if (hasStoredValue)
						{
							// Setting an equal value raises no change, so in that case the change
							// handler is invoked directly to replay the stored value.
							if (Value != (decimal?)storedValue)
							{
								SetValue(ValueProperty, storedValue);
							}
							else
							{
								OnValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, storedValue));
							}
						}
						// Value and Text are made local if they are not already, so both are kept
						// as this field's own edits.
						if (!IsSetValue(ValueProperty))
						{
							SetValue(ValueProperty, Value);
						}
						if (!IsSetValue(NumberField.TextProperty))
						{
							SetValue(NumberField.TextProperty, Text);
						}
					}
					else if (hasStoredValue)
					{
						// Without local edits, a differing stored value only triggers a coercion;
						// an equal one replays the change handler.
						if (Value != (decimal?)storedValue)
						{
							CoerceValue(ValueProperty);
							return;
						}
						OnValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, storedValue));
					}
				}
			}
		}

		/// <summary>
		/// Outside IME editing with pending text, the base logic is used. Otherwise the text is
		/// built from the segment text before the selection, then the composition (only for the
		/// current input field), then the segment text after the selection, then the pending tail
		/// that is not in the segment. The tail length is min(pending, EditingText) minus the
		/// current segment length plus the selection length.
		/// </summary>
		internal override string BuildComposedText(string input)
		{
			if (!IsTextEditing || string.IsNullOrEmpty(m_editingText) || !Editor.IsInIMEProcessing)
			{
				return base.BuildComposedText(input);
			}
			StringBuilder builder = new StringBuilder();
			string editing = m_editingText;
			string composition = input;
			int remaining = Math.Min(editing.Length, EditingText.Length) - Segment.CurrentLength + SelectionLength;
			builder.Append(Segment.Text.Substring(0, SelectionStart));
			if (this == Editor.CurrentInputField)
			{
				builder.Append(composition);
			}
			builder.Append(Segment.Text.Substring(Math.Min(Segment.Text.Length, SelectionStart + SelectionLength)));
			if (remaining > 0)
			{
				builder.Append(editing.Substring(editing.Length - remaining));
			}
			return builder.ToString();
		}

		internal override void UpdateCompositionRanges()
		{
			CompositionRanges.Clear();
			if (!IsTextEditing || string.IsNullOrEmpty(m_editingText))
			{
				return;
			}
			// The pending characters beyond the segment, plus the selection during IME, are marked
			// as one composition range at the end of the rendered text.
			int length = Math.Min(m_editingText.Length, EditingText.Length) - Segment.CurrentLength;
			if (Editor.IsInIMEProcessing)
			{
				length += SelectionLength;
			}
			if (length > 0)
			{
				CompositionRanges.Add(new Dimensions(RenderedText.Length - length, length));
			}
		}
		#endregion

		#region Commands
		internal static void ExecuteSpinUp(object sender, ExecutedRoutedEventArgs e)
		{
			NumberDecimalPartField field = sender as NumberDecimalPartField;
			// An int command parameter overrides SpinIncrement. The spin is ignored when the
			// editor is read-only, disabled, or does not allow spinning.
			if (field != null && field.Editor != null && !field.Editor.ReadOnly && field.Editor.Enabled && field.Editor.Spin.AllowSpin)
			{
				field.DoSpinUp(e.Parameter == null ? field.SpinIncrement : (int)e.Parameter);
			}
		}

		internal static void ExecuteSpinDown(object sender, ExecutedRoutedEventArgs e)
		{
			NumberDecimalPartField field = sender as NumberDecimalPartField;
			if (field != null && field.Editor != null && !field.Editor.ReadOnly && field.Editor.Enabled && field.Editor.Spin.AllowSpin)
			{
				field.DoSpinDown(e.Parameter == null ? field.SpinIncrement : (int)e.Parameter);
			}
		}

		internal static void CanExecuteSpin(object sender, CanExecuteRoutedEventArgs e)
		{
			// Only a null or int parameter is considered. The host decides whether the spin is
			// possible, the direction comes from comparing the command with SpinUp, and the event
			// is marked handled.
			if (!e.Handled && sender is SpinnableField)
			{
				if (e.Parameter == null || e.Parameter is int)
				{
					NumberDecimalPartField field = sender as NumberDecimalPartField;
					if (field != null && field.Editor != null && !field.Editor.ReadOnly && field.Editor.Enabled && field.Editor.Spin.AllowSpin)
					{
						e.CanExecute = field.HostEditor.CanSpinField(field, (decimal)(e.Parameter == null ? field.SpinIncrement : (int)e.Parameter), FieldsEditingCommands.SpinUp == e.Command);
						e.Handled = true;
					}
				}
			}
		}
		#endregion

		#region Xml
		internal override void WriteXmlContent(XmlWriter writer)
		{
			writer.WriteStartElement("NumberDecimalPartField");
			// MinDigits and MaxDigits are always written with the invariant culture; SpinIncrement
			// is written only when it was set locally.
			writer.WriteAttributeString("MinDigits", MinDigits.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MaxDigits", MaxDigits.ToString(CultureInfo.InvariantCulture));
			if (IsSetValue(SpinIncrementProperty))
			{
				writer.WriteAttributeString("SpinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
			}
			writer.WriteEndElement();
		}

		internal override void ReadXmlContent(XmlReader reader)
		{
			// Attributes are applied in document order through the public setters, so with an
			// editor attached their range checks apply; unknown attributes are skipped.
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					switch (reader.Name)
					{
						case "MinDigits":
							MinDigits = int.Parse(reader.Value);
							break;
						case "MaxDigits":
							MaxDigits = int.Parse(reader.Value);
							break;
						case "SpinIncrement":
							SpinIncrement = int.Parse(reader.Value);
							break;
					}
				} while (reader.MoveToNextAttribute());
			}
		}
		#endregion

		/// <summary>
		/// Set by SyncValueWithSegment around a coercion, so CoerceValueCore and
		/// OnCoerceSpinIncrement take their values from the segment or the editor.
		/// </summary>
		public bool IsSyncing { get; set; }
		internal void StoreLocalValue(global::System.Windows.DependencyProperty valueProperty, object newValue) { }
		internal bool IsLoading { get; set; }
		internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ActionExecutor ActionExecutor { get; set; }
		internal bool IsEditable { get; set; }
		internal bool Canceling { get; set; }
		internal void UpdateStatus() { }
		internal bool IsSetValue(global::System.Windows.DependencyProperty textProperty) => default!;
		internal bool Reseting { get; set; }
		internal string Text { get; set; }
		internal int SelectionStart { get; set; }
		internal string RenderedText { get; set; }
		internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.TextPresenter TextPresenter { get; set; }
		internal bool TryGetStoredValue(global::System.Windows.DependencyProperty valueProperty, out object storedValue) { storedValue = default!; return default!; }
		internal int SelectionLength { get; set; }
	}
}
