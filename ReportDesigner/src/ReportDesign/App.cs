using System.Windows;

namespace ReportDesign
{
    /// <summary>
    /// The application when the designer runs as a program of its own (standalone mode) rather
    /// than inside a host: how it was activated and the file and spread options it was started
    /// with. MainWindow reads these through Application.Current.
    /// </summary>
    internal class App : Application
    {
        public bool IsVsixActivation { get; set; }

        public string FileName { get; set; }

        public string FocusCellMode { get; set; }

        public string AllowDragFill { get; set; }
    }
}
