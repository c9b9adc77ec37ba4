/*
 * Carries a routed event with four read-only flags, each decoded once from an EditOptions bit mask
 * when constructed; the parameterless constructor leaves every flag false.
 */
using System.Linq;
using System.Windows;

internal class FlaggedRoutedEventArgs : RoutedEventArgs
{
    internal FlaggedRoutedEventArgs()
    { }

    internal FlaggedRoutedEventArgs(RoutedEvent routedEvent, object source, EditOptions options) : base(routedEvent, source)
    {
        // Each flag is true when its own bit is set, whatever other bits are set; for example,
        // Second|Third gives IsPrimary and IsDeferred.
        _isPrimary = (options & EditOptions.Second) != 0;
        _isSecondary = (options & EditOptions.First) != 0;
        _isDeferred = (options & EditOptions.Third) != 0;
        _isSuspended = (options & EditOptions.Fourth) != 0;
    }

    public bool IsPrimary
    {
        get
        {
            return _isPrimary;
        }
    }

    public bool IsSecondary
    {
        get
        {
            return _isSecondary;
        }
    }

    /// <summary>
    /// True when either the Fourth or the Third bit was set.
    /// </summary>
    public bool IsSuspendedOrDeferred
    {
        get
        {
            return _isSuspended || _isDeferred;
        }
    }

    public bool IsDeferred
    {
        get
        {
            return _isDeferred;
        }
    }

    public bool IsSuspended
    {
        get
        {
            return _isSuspended;
        }
    }

    private bool _isPrimary;
    private bool _isSecondary;
    private bool _isDeferred;
    private bool _isSuspended;
}
