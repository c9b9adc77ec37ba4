/*
 * Offers the rating editor for Rating values and for columns whose type, after TypeUtil.Strip, is
 * Rating.
 */
using System.Collections.Generic;

namespace Fast.Grid.Editors
{
    public sealed class RatingEditorFactory : ICellEditorFactory
    {
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList) =>
            value is Rating || TypeUtil.Strip(valueType) == typeof(Rating);

        public ICellEditor Create() => new RatingEditor();
    }
}
