/*
 * Holds the ordered display fields of a DateDisplayFieldSet, with change notification and locking
 * inherited from NotifyCollection and exposed through the FieldCollection interface that the set
 * works with. Fields arrive one at a time or from a format string that DateDisplayFieldsBuilder
 * turns into a batch appended in one AddRange call. The owning set is fixed at construction and
 * reported as FieldCollection.Owner, and the interface's lock members forward to the inherited
 * ones.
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
    public class DateDisplayFieldCollection : NotifyCollection<DateDisplayField>, global::FieldCollection, INotifyEventSource, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// The set that created this collection; it is reported as the owner and never reassigned.
        /// </summary>
        private DateDisplayFieldSet _owner;

        internal DateDisplayFieldCollection(DateDisplayFieldSet fieldsSet)
        {
            _owner = fieldsSet;
        }

        /// <summary>
        /// 添加一组新的输入字段到当前输入字段集合的尾部。
        /// </summary>
        /// <param name="format">要添加输入字段的范围。</param>
        public void AddRange(string format)
        {
            // The format is parsed by DateDisplayFieldsBuilder and all resulting fields are
            // appended as one batch.
            base.AddRange(DateDisplayFieldsBuilder.BuildFields(format));
        }

        /// <summary>
        /// 添加一个新项到当前字段集合的尾部。
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        /// <returns>新项添加的列表位置。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Add(string format)
        {
            AddRange(format);
            // Returns the index of the last item after the append, so when the format yields
            // several fields it is the position of the final one.
            return Count - 1;
        }

        /// <summary>
        /// 将一个输入字段 添加到当前输入字段集合的尾部。
        /// </summary>
        /// <param name="item">要添加的输入字段。</param>
        [EditorBrowsable(EditorBrowsableState.Always)]
        public new void Add(DateDisplayField item)
        {
            base.Add(item);
        }

        FieldSet global::FieldCollection.Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// When the source is also a DateDisplayFieldCollection its items go in with one AddRange;
        /// otherwise each element is copied into a list presized to the source count, null entries
        /// are dropped, and that list is appended in one call.
        /// </summary>
        void global::FieldCollection.AddRange(global::FieldCollection fields)
        {
            DateDisplayFieldCollection dateffCollection = fields as DateDisplayFieldCollection;
            if (dateffCollection != null)
            {
                AddRange(dateffCollection);
            }
            else
            {
                IList<DateDisplayField> items = new List<DateDisplayField>(fields.Count);
                foreach (DateDisplayField field in fields)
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
