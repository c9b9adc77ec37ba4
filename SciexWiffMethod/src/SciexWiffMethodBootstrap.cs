/*
 * Exposes only the relative folder for SCIEX support files, the same string the importer returns.
 */
namespace SciexWiffMethod
{
    public sealed class SciexWiffMethodBootstrap
    {
        public string AlternativeDllPath { get => "AddIns\\VendorSupportFiles\\Sciex"; }
    }
}
