using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Valrebex.WPF.Views.Suite;

public sealed class AltTitleState : INotifyPropertyChanged
{
  private string _defaultHeader = "";
  private string _altTitle = "";
  private bool _useCustomHeader;

  public string DefaultHeader
  {
    get => _defaultHeader;
    set
    {
      string next = value ?? "";
      if (_defaultHeader == next)
      {
        return;
      }
      _defaultHeader = next;
      OnPropertyChanged(nameof(DefaultHeader));
      OnPropertyChanged(nameof(EffectiveHeader));
    }
  }

  public bool UseCustomHeader
  {
    get => _useCustomHeader;
    set
    {
      if (_useCustomHeader == value)
      {
        return;
      }

      _useCustomHeader = value;
      // Seed the label from the default so switching custom on does not blank the header; an
      // existing label is kept.
      if (_useCustomHeader && string.IsNullOrEmpty(_altTitle) && !string.IsNullOrEmpty(_defaultHeader))
      {
        _altTitle = _defaultHeader;
        OnPropertyChanged(nameof(AltTitle));
      }

      OnPropertyChanged(nameof(UseCustomHeader));
      OnPropertyChanged(nameof(EffectiveHeader));
    }
  }

  public string AltTitle
  {
    get => _altTitle;
    set
    {
      string next = value ?? "";
      if (_altTitle == next)
      {
        return;
      }

      // Clearing the label never switches custom off, so with custom on the header then shows
      // blank.
      _altTitle = next;
      /* Typing a custom label implies the user wants it to win over the catalog default. */
      if (!_useCustomHeader && !string.IsNullOrEmpty(next))
      {
        _useCustomHeader = true;
        OnPropertyChanged(nameof(UseCustomHeader));
      }

      OnPropertyChanged(nameof(AltTitle));
      OnPropertyChanged(nameof(EffectiveHeader));
    }
  }

  /// <summary>
  /// With custom on, this returns the label even when it is empty.
  /// </summary>
  public string EffectiveHeader => _useCustomHeader ? _altTitle : _defaultHeader;

  /// <summary>
  /// Adopt a snapshot. Custom is only kept when AltTitle still differs from the
  /// catalog default, so redundant copies do not auto-toggle the header.
  /// </summary>
  public void Initialize(string defaultHeader, bool useCustomHeader, string altTitle)
  {
    // Fields are set directly, so no PropertyChanged events are raised here.
    _defaultHeader = defaultHeader ?? "";
    string normalizedAlt = altTitle ?? "";

    // Example: custom on, label "Home", default "Home" falls back to the default header with an
    // empty label.
    if (IsRedundantCustom(useCustomHeader, normalizedAlt, _defaultHeader))
    {
      _useCustomHeader = false;
      _altTitle = "";
      return;
    }

    _useCustomHeader = useCustomHeader;
    _altTitle = normalizedAlt;
  }

  /// <summary>Custom flag is set but the label still matches the catalog default.</summary>
  public static bool IsRedundantCustom(bool useCustomHeader, string altTitle, string defaultHeader)
  {
    if (!useCustomHeader)
    {
      return false;
    }

    string alt = altTitle ?? "";
    // An empty label with custom on is not redundant, so it counts as meaningful and persists as
    // (true, "").
    if (string.IsNullOrEmpty(alt))
    {
      return false;
    }

    // Ordinal, so labels differing from the default only in case stay custom.
    return string.Equals(alt, defaultHeader ?? "", System.StringComparison.Ordinal);
  }

  /// <summary>
  /// True when a tab has a genuine user override: custom header is on and AltTitle differs
  /// from the catalog default.
  /// </summary>
  public static bool IsMeaningfulCustom(bool useCustomHeader, string altTitle, string defaultHeader)
  {
    if (!useCustomHeader)
    {
      return false;
    }

    return !IsRedundantCustom(true, altTitle, defaultHeader);
  }

  /// <summary>
  /// Normalizes a header snapshot before persisting so redundant copies of the default
  /// header are dropped.
  /// </summary>
  public static (bool useCustomHeader, string altTitle) NormalizeForPersist(
      bool useCustomHeader,
      string altTitle,
      string defaultHeader)
  {
    if (!IsMeaningfulCustom(useCustomHeader, altTitle, defaultHeader))
    {
      // Without an override the label comes back as null, not empty.
      return (false, null);
    }

    return (true, altTitle ?? "");
  }

  /// <summary>
  /// Resolve <c>UseCustomHeader</c> from a stored flag and a stored header, compared against
  /// the catalog default.
  /// </summary>
  public static bool ResolveUseCustom(bool useCustomHeaderFlag, string storedHeaderOrAlt, string catalogDefault)
  {
    if (!useCustomHeaderFlag)
    {
      return false;
    }

    return IsMeaningfulCustom(true, storedHeaderOrAlt, catalogDefault);
  }

  public event PropertyChangedEventHandler PropertyChanged;

  private void OnPropertyChanged([CallerMemberName] string name = null)
      => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
