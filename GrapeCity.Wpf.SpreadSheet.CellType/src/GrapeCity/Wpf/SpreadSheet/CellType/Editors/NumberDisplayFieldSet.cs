/*
 * A field set of display-only number fields. It can be built empty, from a single format string,
 * or from five per-case format strings, and it is also usable as a XAML content property or
 * converted from a string. It keeps the attached number control, its render container and its
 * inner editor in step with the fields. Collection changes go to the control. Render-scope attach
 * and detach are replayed as a whole-list Add or a Reset. Attaching and detaching fields to the
 * inner editor only touches fields whose editor state needs changing.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [ContentProperty("DisplayFields")]
    [ValueSerializer(typeof(NumberDisplayFieldSetValueSerializer))]
    [TypeConverter(typeof(NumberDisplayFieldSetTypeConverter))]
    public sealed class NumberDisplayFieldSet : FieldSet
    {
        public NumberDisplayFieldSet()
            : base(null)
        {
        }

        public NumberDisplayFieldSet(string format)
            : base(null)
        {
            DisplayFields.AddRange(format);
        }

        /// <summary>
        /// Each argument is a separate format string, passed in order to BuildFields, and the
        /// resulting fields are appended in one batch.
        /// </summary>
        internal NumberDisplayFieldSet(string formatInPositive, string formatInNegative, string formatInZero, string formatInText, string formatInGeneral)
            : base(null)
        {
            NumberDisplayField[] fields = NumberDisplayFieldsBuilder.BuildFields(formatInPositive, formatInNegative, formatInZero, formatInText, formatInGeneral);
            DisplayFields.AddRange(fields);
        }

        /// <summary>
        /// This overload is the only one shown that passes an owner to the base. The public
        /// constructors pass null.
        /// </summary>
        internal NumberDisplayFieldSet(GcNumber owner)
            : base(owner)
        {
        }

        internal override FieldCollection CreateFieldsCollection()
        {
            return new NumberDisplayFieldCollection(this);
        }

        /// <summary>
        /// Returns null if the base's collection is not the NumberDisplayFieldCollection made by
        /// CreateFieldsCollection.
        /// </summary>
        public NumberDisplayFieldCollection DisplayFields
        {
            get
            {
                return FieldsInternal as NumberDisplayFieldCollection;
            }
        }

        /// <summary>
        /// The change is forwarded only when the set is attached and its control is a GcNumber.
        /// Otherwise it is dropped.
        /// </summary>
        internal override void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsAttachedToFieldsEditorControl)
            {
                GcNumber ui_scope = FieldsEditorControl as GcNumber;
                if (ui_scope != null)
                {
                    ui_scope.OnDisplayFieldsCollectionChanged(e);
                }
            }
        }

        internal override void OnFieldsCollectionChanging(ItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sends a Reset so the render container discards every display field it holds. It does
        /// nothing when the set is unattached, has no fields, or the render scope is not a
        /// FieldsInputContainer.
        /// </summary>
        internal override void DetachFromRenderScope()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                FieldsInputContainer fieldsInputContainer = FieldsEditorControl.RenderScope as FieldsInputContainer;
                if (fieldsInputContainer != null)
                {
                    fieldsInputContainer.OnDisplayFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        internal override void AttachToRenderScope()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                FieldsInputContainer fieldsInputContainer = FieldsEditorControl.RenderScope as FieldsInputContainer;
                if (fieldsInputContainer != null)
                {
                    // The whole field list is announced as one Add at index 0, rebuilding the
                    // container's view from scratch after a detach.
                    fieldsInputContainer.OnDisplayFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (System.Collections.IList)FieldsInternal, 0));
                }
            }
        }

        internal override void AttachFieldsToEditor()
        {
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                // Fields that already have an editor are left alone, so calling this again does
                // not re-attach them.
                foreach (DisplayField fields in FieldsInternal)
                {
                    if (fields.Editor == null)
                    {
                        fields.AttachEditor(FieldsEditorControl.InnerEditor);
                    }
                }
            }
        }

        internal override void DetachFieldsFromEditor()
        {
            // Unlike attaching, this does not require the set to be attached to a control. Any
            // field still holding an editor is detached.
            if (HasFields)
            {
                foreach (DisplayField fields in FieldsInternal)
                {
                    if (fields.Editor != null)
                    {
                        fields.DetachEditor();
                    }
                }
            }
        }
    }
}
