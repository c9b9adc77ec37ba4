/*
 * Drop-down calculator cell editor that validates its license when constructed and, on
 * InitializeEditor, requires a NumberEditElement among its visual or logical ancestors, throwing
 * InvalidOperationException if a Window, Page or interop adapter comes first.
 */
using System.ComponentModel;
using GrapeCity.Common;
using GrapeCity.Wpf.SpreadSheet.CellType.Utility;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    internal class DropDownCalculatorEditElement : GcDropDownCalculator
    {
        public DropDownCalculatorEditElement() : base(null)
        {
            base.DefaultStyleKey = typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownCalculatorEditElement);
            SpreadLicenseProvider.ValidateLicense(this, base.GetType());
        }

        internal override sealed void InitializeEditor()
        {
            LicenseGuard.EnsureAncestorOfType(this, typeof(NumberEditElement));
        }
    }
}
