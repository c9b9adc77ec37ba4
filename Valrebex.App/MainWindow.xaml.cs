using System.Windows;

namespace Valrebex.App;

/// <summary>The program's main window: the shell that hosts the panels.</summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
