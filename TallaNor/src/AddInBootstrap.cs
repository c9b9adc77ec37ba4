/*
 * Supplies a fixed relative folder path for vendor support files.
 */
namespace TallaNor;

public sealed class AddInBootstrap
{
    public string AlternativeDllPath => @"AddIns\VendorSupportFiles\Agilent";
}
