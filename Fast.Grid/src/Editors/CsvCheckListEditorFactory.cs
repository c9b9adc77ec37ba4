/*
 * Offers the checklist editor for any value that is a CsvText or a column whose type, after
 * TypeUtil.Strip, is CsvText.
 */
using System.Collections.Generic;

using Fast.Model;

namespace Fast.Grid.Editors
{
    public sealed class CsvCheckListEditorFactory : ICellEditorFactory
    {
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList) =>
            value is CsvText || TypeUtil.Strip(valueType) == typeof(CsvText);

        public ICellEditor Create() => new CsvCheckListEditor();
    }
}
