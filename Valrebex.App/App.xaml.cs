using System.IO;
using System.Windows;
using Valrebex.Services;

namespace Valrebex.App;

/// <summary>The start of the program: sets up the services and their add-ins, then shows the main window.</summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName));
        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
