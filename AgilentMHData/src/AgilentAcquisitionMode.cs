namespace AgilentMHData;

/// <summary>
/// How a MassHunter sample was acquired. None is the same value as Unknown: the mode was not
/// detected.
/// </summary>
public enum AgilentAcquisitionMode
{
    Unknown = 0,
    None = Unknown,
    Scan,
    Sim,
    Mrm
}
