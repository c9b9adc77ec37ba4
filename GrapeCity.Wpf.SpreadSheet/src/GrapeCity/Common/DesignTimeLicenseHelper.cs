namespace GrapeCity.Common
{
    using GrapeCity.Common.SA3;
    using System;
    using System.ComponentModel;
    using static GrapeCity.Common.SpreadLicenseProvider;

    /// <summary>
    /// This type supports the product infrastructure and is not intended to be used directly from your code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DesignTimeLicenseHelper
    {
        /// <summary>
        /// This type supports the product infrastructure and is not intended to be used directly from your code.
        /// </summary>
        public static bool IsValid(object instance, Type type)
        {
            // Either the subscription or the perpetual product license is accepted for the "wpf"
            // design-time check.
            var license = SA3LicenseManager.GetDesignTimeLicense("wpf", SpreadProduct.Subscription(), SpreadProduct.Perpetual());

            // A trial, or any state other than Finished, counts as invalid and opens the license
            // dialog.
            if (license.Trial ||
                license.State == ActivationState.TrialOver ||
                license.State != ActivationState.Finished)
            {
                // license is not valid.
                SpreadLicenseProvider.ShowLicenseDialog(type, "wpf", license);

                // The same conditions are tested again after the dialog, and true is returned only
                // if they no longer hold.
                if (license.Trial ||
                    license.State == ActivationState.TrialOver ||
                    license.State != ActivationState.Finished)
                {
                    return false;
                }
                else
                {
                    // license is valid.
                    return true;
                }
            }

            return true;
        }
    }
}
