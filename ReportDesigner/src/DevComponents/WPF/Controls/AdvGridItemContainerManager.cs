/*
 * Prepares each AdvGrid row for its data item: for every column of the owning grid it fills a cell
 * element from the row's factory, then prepares the row header.
 */
using System.Windows;

namespace DevComponents.WPF.Controls
{
    internal class AdvGridItemContainerManager : ItemContainerManager
    {
        #region Constructor

        public AdvGridItemContainerManager(AdvGrid owner)
        {
            _Owner = owner;
        }

        #endregion


        #region Data

        private AdvGrid _Owner;

        #endregion


        #region ItemContainerManager


        protected override void PrepareItemContainer(FrameworkElement container, object item)
        {
            AdvGridRow row = (AdvGridRow)container;
            foreach (var column in _Owner.ColumnDefinitions)
            {
                column.PrepareCell(row.ElementFactory.GetRecyclableElement(column), item);
            }
            // The header is prepared after all cells; rows not realized during UpdateRowHeaders
            // get their header content here.
            row.PrepareHeader(_Owner, item);
        }


        #endregion

    }
}
