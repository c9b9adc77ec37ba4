using System.IO;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.App;

/// <summary>The start of the program: sets up the services and their add-ins, then shows the main window.</summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName));
        FastAppServices.Initialize();
        // The panels follow the open batch from their construction on, so there is always one: an
        // empty batch until one is created or opened.
        ApplicationContext.SetBatch(new Batch());
        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
