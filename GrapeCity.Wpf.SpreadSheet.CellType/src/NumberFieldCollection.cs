/*
 * Number fields sit in five fixed slots: sign prefix, integer part, decimal separator, decimal
 * part and sign suffix. Typed properties read and replace each slot by its index constant. Plain
 * IList adds are refused. Copying from another collection is allowed only while the owner set is
 * customized.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.ComponentModel;
using System.Windows;

internal class NumberFieldCollection : NotifyCollection<NumberField>, FieldCollection
{
    public const int SignPrefixIndex = 0;

    public const int IntegerPartIndex = 1;

    public const int DecimalSeparatorIndex = 2;

    public const int DecimalPartIndex = 3;

    public const int SignSuffixIndex = 4;

    private NumberFieldSet _owner;

    public NumberFieldCollection(NumberFieldSet owner)
    {
        _owner = owner;
    }

    int System.Collections.IList.Add(object value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The getter returns null when slot 0 holds some other field type. The setter turns null into
    /// a fresh default field, so the slot is never emptied. The same pattern applies to the other
    /// four slot properties.
    /// </summary>
    internal NumberSignPrefixField SignPrefix
    {
        get
        {
            return base[0] as NumberSignPrefixField;
        }
        set
        {
            NumberSignPrefixField field = value;
            if (field == null)
            {
                field = new NumberSignPrefixField();
            }

            ReplaceAt(0, field);
        }
    }

    internal NumberIntegerPartField IntegerPart
    {
        get
        {
            return base[1] as NumberIntegerPartField;
        }
        set
        {
            NumberIntegerPartField field = value;
            if (field == null)
            {
                field = new NumberIntegerPartField();
            }

            ReplaceAt(1, field);
        }
    }

    internal NumberDecimalSeparatorField DecimalSeparator
    {
        get
        {
            return base[2] as NumberDecimalSeparatorField;
        }
        set
        {
            NumberDecimalSeparatorField field = value;
            if (field == null)
            {
                field = new NumberDecimalSeparatorField();
            }

            ReplaceAt(2, field);
        }
    }

    internal NumberDecimalPartField DecimalPart
    {
        get
        {
            return base[3] as NumberDecimalPartField;
        }
        set
        {
            NumberDecimalPartField field = value;
            if (field == null)
            {
                field = new NumberDecimalPartField();
            }

            ReplaceAt(3, field);
        }
    }

    internal NumberSignSuffixField SignSuffix
    {
        get
        {
            return base[4] as NumberSignSuffixField;
        }
        set
        {
            NumberSignSuffixField field = value;
            if (field == null)
            {
                field = new NumberSignSuffixField();
            }

            ReplaceAt(4, field);
        }
    }

    FieldSet FieldCollection.OwnerFieldSet
    {
        get
        {
            return _owner;
        }
    }

    /// <summary>
    /// Throws when the owner is not customized. The `as` cast passes null on when the source is not
    /// a NumberFieldCollection.
    /// </summary>
    void FieldCollection.AddRange(FieldCollection collection)
    {
        if (_owner.IsCustomized)
        {
            AddRange(collection as NumberFieldCollection);
        }
        else
        {
            throw new NotSupportedException();
        }
    }

    bool FieldCollection.IsLocked
    {
        get
        {
            return IsLocked;
        }
    }

    void FieldCollection.Lock()
    {
        Lock();
    }

    void FieldCollection.Unlock()
    {
        Unlock();
    }

    /// <summary>
    /// Does nothing when the index is outside the current count. For example, on an empty
    /// collection, setting SignPrefix has no effect.
    /// </summary>
    private void ReplaceAt(int index, NumberField field)
    {
        if (index >= 0 && index < base.Count)
        {
            // A locked collection is unlocked for the swap and locked again afterwards, so the
            // typed setters still work on a locked set.
            if (IsLocked)
            {
                Unlock();
                RemoveAt(index);
                Insert(index, field);
                Lock();
            }
            else
            {
                // In design mode, a field still owned by another editor's Fields and not already
                // in this collection is removed from that editor first. This keeps it from sitting
                // in two field lists at once.
                if (DesignerProperties.GetIsInDesignMode(field) && field.HostEditor != null && !Contains(field))
                {
                    field.HostEditor.Fields.Remove(field);
                }

                RemoveAt(index);
                Insert(index, field);
            }
        }
    }
}
