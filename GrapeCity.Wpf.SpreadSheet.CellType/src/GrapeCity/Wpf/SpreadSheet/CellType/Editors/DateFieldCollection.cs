/*
 * Keeps the ordered input fields of a DateFieldSet and guards each insert or replacement with
 * CheckFieldsExcluded. That check allows at most one field of each exact DateInputField type and
 * rejects the pairs in its rule table, such as DateEraField with DateYearField or DateHourField
 * with DateAmPmField. Fields arrive singly, as arrays through the non-generic IList.Add, or as
 * text that DateFieldsBuilder parses into a batch. Clearing detaches removed fields that still
 * have an editor from the render scope, and the FieldCollection interface members forward to the
 * inherited lock and AddRange members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 表示一个输入字段的集合，并提供访问元素的方法。
    /// </summary>
    public class DateFieldCollection : NotifyCollection<DateField>, global::FieldCollection, INotifyEventSource, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// The set that created this collection; reported as the owner and never reassigned.
        /// </summary>
        private DateFieldSet _owner;

        internal DateFieldCollection(DateFieldSet fieldsSet)
        {
            _owner = fieldsSet;
        }

        /// <summary>
        /// 添加一组新的输入字段到当前输入字段集合的尾部。
        /// </summary>
        /// <param name="text">要添加输入字段的范围。</param>
        public void AddRange(string text)
        {
            // The text is parsed by DateFieldsBuilder and the resulting fields are appended as one
            // batch.
            base.AddRange(DateFieldsBuilder.BuildFields(text));
        }

        internal override void OnClearItems(DateField[] oldItems)
        {
            foreach (DateField item in oldItems)
            {
                // Only fields that still have an editor are detached from the render scope.
                if (item.Editor != null)
                {
                    item.DetachFromRenderScope();
                }
            }
        }

        /// <summary>
        /// 插入一个项到集合中的指定索引位置。
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        protected override void InsertItem(int index, DateField item)
        {
            // The check runs before the base insert, so a rejected field throws
            // InvalidOperationException and is never inserted.
            CheckFieldsExcluded(null, new object[] { item });
            base.InsertItem(index, item);
        }

        /// <summary>
        /// 在指定索引处，将指定集合中的每个元素插入到当前集合中。
        /// </summary>
        /// <param name="index">应插入指定集合的从零开始的索引。</param>
        /// <param name="value">要插入的值。</param>
        protected override void InsertItems(int index, IEnumerable<DateField> value)
        {
            // The batch is copied into an array first so the whole batch, including duplicates
            // within it, is checked before anything is inserted.
            DateField[] vs = new List<DateField>(value).ToArray();
            CheckFieldsExcluded(null, vs);
            base.InsertItems(index, value);
        }
 
 
        /// <summary>
        /// 替换指定索引位置处的元素。
        /// </summary>
        /// <param name="index">从零开始的索引，指定要替换项的位置</param>
        /// <param name="item">指定索引处的新项</param>
        protected override void SetItem(int index, DateField item)
        {
            // The field being replaced is passed as updateitem so its own type does not count as
            // present; replacing a DateYearField with another DateYearField is therefore allowed.
            CheckFieldsExcluded(Items[index], new object[] { item });
            base.SetItem(index, item);
        }

        /// <summary>
        /// Throws InvalidOperationException when an incoming field's exact type is already in the
        /// collection or earlier in the batch, or when its type excludes a type present among
        /// existing and incoming fields. Fields that are not DateInputField are never checked.
        /// </summary>
        private void CheckFieldsExcluded(object updateitem, object[] appenditems)
        {
            // Types are taken from GetType, so a subclass counts as a type of its own both here
            // and in the rule lookup.
            List<Type> typelist = new List<Type>();
            for (int i = 0; i < appenditems.Length; i++)
            {
                if (appenditems[i] is DateInputField)
                {
                    typelist.Add(appenditems[i].GetType());
                }
            }

            if (typelist.Count > 0)
            {
                List<Type> hadExistType = new List<Type>();
                for (int i = 0; i < this.Count; i++)
                {
                    DateInputField field = this.Items[i] as DateInputField;
                    // Existing types are gathered with the replaced item left out, compared by
                    // reference.
                    if (field != null && field != updateitem)
                    {
                        hadExistType.Add(field.GetType());
                    }
                }
                for (int i = 0; i < typelist.Count; i++)
                {
                    Type t = typelist[i];

                    // Each incoming type is added after its check, so two fields of one type in
                    // the same batch fail on the second.
                    if (hadExistType.Contains(t))
                    {
                        throw new InvalidOperationException(SR.GetString("InvalidOperationException.ExistTheSameTypeInCollection", t.Name));
                    }

                    hadExistType.Add(t);
                }

                // Each key lists the types that may not sit beside it; the table is rebuilt on
                // each call and looked up by exact type.
                Dictionary<Type, Type[]> rules = new Dictionary<Type, Type[]>();
                rules.Add(typeof(DateEraField), new Type[] { typeof(DateYearField) });
                rules.Add(typeof(DateEraYearField), new Type[] { typeof(DateYearField) });
                rules.Add(typeof(DateYearField), new Type[] { typeof(DateEraField), typeof(DateEraYearField) });

                rules.Add(typeof(DateHourField), new Type[] { typeof(DateShortHourField), typeof(DateAmPmField) });
                rules.Add(typeof(DateShortHourField), new Type[] { typeof(DateHourField) });
                rules.Add(typeof(DateAmPmField), new Type[] { typeof(DateHourField) });

                // The test uses existing and incoming types together, so adding DateHourField and
                // DateAmPmField in one batch fails just as adding one beside the other does.
                // Example: a collection holding DateEraField that receives a DateYearField finds
                // DateEraField in the DateYearField rule and throws.
                for (int i = 0; i < typelist.Count; i++)
                {
                    Type[] excludedTypes;
                    if (rules.TryGetValue(typelist[i], out excludedTypes))
                    {
                        for (int j = 0; j < excludedTypes.Length; j++)
                        {
                            if (hadExistType.Contains(excludedTypes[j]))
                            {
                                throw new InvalidOperationException(SR.GetString("InvalidOperationException.FieldIsExcludedByOther", typelist[i].Name, excludedTypes[j].Name));
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// 添加一个新项到当前字段集合的尾部。
        /// </summary>
        /// <param name="item">
        /// item类型可以为：
        /// <para><see cref="DateField"/> 或 <see cref="string"/> 或 <see cref="DateField"/> 数组,</para>
        /// <para>其他类型将抛出<see cref="ArgumentException"/>异常。</para>
        /// </param>
        /// <returns>新项添加的列表位置</returns>
        int global::System.Collections.IList.Add(object item)
        {
            // Arrays, strings and single fields all append through AddRange and return Count - 1,
            // the index of the last appended item; null or any other type throws
            // ArgumentException.
            if (item is DateField[])
            {
                AddRange(item as DateField[]);
                return Count - 1;
            }
            else if (item is string)
            {
                AddRange((string)item);
                return Count - 1;
            }
            else if (item is DateField)
            {
                AddRange(new DateField[] { item as DateField });
                return Count - 1;
            }
            else
            {
                throw new ArgumentException(SR.GetString("IFieldsCollection.IList.Add", "item"));
            }
        }

        /// <summary>
        /// 添加一个新项到当前字段集合的尾部。
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        /// <returns>新项添加的列表位置。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Add(string format)
        {
            // Returns the index of the last field the format produced.
            AddRange(format);
            return Count - 1;
        }

        /// <summary>
        /// 将一个输入字段 添加到当前输入字段集合的尾部。
        /// </summary>
        /// <param name="item">要添加的输入字段。</param>
        [EditorBrowsable(EditorBrowsableState.Always)]
        public new void Add(DateField item)
        {
            base.Add(item);
        }

        FieldSet global::FieldCollection.Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// A source of the same collection type is appended directly; any other source is copied
        /// with null entries dropped and appended in one call.
        /// </summary>
        void global::FieldCollection.AddRange(global::FieldCollection fields)
        {
            DateFieldCollection dateffCollection = fields as DateFieldCollection;
            if (dateffCollection != null)
            {
                AddRange(dateffCollection);
            }
            else
            {
                IList<DateField> items = new List<DateField>(fields.Count);
                foreach (DateField field in fields)
                {
                    if (field != null)
                        items.Add(field);
                }
                AddRange(items);
            }
        }

        bool global::FieldCollection.IsLocked
        {
            get { return IsLocked; }
        }

        void global::FieldCollection.Lock()
        {
            Lock();
        }

        void global::FieldCollection.Unlock()
        {
            Unlock();
        }
    }
}
