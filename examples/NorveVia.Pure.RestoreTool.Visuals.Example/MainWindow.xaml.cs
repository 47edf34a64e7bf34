using System.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.Example;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new ExampleViewModel();
    }
}
