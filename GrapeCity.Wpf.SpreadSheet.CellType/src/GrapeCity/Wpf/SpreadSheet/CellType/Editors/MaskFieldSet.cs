using System;
using System.ComponentModel;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Used to define the appearance and editing behavior of MaskFieldColumn.
    /// </summary>
    [ContentProperty("Fields")]
    [ValueSerializer(typeof(MaskFieldSetValueSerializer))]
    [TypeConverter(typeof(MaskFieldSetTypeConverter))]
    public sealed class MaskFieldSet : FieldSet
    {
        /// <summary>
        /// Creates a new instance of the <see cref="MaskFieldSet"/> class
        /// </summary>
        public MaskFieldSet()
            : base(null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MaskFieldSet"/> class based on a <see cref="String"/> value that defines a mask. 
        /// </summary>
        /// <param name="format"><see cref="String"/> value that specifies the text format to use.</param>
        public MaskFieldSet(string format)
            : base(null)
        {
            MaskField[] fields = MaskFieldsBuilder.BuildFields(format);
            // An empty or null format leaves the set with no fields.
            if (fields.Length != 0)
            {
                this.Fields.AddRange(fields);
            }
        }

        internal MaskFieldSet(GcMask owner)
            : base(owner)
        {
        }

        internal override FieldCollection CreateFieldsCollection()
        {
            return new MaskFieldCollection(this);
        }

        /// <summary>
        /// Gets the collection of <see cref="MaskField"/> object related to the <see cref="MaskFieldSet"/>.
        /// </summary>
        public MaskFieldCollection Fields
        {
            get
            {
                return FieldsInternal as MaskFieldCollection;
            }
        }
    }
}

internal sealed class MaskFieldSetValueSerializer : ValueSerializer
{
    public override bool CanConvertFromString(string value, IValueSerializerContext context)
    {
        // Every string is accepted here; invalid masks fail inside AddRange instead.
        return true;
    }

    public override object ConvertFromString(string value, IValueSerializerContext context)
    {
        GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskFieldSet set = new GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskFieldSet();
        set.Fields.AddRange(value);
        return set;
    }

    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
        // The set is never written back to a string, so markup output needs another path.
        return false;
    }
}
