namespace pelretix.Apps.KeyboardIndicator
{
    using System.Windows;

    /// <summary>
    /// PreferenceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PreferenceWindow : Window
    {
        /// <summary>
        /// Tray sets the DataContext to a PreferenceWindowViewModel and shows this as a dialog.
        /// </summary>
        public PreferenceWindow()
        {
            this.InitializeComponent();
        }
    }
}
