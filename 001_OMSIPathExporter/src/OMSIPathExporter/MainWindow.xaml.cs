using Microsoft.UI.Xaml;
using OMSIPathExporter.ViewModels;

namespace OMSIPathExporter
{
    public sealed partial class MainWindow : Window
    {
        public MainViewModel ViewModel { get; }

        public MainWindow()
        {
            OmsiHook.OmsiHook omsi = new();
            // Attaching runs in the background; the map is read when a command is used.
            _ = omsi.AttachToOMSI();
            ViewModel = new MainViewModel(omsi);
            this.InitializeComponent();
        }
    }
}
