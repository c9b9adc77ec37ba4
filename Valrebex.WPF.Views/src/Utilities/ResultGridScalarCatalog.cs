/*
 * Source names that result-grid scalar fields use to say which object a value is read from.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class ResultGridScalarCatalog
    {
        public const string SourceSample = "Sample";
        public const string SourceCompound = "Compound";
        public const string SourceAnalyte = "Analyte";
        public const string SourceAnalyteName = "AnalyteName";
        public const string SourceIstd = "Istd";
        public const string SourceIstdResult = "IstdResult";
        /// <summary>
        /// The peak source is a dotted path under Compound, unlike the other single-word names.
        /// </summary>
        public const string SourcePeak = "Compound.Peak";
        public const string SourceSignal = "Signal";
        public const string SourceCalBracket = "CalBracket";
        public const string SourceResult = "Result";
        public const string SourceQualifier = "Qualifier";
        public const string SourceQualified = "Qualified";
    }
}
