using System.Xml.Linq;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Shared.Core.Licensing;

/// <summary>
/// Reads the serial number of the instrument that acquired a sample, from the device list that
/// the data folder carries (AcqData/Devices.xml). Licences are granted per serial number.
/// </summary>
public static class InstrumentSerialNumberReader
{
    private static readonly string[] MassSpecNameParts = ["Quadrupole", "QQQ", "TOF", "MSD", "MS"];

    /// <summary>Fills the sample's serial number when its reader left it blank and one can be read.</summary>
    public static void ApplyIfMissing(SampleFile sampleFile)
    {
        if (!string.IsNullOrWhiteSpace(sampleFile.InstrumentSerialNumber))
            return;

        string? serial = TryRead(sampleFile.FileName);
        if (!string.IsNullOrWhiteSpace(serial))
            sampleFile.InstrumentSerialNumber = serial;
    }

    /// <summary>
    /// The serial of the mass spectrometer among the listed devices, else of the first device that
    /// has one; null when the folder lists no devices or the list cannot be read.
    /// </summary>
    public static string? TryRead(string dataFilePath)
    {
        string devicesXml = Path.Combine(dataFilePath, "AcqData", "Devices.xml");
        if (!File.Exists(devicesXml))
            return null;

        try
        {
            var devices = XDocument.Load(devicesXml).Descendants("Device")
                .Select(d => (Name: d.Element("Name")?.Value.Trim() ?? string.Empty,
                              Serial: d.Element("SerialNumber")?.Value.Trim() ?? string.Empty))
                .Where(d => d.Serial.Length > 0)
                .ToList();
            var massSpec = devices.FirstOrDefault(d =>
                MassSpecNameParts.Any(p => d.Name.Contains(p, StringComparison.OrdinalIgnoreCase)));
            return massSpec.Serial ?? devices.FirstOrDefault().Serial;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
