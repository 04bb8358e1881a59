/*
 * Shows the about box with a view model that exposes the version, and dismisses it when it loses
 * activation or on any mouse press.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            this.DataContext = new AboutWindowViewModel();
        }

        private void Window_Deactivate(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hide only makes the window invisible and keeps it alive, unlike the Close in the
        /// deactivate handler.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
        }
    }
}
