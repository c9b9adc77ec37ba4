/*
 * Keeps a XAML list of NameInfo items in step with the workbook's defined names. The constructor
 * fills it from the names GetNames returns for book and sheet scopes. Inserting gives an item the
 * spread and may create its workbook name. Removing deletes the matching workbook name, and
 * clearing deletes all of them. Load calls CreateName on every item, so items still detached get
 * created.
 */
using GrapeCity.Wpf.SpreadSheet.Xaml;
using System.Collections.Generic;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents the collection of NameInfo instance in NameInfoCollection.
    /// </summary>
    public sealed class NameInfoCollection : XamlCollection<NameInfo>
    {
        private BelnoRex _spread;
        private bool _loadingNames;

        internal NameInfoCollection(BelnoRex spread)
        {
            _spread = spread;
            // Loading runs Clear first, without deleting the workbook's names. The names are then
            // read to fill the list, so the workbook's existing names are what gets loaded.
            LoadNames();
        }

        private void LoadNames()
        {
            _loadingNames = true;
            Clear();
            _loadingNames = false;
            IList<NameInfo> list = this;
            var definedNames = _spread.WorkbookInternal.Names.GetNames(GrapeCity.Spreadsheet.FilterOptions.BuiltIn | GrapeCity.Spreadsheet.FilterOptions.SystemReserved, GrapeCity.Spreadsheet.FilterScopes.Book | GrapeCity.Spreadsheet.FilterScopes.Sheet);

            if (definedNames != null)
            {
                for (int i = 0; i < definedNames.Length; i++)
                {
                    // Each wrapper starts linked to its IName, so CreateName on it returns that
                    // IName instead of adding a duplicate.
                    list.Add(new NameInfo(definedNames[i]));
                }
            }
        }

        // XamlCollection<TData>.Clear
        private protected override void OnAfterClear()
        {
            if (_loadingNames)
            {
                return;
            }
            var definedNames = _spread.WorkbookInternal.Names.GetNames(GrapeCity.Spreadsheet.FilterOptions.BuiltIn | GrapeCity.Spreadsheet.FilterOptions.SystemReserved, GrapeCity.Spreadsheet.FilterScopes.Book | GrapeCity.Spreadsheet.FilterScopes.Sheet);
            if (definedNames != null)
            {
                for (int i = 0; i < definedNames.Length; i++)
                {
                    // Clearing deletes every name GetNames returns, not only the names added
                    // through this collection.
                    definedNames[i].Delete();
                }
            }
        }

        // XamlCollection<TData>.InsertItem or Add.
        private protected override void OnAfterInsert(int index, NameInfo item)
        {
            item._spread = _spread;
            // An item with no name, or one inserted before sheets are initialized, stays detached
            // here; Load can create it later.
            if (!string.IsNullOrEmpty(item.Name) && _spread.IsSheetsInitialized())
            {
                item.CreateName();
            }
        }

        // XamlCollection<TData>.RemoveItem or Remove.
        private protected override void OnAfterRemove(NameInfo item)
        {
            // A nameless item never created a workbook name, so only its spread link is dropped.
            if (string.IsNullOrEmpty(item.Name))
            {
                item._spread = null;
                return;
            }
            var sheet = string.IsNullOrEmpty(item.Scope) ? null : _spread.WorkbookInternal.Sheets[item.Scope];
            // The workbook name is found by the item's current Name and Scope; an empty scope
            // means the book-level name.
            var definedName = _spread.WorkbookInternal.Names[item.Name, (GrapeCity.Spreadsheet.IWorksheet)sheet];
            if (definedName != null)
            {
                definedName.Delete();
            }
            item._spread = null;
            // Once unlinked, the item's properties read its local fields again.
            item._definedName = null;
        }

        private protected override NameInfo CreateInstance()
        {
            return new NameInfo();
        }

        internal void Load()
        {
            for (int i = 0, count = Count; i < count; i++)
            {
                this[i].CreateName();
            }
        }
    }
}
