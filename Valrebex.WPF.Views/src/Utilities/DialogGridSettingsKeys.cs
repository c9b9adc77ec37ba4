/*
 * Names that key each dialog grid's saved settings, one constant per dialog grid, each value equal
 * to its constant name.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class DialogGridSettingsKeys
    {
        public const string FieldEditor = "FieldEditor";
        public const string Logbook = "Logbook";
        public const string SelectBatch = "SelectBatch";
        public const string AddSamples = "AddSamples";
        public const string SelectMethod = "SelectMethod";
        public const string GridEditor = "GridEditor";
        public const string PlotFieldSettings = "PlotFieldSettings";
        public const string HtmlFieldSettings = "HtmlFieldSettings";
        public const string ColorEditor = "ColorEditor";
        public const string FormatEditor = "FormatEditor";
        public const string SampleExtraction = "SampleExtraction";
        /// <summary>
        /// Licensed and unlicensed serials have separate keys, so the settings of the two grids are
        /// kept apart.
        /// </summary>
        public const string LicensedSerials = "LicensedSerials";
        public const string UnlicensedSerials = "UnlicensedSerials";
        public const string RemoveSamples = "RemoveSamples";
    }
}
