using System;
using System.Reflection;
using GrapeCity.Wpf.SpreadSheet.CellType;

/// <summary>
/// Event data for a failure; every argument is required.
/// </summary>
internal class FailureEventArgs
    :EventArgs
{
    private Exception _exception;
    private string _message;
    private ErrorSource _source;
    private PropertyEditorValue _value;

    /// <summary>
    /// Create a new instance of FailureEventArgs class
    /// </summary>
    /// <param name="message">The message</param>
    /// <param name="value">The value</param>
    /// <param name="source">Indicate the event source</param>
    /// <param name="exception">The exception variable</param>
    /// <exception cref="ArgumentOutOfRangeException">Source is invalid.</exception>
    /// <exception cref="ArgumentNullException">Message, value or exception are null.</exception>
    public FailureEventArgs(string message, PropertyEditorValue value, ErrorSource source, Exception exception)
    {
        if (message == null)
        {
            throw new ArgumentNullException("message");
        }
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }
        if (!SourceValidator.IsValidSource(source))
        {
            throw new ArgumentOutOfRangeException("source");
        }
        if (exception == null)
        {
            throw new ArgumentNullException("exception");
        }
        // A TargetInvocationException is unwrapped to its inner exception so handlers see the
        // actual cause. Only the exact type is unwrapped, not subclasses.
        if (exception.GetType() == typeof(TargetInvocationException))
        {
            exception = exception.InnerException;
        }
        _message = message;
        this._value = value;
        _source = source;
        _exception = exception;
    }


    /// <summary>
    /// Get the exception.
    /// </summary>
    public Exception Exception
    {
        get
        {
            return _exception;
        }
    }


    /// <summary>
    /// Get the event message.
    /// </summary>
    public string Message
    {
        get
        {
            return _message;
        }
    }


    /// <summary>
    /// Get the event value.
    /// </summary>
    public PropertyEditorValue Value
    {
        get
        {
            return this._value;
        }
    }


    /// <summary>
    /// Get the event source.
    /// </summary>
    public ErrorSource Source
    {
        get
        {
            return _source;
        }
    }
}
