/*
 * Exposes a fixed relative folder path as the add-in's alternative DLL location.
 */
namespace AgilentMHData;

public sealed class AddInBootstrap
{
    public string AlternativeDllPath => @"AddIns\VendorSupportFiles\Agilent";
}
