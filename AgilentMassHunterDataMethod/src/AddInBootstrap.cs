namespace AgilentMassHunterDataMethod;

/// <summary>
/// Gives the folder AddIns/VendorSupportFiles/Agilent that holds the
/// external Agilent DLL.
/// </summary>
public sealed class AddInBootstrap
{
  /// <summary>
  /// The path is relative and uses Windows separators, so it resolves against the host's working
  /// directory.
  /// </summary>
  public string AlternativeDllPath
  {
    get
    {
      return "AddIns\\VendorSupportFiles\\Agilent";
    }
  }
}
