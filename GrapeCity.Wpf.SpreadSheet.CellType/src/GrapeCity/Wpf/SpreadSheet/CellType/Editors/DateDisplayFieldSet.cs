/*
 * Describes the display part of a GcDateTime editor as DisplayField objects kept in the
 * DateDisplayFieldCollection that CreateFieldsCollection creates. XAML can fill it with child
 * elements, which go to DisplayFields, or with one format string read by the serializer or type
 * converter named in its attributes. While the set is attached to an editor control, collection
 * changes are forwarded to the owning GcDateTime. Attaching or detaching the render scope tells
 * the control's FieldsInputContainer to drop all display fields or to take the whole list again.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 表示日期编辑器的显示字段集。
    /// </summary>
    [ContentProperty("DisplayFields")]
    [ValueSerializer(typeof(DateDisplayFieldSetValueSerializer))]
    [TypeConverter(typeof(DateDisplayFieldSetTypeConverter))]
    public sealed class DateDisplayFieldSet : FieldSet
    {
        /// <summary>
        /// 初始化<see cref="DateDisplayFieldSet"/>类的新实例。
        /// </summary>
        public DateDisplayFieldSet()
            : base(null)
        {
        }

        /// <summary>
        /// 初始化<see cref="DateDisplayFieldSet"/>类的新实例。
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        public DateDisplayFieldSet(string format)
            : base(null)
        {
            // The format is parsed into fields and appended as one batch to the newly created
            // collection.
            DisplayFields.AddRange(format);
        }

        internal DateDisplayFieldSet(GcDateTime editControl)
            : base(editControl)
        {
        }

        internal override FieldCollection CreateFieldsCollection()
        {
            return new DateDisplayFieldCollection(this);
        }

        internal override void DetachFromRenderScope()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                FieldsInputContainer container = FieldsEditorControl.ContentVisual as FieldsInputContainer;
                if (container != null)
                {
                    // A Reset tells the container to discard every display field it shows; nothing
                    // is sent when the set is not attached, has no fields, or the control's
                    // content is not a FieldsInputContainer.
                    container.OnDisplayFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        internal override void AttachToRenderScope()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                FieldsInputContainer container = FieldsEditorControl.ContentVisual as FieldsInputContainer;
                if (container != null)
                {
                    // The entire field list is reported as one Add starting at index 0, so the
                    // container receives the full current collection at once.
                    container.OnDisplayFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)FieldsInternal, 0));
                }
            }
        }

        /// <summary>
        /// Display fields need no check before a change, so this override does nothing.
        /// </summary>
        internal override void OnFieldsCollectionChanging(ItemChangedEventArgs e)
        {
        }

        internal override void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsAttachedToFieldsEditorControl)
            {
                // Changes made while the set is not attached to a control are not forwarded.
                OwningEditor.OnDisplayFieldsCollectionChanged(e);
            }
        }

        internal override void AttachFieldsToEditor()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                foreach (DisplayField field in FieldsInternal)
                {
                    // Fields that already have an editor are left alone, so a repeated call
                    // attaches no field twice.
                    if (field.Editor == null)
                    {
                        field.AttachEditor(FieldsEditorControl.InnerEditor);
                    }
                }
            }
        }

        internal override void DetachFieldsFromEditor()
        {
            // Unlike attaching, this runs even when the set has no control, detaching every field
            // that still holds an editor.
            if (HasFields)
            {
                foreach (DisplayField field in FieldsInternal)
                {
                    if (field.Editor != null)
                    {
                        field.DetachEditor();
                    }
                }
            }
        }

        /// <summary>
        /// 获取表示日期显示字段项。
        /// </summary>
        public DateDisplayFieldCollection DisplayFields
        {
            // The cast yields null for any other collection type; CreateFieldsCollection above
            // produces a DateDisplayFieldCollection.
            get { return FieldsInternal as DateDisplayFieldCollection; }
        }

        internal GcDateTime OwningEditor
        {
            // Null when the set has no control or the control is not a GcDateTime.
            get { return FieldsEditorControl as GcDateTime; }
        }
    }
}
