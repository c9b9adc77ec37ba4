/*
 * Keeps one numeric field registered with a DateTimeSpinModel owner and holds its value in step
 * with a DateTimeSegment model and an optional INumericRange binding. Values go through
 * ConvertToModel when written to the segment and through ConvertFromModel when read back, and -1
 * and -2 mark the empty and invalid states. Range bounds come from the owner's validation mode
 * through RefreshRange, which EndUpdate calls before it pushes range and value to the binding.
 * Stepping either moves the segment model or wraps within the field's range, passing any wrap
 * count on to a chained higher field. Snapshots copy the value and bounds so Restore can put them
 * back without touching the model.
 */
using System;
using System.ComponentModel;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal abstract class CalendarHostBase:IDisposable,GrapeCity.Windows.Text.ISnapable 
{ 
	#region FT method: 6

	public const int UpperLimit = 99 ;

	public const int LowerLimit = 0 ;

	/// <summary>
	/// Sentinel for "no value set", and it always passes IsValidValue.
	/// </summary>
	public static readonly int EmptyValue = -1 ;

	/// <summary>
	/// Sentinel stored when a value falls outside MinValue..MaxValue, and it also always passes
	/// IsValidValue.
	/// </summary>
	public static readonly int InvalidValue = -2 ;

	private EventHandler valueChanged ;

	private EventHandler sourceChanged ;

	private DateTimeSpinModel owner ;

	private INumericRange binding ;

	private int minValue ;

	private bool isDynamic ;

	public abstract int TypeId {
		get;
	}
	internal abstract CalendarHostBase ChainedEditor { 
		get;
	}
	internal abstract DateTimeSegment Model { 
		get;
	}
	internal abstract int ConvertFromModel ( int value ) ;
	internal abstract int ConvertToModel ( int value ) ;
	protected int CurrentValue = EmptyValue ; //Initial 'Undefined' to differentiate whether the user is set or not 

	/// <summary>
	/// Starts unbounded so that the first MinValue assignment cannot fail against it.
	/// </summary>
	private int maxValue = int.MaxValue ;

	//// Create constructor


	public CalendarHostBase ( DateTimeSpinModel owner ) 
	{
		// Registration must succeed before the model is configured: if AddField returns false,
		// construction throws and the model is left unchanged.
		if ( owner == null ) throw new System.ArgumentNullException ( "owner" ) ;
		this.owner = owner ;
		if ( ! owner.AddField ( this ) ) throw new System.InvalidOperationException ( global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString ( "DateTimeEntity.DateTimeEntity" ) ) ;
		// Carry flags are set here and cleared again in Dispose, so the segment only takes part in
		// carrying while this field is alive.
		Model.AcceptsCarry = true ;
		Model.CarriesToParent = true ;
		Model.Linked += new System.EventHandler ( this.OnSourceChanged ) ;
	}

	public void Dispose ( ) 
	{
		this.Dispose ( true ) ;
		System.GC.SuppressFinalize ( this ) ;
	}

	protected virtual void Dispose ( bool disposing ) 
	{
		if ( disposing ) {
			// Only removes itself if the owner still maps this TypeId to this instance, so a field
			// that was never registered or was replaced cannot unregister another field.
			if ( this.owner != null && this.IsRegistered ) {
				this.owner.RemoveField ( this ) ;
			}

			if ( this.Model != null ) {
				this.Model.AcceptsCarry = false ;
				this.Model.CarriesToParent = false ;
				this.Model.Linked -= new System.EventHandler ( this.OnSourceChanged ) ;
			}
		}
	}

	public event System.EventHandler ValueChanged {
		add {
			// Lock-free add: combine with the snapshot and publish it only if the field still
			// holds that snapshot; otherwise retry with the newer list, so concurrent
			// subscriptions are never lost.
			System.EventHandler current = this.valueChanged ;
			System.EventHandler original ;
			do {
				original = current ;
				System.EventHandler combined = ( System.EventHandler ) System.Delegate.Combine ( original , value ) ;
				current = System.Threading.Interlocked.CompareExchange ( ref this.valueChanged , combined , original ) ;
			} 
			while ( (System.Object) current != (System.Object) original ) ;
		}
		remove {
			// Same compare-exchange retry loop as add, using Delegate.Remove.
			System.EventHandler current = this.valueChanged ;
			System.EventHandler original ;
			do {
				original = current ;
				System.EventHandler combined = ( System.EventHandler ) System.Delegate.Remove ( original , value ) ;
				current = System.Threading.Interlocked.CompareExchange ( ref this.valueChanged , combined , original ) ;
			} 
			while ( (System.Object) current != (System.Object) original ) ;
		}
	}

	protected virtual void RaiseValueChanged ( System.EventArgs e ) 
	{
		if ( this.valueChanged != null ) this.valueChanged.Invoke ( this , System.EventArgs.Empty ) ;
	}

	public event System.EventHandler SourceChanged {
		add {
			System.EventHandler current = sourceChanged ;
			System.EventHandler original ;
			do {
				original = current ;
				System.EventHandler combined = ( System.EventHandler ) System.Delegate.Combine ( original , value ) ;
				current = System.Threading.Interlocked.CompareExchange ( ref sourceChanged , combined , original ) ;
			} 
			while ( (System.Object) current != (System.Object) original ) ;
		}
		remove {
			System.EventHandler current = sourceChanged ;
			System.EventHandler original ;
			do {
				original = current ;
				System.EventHandler combined = ( System.EventHandler ) System.Delegate.Remove ( original , value ) ;
				current = System.Threading.Interlocked.CompareExchange ( ref sourceChanged , combined , original ) ;
			} 
			while ( (System.Object) current != (System.Object) original ) ;
		}
	}

	protected virtual void RaiseSourceChanged ( System.EventArgs e ) 
	{
		if ( sourceChanged != null ) sourceChanged.Invoke ( this , System.EventArgs.Empty ) ;
	}
	#endregion 

	#region public and internal Property : 12
	
	internal DateTimeSpinModel Host { 
		get {
			return this.owner ;
		}
	}
	
	public INumericRange Binding { 
		get {
			return binding ;
		}
		set {
			// Reference comparison, so assigning the same binding again does not re-push range or
			// value.
			if ( (System.Object) value != (System.Object) binding ) {
				if ( binding != null ) {
					// Detaches the old binding's callback first so it can no longer write into
					// this field.
					binding.ValueChangedCallback = null ;
				}

				binding = value ;
				if ( binding != null ) {
					this.binding.SetRange ( this.MinValue , this.MaxValue ) ;
					// With no usable own value, adopt the segment-derived ComputedValue; otherwise
					// the binding is made to match this field.
					if ( this.Value == InvalidValue ) {
						this.SetValue ( ComputedValue ) ;
					} else {
						this.binding.SetValue ( this.Value ) ;
					}

					// Hooked last so the SetRange and SetValue calls above do not echo back
					// through SetValue.
					this.binding.ValueChangedCallback = new System.Action < int > ( this.SetValue ) ;
				}
			}
		}
	}
	
	/// <summary>
	/// Value property
	/// </summary>
	public int Value { 
		get {
			// Dynamic fields fall back to ComputedValue until a real value is stored, so an empty
			// or invalid CurrentValue never shows through.
			if ( this.IsDynamic ) {
				if ( this.CurrentValue != EmptyValue && this.CurrentValue != InvalidValue )
					return this.CurrentValue ;
				return ComputedValue ;
			}

			return this.CurrentValue ;
		}
		internal set {
			// Out-of-range input is stored as InvalidValue and is not clamped. For example, with
			// range 1..12, assigning 13 stores -2.
			if ( value != this.CurrentValue ) this.CurrentValue = this.IsValidValue ( value ) ? value : InvalidValue ;
		}
	}
	
	public virtual int ComputedValue { 
		get {
			return this.ConvertFromModel ( this.Model.CurrentPartValue ) ;
		}
	}
	
	/// <summary>
	/// Maximum value in this element.
	/// </summary>
	public int MaxValue { 
		get {
			return this.maxValue ;
		}
		protected set {
			if ( this.maxValue != value ) {
				// Checked against the current MinValue, so RefreshRange's order of setting Max
				// before Min matters when the range shifts.
				if ( value < this.MinValue ) throw new System.ArgumentOutOfRangeException ( "MaxValue" , global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString ( "ArgumentOutOfRangeException.InvalidLowBoundArgument" , new  object[]{ "MaxValue" , value.ToString ( ) , this.MinValue } ) ) ;
				this.maxValue = value ;
				// Clamps a real stored value down to the new maximum and writes it to the segment.
				// For example, 45 with a new max of 23 becomes 23; sentinels are left alone.
				if ( this.CurrentValue != EmptyValue && this.CurrentValue != InvalidValue && this.CurrentValue > value ) {
					this.CurrentValue = value ;
					this.Model.Assign ( this.ConvertToModel ( ) , false ) ;
				}
			}
		}
	}
	
	/// <summary>
	/// Minimum value in this element.
	/// </summary>
	public int MinValue { 
		get {
			return this.minValue ;
		}
		protected set {
			if ( this.minValue != value ) {
				if ( value > this.MaxValue ) throw new System.ArgumentOutOfRangeException ( "MinValue" , global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString ( "ArgumentOutOfRangeException.InvalidHighBoundArgument" , new  object[]{ "MinValue" , value.ToString ( ) , this.MaxValue } ) ) ;
				this.minValue = value ;
				// Mirror of the MaxValue clamp: a stored value below the new minimum is raised to
				// it and written to the segment.
				if ( this.CurrentValue != EmptyValue && this.CurrentValue != InvalidValue && this.CurrentValue < value ) {
					this.CurrentValue = value ;
					this.Model.Assign ( this.ConvertToModel ( ) , false ) ;
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the maximum limit value of this type.
	/// </summary>
	public virtual int UpperLimitValue { 
		get {
			return UpperLimit ;
		}
	}
	
	/// <summary>
	/// Gets the minimum limit value of this type.
	/// </summary>
	public virtual int LowerLimitValue { 
		get {
			return LowerLimit ;
		}
	}
	
	/// <summary>
	/// Gets whether the computed value is used while no value has been set.
	/// </summary>
	public virtual bool IsDynamic { 
		get {
			return this.isDynamic ;
		}
		internal set {
			this.isDynamic = value ;
		}
	}
	
	/// <summary>
	/// Gets whether the TypeID is registered in the owner.
	/// </summary>
	public bool IsRegistered { 
		get {
			// True only when the owner's lookup by TypeId returns this very instance.
			return this.Host != null && this.Host.GetField ( this.TypeId ) == this ;
		}
	}
	
	public FieldKind ValidationMode {
		get {
			return this.Host.ValidateMode ;
		}
	}
	#endregion 

	#region  public and internal function : 30
	
	public virtual int GetMaxForMode ( FieldKind mode ) 
	{
		// Multiple takes the segment's current MaxValue, Single takes its absolute maximum, and
		// None takes this type's UpperLimitValue (99 unless overridden).
		switch ( mode ) {
			case FieldKind.Multiple: {
				return this.Model.MaxValue ;
			}
			
			case FieldKind.Single: {
				return this.Model.AbsoluteMaximum ;
			}
			
			case FieldKind.None: {
				return this.UpperLimitValue ;
			}
			
			default: {
				throw new System.ComponentModel.InvalidEnumArgumentException ( "validateMode" , ( int ) mode , typeof ( FieldKind ) ) ;
			}
			
		}
	}
	
	public virtual int GetMinForMode ( FieldKind mode ) 
	{
		// Mirrors GetMaxForMode: Multiple uses the segment's MinValue, Single uses the other model
		// member shown, and None uses LowerLimitValue.
		switch ( mode ) {
			case FieldKind.Multiple: {
				return this.Model.MinValue ;
			}
			
			case FieldKind.Single: {
				return this.Model.cpthe ;
			}
			
			case FieldKind.None: {
				return this.LowerLimitValue ;
			}
			
			default: {
				throw new System.ComponentModel.InvalidEnumArgumentException ( "validateMode" , ( int ) mode , typeof ( FieldKind ) ) ;
			}
			
		}
	}
	
	protected virtual bool IsValidValue ( int value ) 
	{
		// Sentinels always pass; anything else must lie in MinValue..MaxValue inclusive. With
		// range 0..59, 59 passes and 60 fails.
		return value == EmptyValue || value == InvalidValue || value >= this.MinValue && !( value > this.MaxValue ) ;
	}
	
	/// <summary>
	/// Sets the value of this element.
	/// </summary>
	/// <param name="value">A number word that will replace the current value of the editing cell.</param>
	public void SetValue ( int value ) 
	{
		this.SetValue ( value , true ) ;
	}
	
	/// <summary>
	/// Sets the value of this element.
	/// </summary>
	/// <param name="value">A number word that will replace the current value of the editing cell.</param>
	/// <param name="validate">Specifies whether validation is performed or not.</param>
	public virtual void SetValue ( int value , bool validate ) 
	{
		// Brackets the change so the owner sees one begin/end pair, and EndChange(validate) still
		// runs even when the value is unchanged.
		this.Host.BeginChange ( ) ;
		if ( value != this.Value ) {
			// The Value setter checks validity again, so either way the result is the value or
			// InvalidValue; the segment is then updated without validation.
			this.Value = this.IsValidValue ( value ) ? value : InvalidValue ;
			this.Model.Assign ( this.ConvertToModel ( ) , false ) ;
		}

		this.Host.EndChange ( validate ) ;
	}
	
	internal void RefreshRange ( ) 
	{
		// The value is re-read from the segment before the bounds change, so the clamping in the
		// bound setters acts on current data.
		this.CurrentValue = this.ConvertFromModel ( ) ;
		this.MaxValue = this.GetMaxForMode ( this.ValidationMode ) ;
		this.MinValue = this.GetMinForMode ( this.ValidationMode ) ;
	}
	
	protected int ConvertFromModel ( ) 
	{
		//Convert to the int value in internal format.
		return this.ConvertFromModel ( this.Model.Value ) ;
	}
	
	protected int ConvertToModel ( ) 
	{
		//Convert to the int value in display format.
		return this.ConvertToModel ( this.Value ) ;
	}
	
	protected virtual void OnSourceChanged ( object sender , System.EventArgs e ) 
	{
	}
	
	protected virtual void OnOwnerChanged ( object sender , System.EventArgs e ) 
	{
	}
	
	internal virtual void BeginUpdate ( ) 
	{
	}
	
	internal virtual void EndUpdate ( ) 
	{
		this.RefreshRange ( ) ;
		// The binding gets the fresh range first. A valid own value is pushed out; otherwise a
		// non-invalid binding value is pulled in without validation.
		if ( this.Binding != null ) {
			this.Binding.SetRange ( this.MinValue , this.MaxValue ) ;
			if ( this.Value != InvalidValue ) {
				this.Binding.SetValue ( this.Value ) ;
			} else if ( this.Binding.Value != InvalidValue ) {
				this.SetValue ( this.Binding.Value , false ) ;
			}
		}
	}
	
	/// <summary>
	/// Changes the value by the specified value.
	/// </summary>
	/// <param name="delta">A change amount.</param>
	protected virtual void StepByCountLinear ( int delta , bool validate ) 
	{
		// When every field is empty the owner rolls the whole value; here a zero delta counts as
		// forward.
		if ( this.Host.IsAllEmpty ) {
			if ( delta >= 0 )
				this.Host.RollForward ( true ) ;
			else 
				this.Host.RollBackward ( true ) ;
		} else {
			// From an empty or invalid state the first step lands on a bound and uses up one unit.
			// For example, delta 3 sets the minimum and then moves 2.
			if ( this.Value == EmptyValue || this.Value == InvalidValue ) {
				if ( delta > 0 ) {
					this.SetToMinimum ( true ) ;
					delta -- ;
				} else {
					this.SetToMaximum ( true ) ;
					delta ++ ;
				}
			}

			if ( delta != 0 ) {
				this.MoveCyclic ( delta , validate ) ;
			}
		}
	}
	
	internal virtual bool MoveCyclic ( int delta , bool validate ) 
	{
		int carry = 0 ;
		// Held as long so the intermediate sums do not overflow before the checked casts.
		long value = this.Value ;
		int max = this.MaxValue ;
		int min = this.MinValue ;
		//Calculate carry & the amount below.
		if ( delta < 0 ) {
			// Division and remainder truncate toward zero, measured from max. For range 0..59,
			// value 2 and delta -5: (2-59-5) = -62, so carry = -1 and value = -2+59 = 57.
			carry = checked ( ( int ) ( ( value - max + delta ) / ( max - min + 1 ) ) ) ;
			value = checked ( ( value - max + delta ) % ( max - min + 1 ) + max ) ;
		} else {
			// Measured from min. For range 0..59, value 58 and delta 5: (58-0+5) = 63, so carry =
			// 1 and value = 63%60 = 3.
			carry = checked ( ( int ) ( ( value - min + delta ) / ( max - min + 1 ) ) ) ;
			value = checked ( ( value - min + delta ) % ( max - min + 1 ) + min ) ;
		}

		//Upper element sets and calculates a value, if a carry occurs.
		if ( carry != 0 && this.ChainedEditor != null && this.ChainedEditor.Value != EmptyValue && this.ChainedEditor.Value != InvalidValue && !this.ChainedEditor.IsDynamic ) {
			bool succeeded = this.ChainedEditor.MoveCyclic ( carry , validate ) ;
			if ( ! ( succeeded ) ) return succeeded ;
		}

		//Set your own value.
		this.SetValue ( ( int ) value ) ;
		return true ;
	}
	
	/// <summary>
	/// Changes the value by the specified amount through the model.
	/// </summary>
	/// <param name="delta">A change amount.</param>
	protected virtual void StepByCountCyclic ( int delta , bool validate ) 
	{
		// Same as the linear path except that a zero delta rolls backward when all fields are
		// empty; Step never passes zero here.
		if ( this.Host.IsAllEmpty ) {
			if ( delta > 0 )
				this.Host.RollForward ( true ) ;
			else 
				this.Host.RollBackward ( true ) ;
		} else {
			if ( this.Value == EmptyValue || this.Value == InvalidValue ) {
				if ( delta > 0 ) {
					this.SetToMinimum ( true ) ;
					delta -- ;
				} else {
					this.SetToMaximum ( true ) ;
					delta ++ ;
				}
			}

			if ( delta != 0 ) {
				this.MoveModel ( delta , validate ) ;
			}
		}
	}
	
	internal virtual bool MoveModel ( int delta , bool validate ) 
	{
		// A segment with no usable value cannot add, so the field falls back to the wrapping
		// MoveCyclic path.
		if ( this.Model.Value == DateTimeSegment.Empty || this.Model.Value == DateTimeSegment.Invalid ) this.MoveCyclic ( delta , validate ) ;
		else this.Model.Add ( delta , validate ) ;
		return true ;
	}
	
	/// <summary>
	/// Move forward or backward.
	/// </summary>
	/// <param name="delta">A change amount.</param>
	public virtual void Step ( int delta , bool validate ) 
	{
		// Returns before BeginChange, so a zero step makes no begin/end pair on the owner.
		if ( delta == 0 ) return ;
		this.Host.BeginChange ( ) ;
		// Multiple mode steps through the segment model; the other modes wrap within this field's
		// own bounds.
		if ( this.ValidationMode == FieldKind.Multiple ) {
			this.StepByCountCyclic ( delta , validate ) ;
		} else {
			this.StepByCountLinear ( delta , validate ) ;
		}

		this.Host.EndChange ( ) ;
	}
	
	/// <summary>
	/// Sets the maximum value.
	/// </summary>
	public virtual void SetToMaximum ( bool validate ) 
	{
		// With a binding, the value is taken from what the binding reports after
		// RemoveAt(MaxValue), not from MaxValue directly.
		if ( this.Binding != null ) {
			this.Binding.RemoveAt ( this.MaxValue ) ;
			this.SetValue ( this.Binding.Value , validate ) ;
		} else {
			//Move to the maximum value.
			this.SetValue ( this.MaxValue , validate ) ;
		}
	}
	
	/// <summary>
	/// Sets the minimum value.
	/// </summary>
	public virtual void SetToMinimum ( bool validate ) 
	{
		// Mirror of SetToMaximum: the binding, when present, decides the resulting value.
		if ( this.Binding != null ) {
			//Move to the minimum value.
			this.Binding.RemoveAt ( this.MinValue ) ;
			this.SetValue ( this.Binding.Value , validate ) ;
		} else {
			//Move to the minimum value.
			this.SetValue ( this.MinValue , validate ) ;
		}
	}
	
	/// <summary>
	/// Sets the maximum value.
	/// </summary>
	public virtual void ForceToMaximum ( bool validate ) 
	{
		//Move to the maximum value.
		this.SetValue ( this.MaxValue , validate ) ;
	}
	
	/// <summary>
	/// Sets the minimum value.
	/// </summary>
	public virtual void ForceToMinimum ( bool validate ) 
	{
		//Move to the minimum value.
		this.SetValue ( this.MinValue , validate ) ;
	}
	
	/// <summary>
	/// Clears the value.
	/// </summary>
	public virtual void ForceToEmpty ( bool validate ) 
	{
		// EmptyValue always passes IsValidValue, so this stores -1 and writes its converted form
		// to the segment.
		this.SetValue ( EmptyValue , validate ) ;
	}
	
	public virtual object GetSnapshot ( ) 
	{
		return new State ( this ) ;
	}
	#endregion 

	#region protected type definition : 1
	#region class
	
	/// <summary>
	/// Copies the raw backing fields, not the property values, so a dynamic field's ComputedValue
	/// fallback is not captured.
	/// </summary>
	protected class State 
	{
		public int CurrentValue ;
		public int _maxValue ;
		public int _minValue ;
		
		public State ( CalendarHostBase host ) 
		{
			this.CurrentValue = host.CurrentValue ;
			this._maxValue = host.maxValue ;
			this._minValue = host.minValue ;
		}
		
	}
	#endregion 
	#endregion 

	public virtual void Restore ( object snapshot ) 
	{
		// Anything other than a State, null included, is silently ignored.
		CalendarHostBase.State state = snapshot as State ;
		if ( state != null ) {
			// Writes the backing fields directly, which skips the range checks, clamping, segment
			// update and events.
			this.CurrentValue = state.CurrentValue ;
			this.maxValue = state._maxValue ;
			this.minValue = state._minValue ;
		}
	} 

	#region the fields' other names for the members above

	/// <summary>
	/// Alternate names that forward to the members above with no extra logic.
	/// </summary>
	internal DateTimeSpinModel Owner => this.Host ;
	public FieldKind ValidateMode => this.ValidationMode ;
	public static int Empty => EmptyValue ;
	public static int Invalid => InvalidValue ;
	internal DateTimeSegment Target => this.Model ;
	internal DateTimeSegment Bounds => this.Model ;
	internal CalendarHostBase ParentField => this.ChainedEditor ;
	internal INumericRange Units => this.Binding ;
	internal INumericRange TimeField => this.Binding ;
	internal int MaximumYear => this.UpperLimitValue ;
	internal int MinimumYear => this.LowerLimitValue ;
	internal int FixedValue => this.UpperLimitValue ;
	internal int LowBound => this.LowerLimitValue ;
	/// <summary>
	/// Set on a field that another field created for itself rather than one the user placed.
	/// </summary>
	public bool IsAutoCreated { get ; set ; }
	/// <summary>
	/// Shares storage with IsAutoCreated.
	/// </summary>
	public bool isAutoContains { get => this.IsAutoCreated ; set => this.IsAutoCreated = value ; }
	internal void Attach ( ) => this.RefreshRange ( ) ;
	internal void Reset ( ) => this.RefreshRange ( ) ;
	internal void ModifyBegin ( ) => this.BeginUpdate ( ) ;
	internal void ModifyEnd ( ) => this.EndUpdate ( ) ;
	/// <summary>
	/// These forward to this field's BeginUpdate/EndUpdate, not to the owner's
	/// BeginChange/EndChange used by SetValue and Step.
	/// </summary>
	internal void BeginChange ( ) => this.BeginUpdate ( ) ;
	internal void EndChange ( ) => this.EndUpdate ( ) ;
	/// <summary>
	/// Forwards directly to MoveCyclic, so it wraps and carries without the empty-value handling of
	/// Step.
	/// </summary>
	internal bool TryStep ( int value , bool checkBound ) => this.MoveCyclic ( value , checkBound ) ;
	internal void Assign ( int value , bool validate ) => this.SetValue ( value , validate ) ;
	public object CreateSnapshot ( ) => this.GetSnapshot ( ) ;
	public void RestoreSnapshot ( object snapshot ) => this.Restore ( snapshot ) ;
	#endregion

	public void StepForward(bool arg0) { }
	public void StepBackward(bool arg0) { }
	public void ResetFields(bool arg0) { }
	public void RollBackward(bool arg0) { }
	public void RollForward(bool arg0) { }
	public int p_zg { get; set; }
	public static int _wz { get; set; }
	public static int _xa { get; set; }
	public void ApplySpin(int increment, bool up) { }
	public global::INumericRange p_xk { get; set; }
	public void m_xg(int arg0) { }
}
