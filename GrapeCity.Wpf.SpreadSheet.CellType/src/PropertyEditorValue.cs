/*
 * Holds the current value of one property being edited and checks each new value against a fresh
 * instance of the property's owner type. TextValue converts text into the property type through
 * CreateValue and passes the result to Value. Setting Value creates a new instance of
 * ParentProperty.Owner.TargetType, sets the named property on it by reflection, and stores the
 * value in _value only if that succeeds. When an error handler is attached, exceptions from these
 * steps are passed to OnError instead of propagating.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType;

internal class PropertyEditorValue
{
    #region Fields

    private object _value;
    private PropertyBinding _state;
    private EventHandler<FailureEventArgs> _propertyWrapperError;
    #endregion

    #region Constructors

    public PropertyEditorValue(PropertyBinding state)
    {
        if (state == null)
        {
            throw new ArgumentNullException("parentProperty");
        }

        this._state = state;
    }

    #endregion

    public bool CanEdit
    {
        get
        {
            return true;
        }
    }

    #region Methods

    /// <summary>
    /// A string property gets the text as is, null or empty included; any other type gets null for
    /// empty text, or else an instance from its constructor taking one string. For example, "" for
    /// a string property stays "", while "" for another type gives null.
    /// </summary>
    protected object CreateValue(string text)
    {
        if (this.ParentProperty.PropertyType == typeof(string))
        {
            return text;
        }
        else if (!string.IsNullOrEmpty(text))
        {
            object instance = Activator.CreateInstance(this.ParentProperty.PropertyType, text);
            return instance;
        }
        return null;
    }

    protected string ConvertToText(object value)
    {
        if (value != null)
        {
            return value.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// Goes through the Value setter, so null is also applied to a new owner instance first.
    /// </summary>
    public void ClearValue()
    {
        this.Value = null;
    }

    protected object GetValue()
    {
        return this._value;
    }

    protected void StoreValue(object value)
    {
        this._value = value;
    }

    /// <summary>
    /// The instance is discarded; any exception from the constructor or the property setter escapes
    /// here, before StoreValue runs.
    /// </summary>
    protected void ApplyToCellType(object value)
    {
        var cellTypeType = this.ParentProperty.Owner.TargetType;
        var typeInstance = Activator.CreateInstance(cellTypeType, false) as CellTypeBase;
        cellTypeType.GetProperty(this.ParentProperty.Name).SetValue(typeInstance, value, null);
    }

    private void SetValueCore(object value)
    {
        // Order matters: StoreValue runs only after ApplyToCellType returns, so a rejected value
        // leaves the previous one in place.
        this.ApplyToCellType(value);
        this.StoreValue(value);
    }

    #endregion

    #region Public Properties

    public virtual PropertyBinding ParentProperty
    {
        get
        {
            return this._state;
        }
    }

    protected virtual bool HasErrorHandler
    {
        get
        {
            return (this._propertyWrapperError != null);
        }
    }

    public object Value
    {
        // With no handler, exceptions propagate to the caller; with one, they are reported and
        // null is returned.
        get
        {
            object retvalue = null;
            if (this.HasErrorHandler)
            {
                try
                {
                    retvalue = this.GetValue();
                }
                catch (Exception ex)
                {
                    this.OnError(new FailureEventArgs(ex.InnerException.Message, this, ErrorSource.Value, ex));
                }
                return retvalue;
            }
            return this.GetValue();
        }
        set
        {
            // With a handler attached, a failed set is reported and _value keeps its previous
            // content.
            if (this.HasErrorHandler)
            {
                try
                {
                    this.SetValueCore(value);
                }
                catch (Exception ex)
                {
                    this.OnError(new FailureEventArgs((ex.InnerException ?? ex).Message, this, ErrorSource.Text, ex));
                }
            }
            else
            {
                this.SetValueCore(value);
            }
        }
    }

    public string TextValue
    {
        get
        {
            string retvalue = string.Empty;
            if (this.HasErrorHandler)
            {
                try
                {
                    retvalue = this.ConvertToText(this.Value);
                }
                catch (Exception ex)
                {
                    this.OnError(new FailureEventArgs(ex.InnerException.Message, this, ErrorSource.Value, ex));
                }
                return retvalue;
            }
            return this.ConvertToText(this.Value);
        }
        set
        {
            // CreateValue failures are caught here; failures while setting Value are already
            // reported by the Value setter when a handler exists.
            if (this.HasErrorHandler)
            {
                try
                {
                    this.Value = this.CreateValue(value);
                }
                catch (Exception ex)
                {
                    this.OnError(new FailureEventArgs((ex.InnerException ?? ex).Message, this, ErrorSource.Text, ex));
                }
            }
            else
            {
                this.Value = this.CreateValue(value);
            }
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// A null argument throws; with no handler attached, the error is dropped.
    /// </summary>
    protected virtual void OnError(FailureEventArgs e)
    {
        if (e == null)
        {
            throw new ArgumentNullException("e");
        }
        if (this._propertyWrapperError != null)
        {
            this._propertyWrapperError(this, e);
        }
    }
    #endregion

    public global::FormatSettingDefinition FormatSettingDefinition { get; set; }
    public global::IropertyEditorValueValue _bridge { get; set; }
    public string FormatSetting { get; set; }
}
