namespace pelretix.Apps.KeyboardIndicator
{
    using System.Windows;

    /// <summary>
    /// EmbeddedImagePicker.xaml の相互作用ロジック
    /// </summary>
    public partial class EmbeddedImagePicker : Window
    {
        /// <summary>
        /// NotifyIconPreference sets the DataContext to an EmbeddedImagePickerViewModel and shows
        /// this as a dialog.
        /// </summary>
        public EmbeddedImagePicker()
        {
            this.InitializeComponent();
        }
    }
}
