namespace VSTalk.Engine.Windows
{
    /// <summary>
    /// Interaction logic for HistoryExplorerWindow.xaml
    /// </summary>
    public partial class HistoryExplorerWindow {
        public HistoryExplorerWindow() {
            // Loads the XAML markup; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
