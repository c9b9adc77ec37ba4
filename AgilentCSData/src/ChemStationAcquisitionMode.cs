namespace AgilentCSData;

/// <summary>How a ChemStation sample was acquired, as far as its MS files tell.</summary>
public enum ChemStationAcquisitionMode
{
    Unknown,
    Scan,
    Sim,
    ScanAndSim
}
