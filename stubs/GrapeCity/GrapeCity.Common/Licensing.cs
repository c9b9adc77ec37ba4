// Stand-in for the licensing of the spreadsheet engine: GrapeCity.Common.SpreadLicenseProvider (a System.ComponentModel
// LicenseProvider) and GrapeCity.Common.SA3.SA3LicenseManager with its design-time licence.
// The licence check stays in force: every stand-in here refuses (no licence is ever granted).
using System;
using System.ComponentModel;

namespace GrapeCity.Common
{
    public class SpreadLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No licence is available for " + type?.FullName + " (stand-in licence provider always refuses).");
            return null;
        }

        public static void ValidateLicense(object instance, Type type)
        {
            throw new LicenseException(type, instance, "No licence is available for " + type?.FullName + " (stand-in licence provider always refuses).");
        }

        /// <summary>
        /// The body is empty, so no dialog is shown and the licence argument is not read.
        /// </summary>
        public static void ShowLicenseDialog(Type type, string productCode, GrapeCity.Common.SA3.IDesignTimeLicense license) { }
    }
}

namespace GrapeCity.Common.SA3
{
    public enum ActivationState
    {
        TrialOver,
        Finished,
    }

    public interface IDesignTimeLicense
    {
        bool Trial { get; }
        ActivationState State { get; }
    }

    public sealed class SpreadProduct
    {
        private SpreadProduct() { }
        public static SpreadProduct Subscription() => new SpreadProduct();
        public static SpreadProduct Perpetual() => new SpreadProduct();
    }

    public static class SA3LicenseManager
    {
        /// <summary>
        /// Both arguments are ignored: each call returns a new licence with Trial true and State
        /// TrialOver, whatever product code or products are passed.
        /// </summary>
        public static IDesignTimeLicense GetDesignTimeLicense(string productCode, params SpreadProduct[] products) => new RefusedLicense();

        private sealed class RefusedLicense : IDesignTimeLicense
        {
            public bool Trial => true;
            public ActivationState State => ActivationState.TrialOver;
        }
    }
}
