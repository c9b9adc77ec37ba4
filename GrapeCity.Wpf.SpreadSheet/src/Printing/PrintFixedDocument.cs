/*
 * Lets a supplied DocumentPaginator stand in as a fixed document's paginator, and provides a
 * DocumentViewer whose print command raises an event instead of printing.
 */
using System.Windows.Documents;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    sealed class PrintFixedDocument : FixedDocument, IDocumentPaginatorSource
    {
        private DocumentPaginator _documentPaginator;
        public PrintFixedDocument(DocumentPaginator paginator)
        {
            _documentPaginator = paginator;
        }
        /// <summary>
        /// This is an explicit interface implementation, so callers using the document as
        /// IDocumentPaginatorSource get the supplied paginator.
        /// </summary>
        DocumentPaginator IDocumentPaginatorSource.DocumentPaginator => _documentPaginator;
    }


    sealed class PrintDocumentViewer : DocumentViewer
    {
        public event EventHandler PrintDocument;
        /// <summary>
        /// The built-in print is replaced by the event, so with no subscriber the print command
        /// does nothing.
        /// </summary>
        protected override void OnPrintCommand()
        {
            PrintDocument?.Invoke(this, EventArgs.Empty);
        }
    }
}
