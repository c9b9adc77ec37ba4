/*
 * Two sheet import conflict policies; an unset value defaults to Overwrite.
 */
namespace Spreado.Reporting.Import;

public enum SheetImportConflictPolicy
{
    Overwrite,
    Rename,
}
