using System.Windows;
using VellaNia;

namespace Example
{
    /// <summary>
    /// A toolbar button that shows the context menu; the command picked becomes the button's label.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ContextMenuWindow _menu = new ContextMenuWindow();

        public MainWindow()
        {
            InitializeComponent();
            _menu.ExecuteCommand += commandId => toolbarButton.Label = commandId;
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            Point below = toolbarButton.PointToScreen(new Point(0, toolbarButton.ActualHeight));
            _menu.Left = below.X;
            _menu.Top = below.Y;
            _menu.Show();
        }
    }
}
