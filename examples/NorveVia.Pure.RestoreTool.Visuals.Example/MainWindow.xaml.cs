using System.Windows;
using System.Windows.Input;

namespace NorveVia.Pure.RestoreTool.Visuals.Example;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new ExampleViewModel();
        // The help buttons of the library raise ApplicationCommands.Help for the host to answer.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (_, _) => MessageBox.Show(this, "Drag files onto a folder to move them; Ctrl+C copies the selected rows.", Title)));
    }
}
