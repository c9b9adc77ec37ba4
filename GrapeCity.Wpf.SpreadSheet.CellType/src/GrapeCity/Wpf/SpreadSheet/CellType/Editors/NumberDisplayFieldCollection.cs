/*
 * Holds the display fields of a number field set and parses format strings into fields. Every
 * insert and replace path goes through EnsureSingleDecimalPart, which allows at most one
 * NumberDecimalPartDisplayField across the collection. Lock state and the owner are exposed
 * through the FieldCollection interface. Copying from another FieldCollection is refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class NumberDisplayFieldCollection : NotifyCollection<NumberDisplayField>, FieldCollection
    {
        private NumberDisplayFieldSet _owner;

        FieldSet FieldCollection.OwnerFieldSet
        {
            get
            {
                return _owner;
            }
        }

        bool FieldCollection.IsLocked
        {
            get
            {
                return IsLocked;
            }
        }

        internal NumberDisplayFieldCollection(NumberDisplayFieldSet owner)
        {
            _owner = owner;
        }

        int System.Collections.IList.Add(object value)
        {
            // A value that is not a NumberDisplayField becomes null here, and null is added and
            // looked up as is.
            NumberDisplayField numberDisplayField = value as NumberDisplayField;
            Add(numberDisplayField);
            return IndexOf(numberDisplayField);
        }

        public void AddRange(string format)
        {
            AddRange(NumberDisplayFieldsBuilder.BuildFields(format));
        }

        /// <summary>
        /// The return value is the index of the last field after the append. If the format yields
        /// three fields on an empty collection, the result is 2. If the format yields no fields,
        /// the result is the old last index, or -1 when the collection is empty.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Add(string format)
        {
            AddRange(format);
            return base.Count - 1;
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        public new void Add(NumberDisplayField item)
        {
            base.Add(item);
        }

        void FieldCollection.AddRange(FieldCollection collection)
        {
            throw new NotSupportedException();
        }

        void FieldCollection.Lock()
        {
            Lock();
        }

        void FieldCollection.Unlock()
        {
            Unlock();
        }

        protected override void InsertItem(int index, NumberDisplayField item)
        {
            // Runs before the base insert, so a second decimal part throws and the collection is
            // left unchanged.
            EnsureSingleDecimalPart(null, new NumberDisplayField[1]
            {
            item
            });
            base.InsertItem(index, item);
        }

        protected override void InsertItems(int index, IEnumerable<NumberDisplayField> value)
        {
            // The check covers the whole batch at once. Two decimal parts in one AddRange throw
            // even on an empty collection.
            EnsureSingleDecimalPart(null, value);
            base.InsertItems(index, value);
        }

        protected override void SetItem(int index, NumberDisplayField item)
        {
            // Because excluded is null, the existing decimal part still counts even if it sits at
            // this index. Putting a new decimal part over the old one therefore throws.
            EnsureSingleDecimalPart(null, new NumberDisplayField[1]
            {
            item
            });
            base.SetItem(index, item);
        }

        /// <summary>
        /// Copies the sequence into an array so the counting overload can walk it once by index.
        /// </summary>
        private void EnsureSingleDecimalPart(NumberDisplayField excluded, IEnumerable<NumberDisplayField> newItems)
        {
            List<NumberDisplayField> list = new List<NumberDisplayField>();
            foreach (NumberDisplayField item in newItems)
            {
                list.Add(item);
            }

            EnsureSingleDecimalPart(excluded, list.ToArray());
        }

        /// <summary>
        /// First counts decimal parts among the incoming items. Existing items are scanned only if
        /// at least one was found, with excluded skipped. Example: the collection holds
        /// [IntegerPart, DecimalPart] and one DecimalPart is inserted, giving 1 new + 1 existing =
        /// 2, so it throws. Inserting only an IntegerPart skips the scan entirely.
        /// </summary>
        private void EnsureSingleDecimalPart(NumberDisplayField excluded, NumberDisplayField[] newItems)
        {
            int decimalPartCount = 0;
            for (int i = 0; i < newItems.Length; i++)
            {
                if (newItems[i] is NumberDecimalPartDisplayField)
                {
                    decimalPartCount++;
                }
            }

            if (decimalPartCount > 0)
            {
                for (int j = 0; j < base.Items.Count; j++)
                {
                    if (base.Items[j] is NumberDecimalPartDisplayField numberDecimalPartDisplayField && numberDecimalPartDisplayField != excluded)
                    {
                        decimalPartCount++;
                    }
                }

                if (decimalPartCount > 1)
                {
                    throw new InvalidOperationException(SR.GetString("InvalidOperationException.ExistTheSameTypeInCollection", "NumberDecimalPartDisplayField"));
                }
            }
        }
    }
}
