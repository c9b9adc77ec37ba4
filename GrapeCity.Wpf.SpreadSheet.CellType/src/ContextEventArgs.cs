using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

/// <summary>
/// The ContextEventArgs is an event data type that carries the edit options of an editing context.
/// </summary>
internal class ContextEventArgs : EventArgs
{
    /// <summary>
    /// Defaults to EditOptions.None when the parameterless constructor is used.
    /// </summary>
    EditOptions _context;

    /// <summary>
    /// Initializes a new instance of the ContextEventArgs class.
    /// </summary>
    public ContextEventArgs() : this(EditOptions.None)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ContextEventArgs class.
    /// </summary>
    /// <param name="context">One of the EditOptions values.</param>
    public ContextEventArgs(EditOptions context)
    {
        _context = context;
    }

    /// <summary>
    /// Gets and sets the edit options of the context.
    /// </summary>
    public EditOptions Context
    {
        get
        {
            return _context;
        }
        set
        {
            _context = value;
        }
    }
}
