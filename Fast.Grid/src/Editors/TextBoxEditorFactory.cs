/*
 * Offers the plain text editor for every value and column type except RowNumber.
 */
using System.Collections.Generic;

using Fast.Model;

namespace Fast.Grid.Editors
{
    public sealed class TextBoxEditorFactory : ICellEditorFactory
    {
        /// <summary>
        /// RowNumber is excluded both as a value and as a column type, after TypeUtil.Strip.
        /// </summary>
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList) =>
            !(value is RowNumber) && TypeUtil.Strip(valueType) != typeof(RowNumber);

        public ICellEditor Create() => new TextBoxEditor();
    }
}
