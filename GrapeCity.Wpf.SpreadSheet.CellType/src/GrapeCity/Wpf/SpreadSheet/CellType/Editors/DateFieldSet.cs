/*
 * Describes the editable date fields of a GcDateTime editor, storing them in the
 * DateFieldCollection that CreateFieldsCollection creates, so that collection's type rules apply
 * to every field added. XAML may supply child elements, which go to Fields, or one format string
 * handled by the attached serializer or converter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 表示表示日期和日历编辑器的字段集。
    /// </summary>
    [ContentProperty("Fields")]
    [ValueSerializer(typeof(DateFieldSetValueSerializer))]
    [TypeConverter(typeof(DateFieldSetTypeConverter))]
    public sealed class DateFieldSet : FieldSet
    {
        /// <summary>
        /// 初始化<see cref="DateFieldSet"/>类的新实例。
        /// </summary>
        public DateFieldSet()
            : base(null)
        {
        }

        /// <summary>
        /// 初始化<see cref="DateFieldSet"/>类的新实例。
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        public DateFieldSet(string format)
            : base(null)
        {
            DateField[] fields = DateFieldsBuilder.BuildFields(format);
            // An empty build result leaves the collection untouched instead of appending an empty
            // batch.
            if (fields.Length > 0)
            {
                Fields.AddRange(fields);
            }
        }

        internal DateFieldSet(GcDateTime editControl)
            : base(editControl)
        {
        }

        internal override FieldCollection CreateFieldsCollection()
        {
            return new DateFieldCollection(this);
        }

        /// <summary>
        /// 获取表示日期字段项。
        /// </summary>
        public DateFieldCollection Fields
        {
            // The cast yields null for any other collection type; CreateFieldsCollection above
            // produces a DateFieldCollection.
            get { return FieldsInternal as DateFieldCollection; }
        }
    }
}
