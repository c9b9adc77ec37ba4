namespace Valrebex.WPF.Views
{
    public partial class ResultDetailsView
    {
        /// <summary>
        /// Rebuilds the rows. Re-entrant calls are dropped while a load runs, because filter,
        /// navigator and data events raised while the rows are set would otherwise start nested
        /// reloads; the previous preserve flag is restored afterwards.
        /// </summary>
        private void LoadData(bool preserveCellSelection = false)
        {
            if (_isLoadingData)
                return;
            _isLoadingData = true;
            var previousPreserve = _preserveCellSelection;
            _preserveCellSelection = preserveCellSelection;
            try
            {
                LoadDataCore();
            }
            finally
            {
                _preserveCellSelection = previousPreserve;
                _isLoadingData = false;
            }
        }
    }
}
