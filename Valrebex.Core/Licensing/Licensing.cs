using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

namespace Valrebex.Core.Licensing;

/// <summary>A licence of one instrument, by its serial number, as a licence file grants it.</summary>
public sealed class InstrumentLicense
{
    public string SerialNumber { get; init; } = string.Empty;

    public string Company { get; init; } = string.Empty;

    public string Product { get; init; } = string.Empty;

    public string UserName { get; init; } = string.Empty;

    public DateTime? ExpireDate { get; init; }

    public bool HasExpireDate => ExpireDate is not null;

    public bool IsExpired => ExpireDate is { } date && date.Date < DateTime.Today;
}

/// <summary>
/// Licence files (.lic): XML documents whose root is &lt;ValrebexLicense&gt;, listing the licensed
/// instruments and signed by the vendor.
/// </summary>
public static class LicenseFileInstaller
{
    public const string Extension = ".lic";

    internal const string RootName = "ValrebexLicense";

    /// <summary>The folder the installed licence files are read from.</summary>
    public static string LicenseFolder => Path.Combine(Paths.PublicConfigFolder, "Licenses");

    /// <summary>The file is a licence file: the licence extension and a licence document.</summary>
    public static bool IsLicenseFile(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)
            || !string.Equals(Path.GetExtension(path), Extension, StringComparison.OrdinalIgnoreCase))
            return false;
        try
        {
            return XDocument.Load(path).Root?.Name.LocalName == RootName;
        }
        catch (Exception ex) when (ex is System.Xml.XmlException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}

/// <summary>
/// The instrument licences in force: those of the installed licence files whose vendor signature
/// verifies and that have not expired. The signature is checked with the vendor's public key,
/// which the licence files cannot supply themselves; where the program carries no vendor key,
/// no licence verifies.
/// </summary>
public static class InstrumentLicenses
{
    /// <summary>The vendor's RSA public key (XML); none is part of this build.</summary>
    private static readonly string? VendorPublicKeyXml = null;

    /// <summary>The licences of the installed licence files.</summary>
    public static IReadOnlyList<InstrumentLicense> Load() => Load(LicenseFileInstaller.LicenseFolder);

    /// <summary>The licences of the licence files in the folder whose signature verifies.</summary>
    public static IReadOnlyList<InstrumentLicense> Load(string folder)
    {
        var licenses = new List<InstrumentLicense>();
        if (!Directory.Exists(folder))
            return licenses;
        foreach (string file in Directory.GetFiles(folder, "*" + LicenseFileInstaller.Extension))
        {
            if (!LicenseFileInstaller.IsLicenseFile(file))
                continue;
            XElement root = XDocument.Load(file).Root!;
            if (!VerifySignature(root))
            {
                Logging.Warning($"The licence file {file} is not signed by the vendor and is ignored.");
                continue;
            }

            licenses.AddRange(root.Elements("Instrument").Select(e => new InstrumentLicense
            {
                SerialNumber = (string?)e.Attribute("SerialNumber") ?? string.Empty,
                Company = (string?)e.Attribute("Company") ?? string.Empty,
                Product = (string?)e.Attribute("Product") ?? string.Empty,
                UserName = (string?)e.Attribute("UserName") ?? string.Empty,
                ExpireDate = DateTime.TryParse((string?)e.Attribute("ExpireDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : null
            }));
        }

        return licenses;
    }

    /// <summary>A valid, unexpired licence names the serial number.</summary>
    public static bool IsLicensed(string? serialNumber) =>
        !string.IsNullOrWhiteSpace(serialNumber)
        && Load().Any(l => !l.IsExpired && string.Equals(l.SerialNumber, serialNumber.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>The &lt;Signature&gt; (base64, RSA SHA-256) signs the document's instrument elements as written.</summary>
    private static bool VerifySignature(XElement root)
    {
        string? signature = root.Element("Signature")?.Value;
        if (VendorPublicKeyXml is null || string.IsNullOrWhiteSpace(signature))
            return false;
        byte[] signed = Encoding.UTF8.GetBytes(string.Concat(root.Elements("Instrument").Select(e => e.ToString(SaveOptions.DisableFormatting))));
        try
        {
            using RSA rsa = RSA.Create();
            rsa.FromXmlString(VendorPublicKeyXml);
            return rsa.VerifyData(signed, Convert.FromBase64String(signature.Trim()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
