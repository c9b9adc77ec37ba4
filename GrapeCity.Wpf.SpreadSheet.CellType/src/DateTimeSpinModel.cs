/*
 * Coordinates a set of date-time field editors with one DateTimeInput engine that holds the actual
 * value. Fields are kept in a SortedList keyed by TypeId, so every loop visits them in ascending
 * TypeId order. Bulk operations bracket all fields with BeginChange and EndChange, so the engine
 * recomputes its value once through UpdateValue. Setters that change Value or the bounds raise the
 * bindingSource flag on SuspendState while they run. Fields flagged isAutoContains are skipped by
 * the state checks and are replaced when a field with the same TypeId is added. Snapshot support
 * captures and restores bounds, modes, every field and the engine together.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

#region DateTimeSpinModel

internal class DateTimeSpinModel : GrapeCity.Windows.Text.ISnapable
{
    #region Fields

    /// <summary>
    /// The bindingSource bit is set while this model pushes a value, bounds or a spin into the
    /// engine, and cleared afterwards.
    /// </summary>
    internal ChangeFlags SuspendState;
    private DateTimeInput _dataField;

    /// <summary>
    /// Read only by IsOutsideBounds, which enforces MinValue and MaxValue just for
    /// JapaneseEraCalendar.
    /// </summary>
    private Type _textType = typeof(GregorianEraCalendar);
    /// <summary>
    /// Kinds stamped onto values read back. _dataKind applies to CurrentDate and _textKind to
    /// Value, each taken from the last date assigned to that property.
    /// </summary>
    private DateTimeKind _dataKind = DateTimeKind.Local;
    private DateTimeKind _textKind = DateTimeKind.Local;

    private DateTime _maxValue = DateTime.MaxValue;

    private DateTime _minValue = DateTime.MinValue;
    /// <summary>
    /// Field editors keyed by TypeId, with at most one field per id, kept in ascending order.
    /// </summary>
    private SortedList<int, CalendarHostBase> _validBranchs = new SortedList<int, CalendarHostBase>();

    internal const ChangeFlags.ChangeFlag SuspendFlag =
        ChangeFlags.ChangeFlag.bindingSource;

    private FieldKind _validateMode = FieldKind.UseCurrentValue;
    private DateSpinMode _dateSpinMode;

    #endregion Fields

    #region Constructors

    public DateTimeSpinModel()
    {
        _dataField = new DateTimeInput();
    }

    #endregion Constructors

    /// <summary>
    /// Forwards subscriptions to the engine's Changed event, so handlers fire whenever the engine
    /// reports a change.
    /// </summary>
    public event EventHandler ValueChanged
    {
        add { _dataField.Changed += value; }
        remove { _dataField.Changed -= value; }
    }

    #region Properties

    internal Type CalendarType
    {
        get { return _textType; }
        set { _textType = value; }
    }

    internal DateTimeInput Engine => _dataField;

    public bool IsOutOfRange => IsOutsideBounds(Value);

    internal DateTimeKind ValueKind => _dataKind;

    /// <summary>
    /// Relabels the engine's BaseTime with the stored Kind without converting the clock value. For
    /// example, a Utc 10:00 is returned as Local 10:00 under the default Local kind.
    /// </summary>
    public DateTime CurrentDate
    {
        get
        {
            var dt = _dataField.BaseTime;
            if (dt.Kind != _dataKind)
            {
                return DateTime.SpecifyKind(dt, _dataKind);
            }

            return dt;
        }
        set
        {
            _dataField.BaseTime = value;
            _dataKind = value.Kind;
        }
    }

    internal DateTimeKind ResultKind => _textKind;

    /// <summary>
    /// Reads return the engine value stamped with the Kind of the last non-null value set. A null
    /// assignment leaves that kind unchanged.
    /// </summary>
    public DateTime? Value
    {
        get
        {
            var value = _dataField.Value;
            if (value.HasValue && value.Value.Kind != _textKind)
            {
                return
                    DateTime.SpecifyKind(value.Value, _textKind);
            }
            else
            {
                return value;
            }
        }
        set
        {
            // The fields are bracketed so the engine value is set once. EndChange(false) skips
            // UpdateValue, so the assigned value is not recomputed from the fields.
            SuspendState[ChangeFlags.ChangeFlag.bindingSource] = true;

            BeginChange();

            _dataField.SetValue(value);

            // Only reachable under the Japanese calendar. After the value is stored, the engine's
            // parts are set from a null date.
            if (IsOutsideBounds(value))
            {
                // value overflow
                _dataField.SetPartsDateTime(null, true);
            }

            EndChange(false);

            SuspendState[ChangeFlags.ChangeFlag.bindingSource] = false;

            if (value.HasValue)
            {
                _textKind = value.Value.Kind;
            }
        }
    }

    /// <summary>
    /// An unchanged value is a no-op, and a maximum below MinValue throws with a localized message.
    /// The new bound reaches the engine inside a field bracket, without recomputing the value.
    /// </summary>
    public DateTime MaxValue
    {
        get { return _maxValue; }
        internal set
        {
            if (_maxValue != value)
            {
                if (value < MinValue)
                {
                    throw new ArgumentOutOfRangeException("MaxValue",
                        SR.GetString(
                            "ArgumentOutOfRangeException.InvalidLowBoundArgument",
                            "MaxValue",
                            CalendarDefaults.GetDate(value),
                            CalendarDefaults.GetDate(MinValue)));
                }

                SuspendState[ChangeFlags.ChangeFlag.bindingSource] = true;

                BeginChange();
                _maxValue = value;
                _dataField.MaxValue = value;
                EndChange(false);
                SuspendState[ChangeFlags.ChangeFlag.bindingSource] = false;
            }
        }
    }

    /// <summary>
    /// Mirror of MaxValue: a minimum above MaxValue throws. To move both bounds past each other,
    /// set them in the order that keeps MinValue at or below MaxValue at every step.
    /// </summary>
    public DateTime MinValue
    {
        get { return _minValue; }
        internal set
        {
            if (_minValue != value)
            {
                if (value > MaxValue)
                {
                    throw new ArgumentOutOfRangeException("MinValue",
                        SR.GetString(
                            "ArgumentOutOfRangeException.InvalidHighBoundArgument",
                            "MinValue",
                            CalendarDefaults.GetDate(value),
                            CalendarDefaults.GetDate(MaxValue)));
                }

                SuspendState[ChangeFlags.ChangeFlag.bindingSource] = true;

                BeginChange();
                _minValue = value;
                _dataField.MinValue = value;
                EndChange(false);
                SuspendState[ChangeFlags.ChangeFlag.bindingSource] = false;
            }
        }
    }

    /// <summary>
    /// True when every field not flagged isAutoContains sits at its top value, and also true when
    /// there are no such fields. The first field below its top ends the loop with false.
    /// </summary>
    public bool IsAtMaximum
    {
        get
        {
            var i = true;
            foreach (var branch in _validBranchs.Values)
            {
                if (branch.isAutoContains)
                {
                    continue;
                }

                // In Hour0As12 mode, 12 stands for hour 0, the first hour of a period. The last
                // hour is therefore one below MaxValue, for example 11 when MaxValue is 12;
                // twelve-hour HourFields are checked the same way.
                var hourBranch = branch as HourSpinField;
                if (hourBranch != null && hourBranch.ValidateMode != FieldKind.IgnoreCurrentValue
                                       && hourBranch.Hour12Setting == Hour12Mode.Hour0As12)
                {
                    if (hourBranch.Value == hourBranch.MaxValue - 1)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                var amPmBranch = (branch as HourField);
                if (amPmBranch != null && (amPmBranch).ValidateMode != FieldKind.IgnoreCurrentValue
                                       && amPmBranch.TwelveHourMode)
                {
                    if (amPmBranch.Value == amPmBranch.MaxValue - 1)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                // A two-digit year is at its top when it equals the last two digits of
                // TwoDigitYearMax, for example 49 for 2049.
                var yearBranch = (branch as TwoDigitYearField);
                if (yearBranch != null && yearBranch.ValidateMode != FieldKind.IgnoreCurrentValue
                                       && yearBranch.DigitType == YearDigitType.TwoDigitYear)
                {
                    if (yearBranch.Value == yearBranch.TwoDigitYearMax % 100)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                if (branch.Value != branch.MaxValue)
                {
                    i = false;
                    break;
                }
            }

            return i;
        }
    }

    /// <summary>
    /// Counterpart of IsAtMaximum. The Hour0As12 hour and the twelve-hour HourField are lowest at
    /// MaxValue itself. A two-digit year is lowest at the value just after TwoDigitYearMax, for
    /// example (2049 + 1) % 100 = 50.
    /// </summary>
    public bool IsAtMinimum
    {
        get
        {
            var i = true;
            foreach (var branch in _validBranchs.Values)
            {
                if (branch.isAutoContains)
                {
                    continue;
                }

                var hourBranch = branch as HourSpinField;
                if (hourBranch != null && hourBranch.ValidateMode != FieldKind.IgnoreCurrentValue
                                       && hourBranch.Hour12Setting == Hour12Mode.Hour0As12)
                {
                    if (hourBranch.Value == hourBranch.MaxValue)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                var amPmBranch = (branch as HourField);
                if (amPmBranch != null && (amPmBranch).ValidateMode != FieldKind.IgnoreCurrentValue
                                       && amPmBranch.TwelveHourMode)
                {
                    if (amPmBranch.Value == amPmBranch.MaxValue)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                var yearBranch = (branch as TwoDigitYearField);
                if (yearBranch != null && yearBranch.ValidateMode != FieldKind.IgnoreCurrentValue
                                       && yearBranch.DigitType == YearDigitType.TwoDigitYear)
                {
                    if (yearBranch.Value == (yearBranch.TwoDigitYearMax + 1) % 100)
                    {
                        continue;
                    }
                    else
                    {
                        i = false;
                        break;
                    }
                }

                if (branch.Value != branch.MinValue)
                {
                    i = false;
                    break;
                }
            }

            return i;
        }
    }

    /// <summary>
    /// True when every field not flagged isAutoContains holds the Empty marker, including when
    /// there are none.
    /// </summary>
    public bool IsAllEmpty
    {
        get
        {
            var i = true;
            foreach (var branch in _validBranchs.Values)
            {
                if (branch.isAutoContains)
                {
                    continue;
                }
                if (branch.Value != CalendarHostBase.Empty)
                {
                    i = false;
                    break;
                }
            }

            return i;
        }
    }

    /// <summary>
    /// Becomes false as soon as any field not flagged isAutoContains is Empty or Invalid; an empty
    /// field set counts as fully defined.
    /// </summary>
    public bool IsFullyDefined
    {
        get
        {
            var i = true;
            foreach (var branch in _validBranchs.Values)
            {
                if (branch.isAutoContains)
                {
                    continue;
                }
                if (branch.Value == CalendarHostBase.Empty
                    || branch.Value == CalendarHostBase.Invalid)
                {
                    i = false;
                    break;
                }
            }

            return i;
        }
    }

    internal SortedList<int, CalendarHostBase> Fields
    {
        get { return _validBranchs; }
    }

    /// <summary>
    /// A change re-applies the current value under the new mode. The value is saved, the fields are
    /// bracketed with a notifying EndChange, and a non-null saved value is assigned again through
    /// Value.
    /// </summary>
    public FieldKind ValidateMode
    {
        get { return _validateMode; }
        set
        {
            if (_validateMode != value)
            {
                var backupValue = Value;

                BeginChange();
                _validateMode = value;
                EndChange();

                if (backupValue.HasValue)
                {
                    Value = backupValue;
                }
            }
        }
    }

    public DateSpinMode SpinMode
    {
        get { return _dateSpinMode; }
        set
        {
            if (_dateSpinMode != value)
            {
                _dateSpinMode = value;
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds the field when its TypeId is free. If the id is held by a field flagged isAutoContains,
    /// the new field takes its slot and the old one is disposed after the swap. Any other case
    /// returns false and leaves the list unchanged, including null or a second unflagged field with
    /// the same id.
    /// </summary>
    public bool AddField(CalendarHostBase field)
    {
        if (field == null)
        {
            return false;
        }

        if (_validBranchs.ContainsKey(field.TypeId))
        {
            var existing = _validBranchs[field.TypeId];
            if (existing != null && existing.isAutoContains)
            {
                _validBranchs[field.TypeId] = field;
                existing.Dispose();
                return true;
            }
        }
        else
        {
            _validBranchs.Add(field.TypeId, field);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes whichever field holds the same TypeId, which need not be this instance.
    /// </summary>
    public bool RemoveField(CalendarHostBase field)
    {
        if (field == null)
        {
            return false;
        }

        return _validBranchs.Remove(field.TypeId);
    }

    /// <summary>
    /// Returns null when no field has the id.
    /// </summary>
    public CalendarHostBase GetField(int typeId)
    {
        CalendarHostBase field = null;
        _validBranchs.TryGetValue(typeId, out field);
        return field;
    }

    /// <summary>
    /// Unflagged fields always step, and fields flagged isAutoContains step only while Empty or
    /// Invalid. Each field is told not to notify, and the engine recomputes once afterwards when
    /// notify is true.
    /// </summary>
    internal void StepForward(bool notify)
    {
        foreach (var branch in _validBranchs.Values)
        {
            if (!branch.isAutoContains
                || branch.Value == CalendarHostBase.Empty
                || branch.Value == CalendarHostBase.Invalid)
            {
                branch.StepForward(false);
            }
        }

        if (notify)
        {
            _dataField.UpdateValue();
        }
    }

    internal void StepBackward(bool notify)
    {
        foreach (var branch in _validBranchs.Values)
        {
            if (!branch.isAutoContains
                || branch.Value == CalendarHostBase.Empty
                || branch.Value == CalendarHostBase.Invalid)
            {
                branch.StepBackward(false);
            }
        }

        if (notify)
        {
            _dataField.UpdateValue();
        }
    }

    internal void ResetFields(bool notify)
    {
        foreach (var branch in _validBranchs.Values)
        {
            branch.ResetFields(false);
        }

        if (notify)
        {
            _dataField.UpdateValue();
        }
    }

    /// <summary>
    /// Only fields that are Empty or Invalid are rolled, flagged fields included; fields holding a
    /// value keep it.
    /// </summary>
    internal void RollBackward(bool notify)
    {
        foreach (var branch in _validBranchs.Values)
        {
            if (branch.Value == CalendarHostBase.Empty
                || branch.Value == CalendarHostBase.Invalid)
            {
                branch.RollBackward(false);
            }
        }

        if (notify)
        {
            _dataField.UpdateValue();
        }
    }

    internal void RollForward(bool notify)
    {
        foreach (var branch in _validBranchs.Values)
        {
            if (branch.Value == CalendarHostBase.Empty
                || branch.Value == CalendarHostBase.Invalid)
            {
                branch.RollForward(false);
            }
        }

        if (notify)
        {
            _dataField.UpdateValue();
        }
    }

    /// <summary>
    /// Reports out of range only for a non-null value while CalendarType is JapaneseEraCalendar.
    /// With the default Gregorian type, every date returns false, so IsOutOfRange is false too.
    /// </summary>
    internal bool IsOutsideBounds(DateTime? value)
    {
        if (value.HasValue && CalendarType == typeof(JapaneseEraCalendar))
        {
            if ((value.Value < MinValue) || (value.Value > MaxValue))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A complete value moves by the duration. Otherwise, a fully defined field set commits
    /// CurrentDate. An all-empty set jumps to MinValue for a positive span and to MaxValue for a
    /// zero or negative one. A partial set rolls its Empty or Invalid fields.
    /// </summary>
    public void SpinBy(TimeSpan timeSpan, bool isKeyDown)
    {
        SuspendState[ChangeFlags.ChangeFlag.bindingSource] = true;

        BeginChange();
        if (Value.HasValue)
        {
            _dataField.AddDuration(timeSpan, isKeyDown);
        }
        else
        {
            if (IsFullyDefined)
            {
                _dataField.SetValue(CurrentDate);
            }
            else if (IsAllEmpty)
            {
                if (timeSpan.Ticks > 0)
                {
                    _dataField.SetValue(MinValue);
                }
                else
                {
                    _dataField.SetValue(MaxValue);
                }
            }
            else
            {
                if (timeSpan.Ticks > 0)
                {
                    RollForward(true);
                }
                else
                {
                    RollBackward(true);
                }
            }
        }

        // Notifying close, so the engine recomputes its value from the fields after any of the
        // branches above.
        EndChange();

        SuspendState[ChangeFlags.ChangeFlag.bindingSource] = false;
    }

    /// <summary>
    /// Opens a change on every field in TypeId order, and each call needs a matching EndChange.
    /// </summary>
    public void BeginChange()
    {
        for (var i = 0; i < _validBranchs.Values.Count; i++)
        {
            _validBranchs.Values[i].BeginChange();
        }
    }

    public void EndChange()
    {
        EndChange(true);
    }

    /// <summary>
    /// Closes the change on every field and, when notify is set, has the engine recompute its
    /// value. With no fields, nothing runs, not even the update.
    /// </summary>
    public void EndChange(bool notify)
    {
        if (_validBranchs.Values.Count > 0)
        {
            for (var i = 0; i < _validBranchs.Values.Count; i++)
            {
                _validBranchs.Values[i].EndChange();
            }

            if (notify)
            {
                _dataField.UpdateValue();
            }
        }
    }

    #region Implement ISnappable

    /// <summary>
    /// Captures the model settings, all current fields and the engine state in one object.
    /// </summary>
    object GrapeCity.Windows.Text.ISnapable.CreateSnapshot()
    {
        return new DateTimeSnapshot(this);
    }

    /// <summary>
    /// Writes the fields directly, bypassing the setters' range checks and change brackets. Only
    /// fields recorded in the snapshot are restored, matched by instance, and the engine state is
    /// restored last. An object of any other type is ignored.
    /// </summary>
    void GrapeCity.Windows.Text.ISnapable.RestoreSnapshot(object snap)
    {
        var s = snap as DateTimeSnapshot;
        if (s != null)
        {
            _maxValue = s._maxValue;
            _minValue = s._minValue;

            _textType = s.CalendarType;
            _validateMode = s.ValidateMode;
            _dateSpinMode = s.SpinMode;

            foreach (var kp in s.FieldStates)
            {
                kp.Key.RestoreSnapshot(kp.Value);
            }

            _dataField.RestoreSnapshot(s.EngineState);
        }
    }

    #endregion

    #endregion Methods

    #region Snap

    /// <summary>
    /// Per-field states are keyed by the field object itself, so a restore reaches exactly the
    /// instances present at capture.
    /// </summary>
    protected class DateTimeSnapshot
    {
        public object EngineState;
        public DateTime _maxValue;
        public DateTime _minValue;

        public Type CalendarType;
        public FieldKind ValidateMode;
        public DateSpinMode SpinMode;
        public Dictionary<CalendarHostBase, object> FieldStates = new Dictionary<CalendarHostBase, object>();

        public DateTimeSnapshot(DateTimeSpinModel s)
        {
            foreach (var branch in s.Fields.Values)
            {
                FieldStates.Add(branch, branch.CreateSnapshot());
            }

            EngineState = s.Engine.CreateSnapshot();

            _maxValue = s._maxValue;
            _minValue = s._minValue;

            CalendarType = s._textType;
            ValidateMode = s._validateMode;
            SpinMode = s._dateSpinMode;
        }
    }

    #endregion Snap
}

#endregion DateTimeSpinModel
