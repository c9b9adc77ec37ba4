/*
 * Holds the MaskField objects of a MaskFieldSet, with change notification and locking inherited
 * from NotifyCollection and exposed through the FieldCollection interface. Fields are appended
 * singly, as arrays through the non-generic IList.Add, or as text that MaskFieldsBuilder parses
 * into a batch added in one AddRange. Unlike the date field collection, inserts carry no type
 * checks here, and clearing detaches every removed field from its render scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 表示一个输入字段的集合，并提供访问元素的方法。
    /// </summary>
    public class MaskFieldCollection : NotifyCollection<MaskField>, global::FieldCollection, INotifyEventSource, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// The set that created this collection; reported as the owner and never reassigned.
        /// </summary>
        private MaskFieldSet _owner;

        internal MaskFieldCollection(MaskFieldSet fieldsSet)
        {
            _owner = fieldsSet;
        }

        internal override void OnClearItems(MaskField[] oldItems)
        {
            // Every removed field is detached, with no check for an attached editor.
            foreach (MaskField field in oldItems)
            {
                ((Field)field).DetachFromRenderScope();
            }
        }

        /// <summary>
        /// 添加一组新的输入字段到当前输入字段集合的尾部。
        /// </summary>
        /// <param name="text">要添加输入字段的范围。</param>
        public void AddRange(string text)
        {
            // The text is parsed by MaskFieldsBuilder and all resulting fields are appended as one
            // batch.
            base.AddRange(MaskFieldsBuilder.BuildFields(text));
        }

        /// <summary>
        /// 添加一个新项到当前字段集合的尾部。
        /// </summary>
        /// <param name="item">
        /// item类型可以为：
        /// <para><see cref="MaskField"/> 或 <see cref="string"/> 或 <see cref="MaskField"/> 数组,</para>
        /// <para>其他类型将抛出<see cref="ArgumentException"/>异常。</para>
        /// </param>
        /// <returns>新项添加的列表位置</returns>
        int global::System.Collections.IList.Add(object item)
        {
            // An array, a string or a single MaskField is appended through AddRange and Count - 1,
            // the index of the last item, is returned; null or any other type throws
            // ArgumentException.
            if (item is MaskField[])
            {
                AddRange(item as MaskField[]);
                return Count - 1;
            }
            else if (item is string)
            {
                AddRange((string)item);
                return Count - 1;
            }
            else if (item is MaskField)
            {
                AddRange(new MaskField[] { item as MaskField });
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
        public new void Add(MaskField item)
        {
            base.Add(item);
        }

        FieldSet global::FieldCollection.Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// A source that is also a MaskFieldCollection is appended directly; otherwise its elements
        /// are copied into a list presized to the source count, nulls are skipped, and the list is
        /// appended in one call.
        /// </summary>
        void global::FieldCollection.AddRange(global::FieldCollection fields)
        {
            MaskFieldCollection maskfCollection = fields as MaskFieldCollection;
            if (maskfCollection != null)
            {
                AddRange(maskfCollection);
            }
            else
            {
                IList<MaskField> items = new List<MaskField>(fields.Count);
                foreach (MaskField field in fields)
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
