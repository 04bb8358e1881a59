using System.Windows;
using System.Windows.Controls;

namespace pelretix.Apps.KeyboardIndicator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is the StartupUri window from App.xaml. It holds no content.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
