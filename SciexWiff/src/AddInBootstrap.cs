/*
 * Supplies a fixed relative path string naming the Sciex vendor support folder.
 */
namespace SciexWiff;

public sealed class AddInBootstrap
{
    public string AlternativeDllPath => @"AddIns\VendorSupportFiles\Sciex";
}
