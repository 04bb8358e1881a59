/*
 * Wraps one embedded image source, a pair of resource names for the locked and unlocked look, and
 * turns each into a WPF BitmapSource on demand. Each read of EmbeddedLockedImage or
 * EmbeddedUnlockedImage loads the manifest resource afresh, copies it into a GDI+ Bitmap, and
 * converts it through an HBITMAP, freeing the bitmap and handle afterwards; nothing is cached
 * between reads.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    class EmbeddedImageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be set before either image property is read, since both dereference it.
        /// </summary>
        public EmbeddedImageSource EmbeddedImageSource { get; set; }

        public BitmapSource EmbeddedLockedImage
        {
            get { return this.ToBitmapSource(this.GetEmbeddedImage(this.EmbeddedImageSource.LockedImage)); }
        }

        public BitmapSource EmbeddedUnlockedImage
        {
            get { return this.ToBitmapSource(this.GetEmbeddedImage(this.EmbeddedImageSource.UnlockedImage)); }
        }

        /// <summary>
        /// resourceName is a manifest resource name in the executing assembly; an unknown name
        /// yields a null stream, and Image.FromStream then throws.
        /// </summary>
        private Bitmap GetEmbeddedImage(string resourceName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var image = Image.FromStream(stream))
            {
                // The image needs its stream, which closes on return, so a copy is returned.
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// GetHbitmap creates a GDI handle that is not garbage collected; the finally block
        /// releases it, and disposes the bitmap, even when conversion throws.
        /// </summary>
        private BitmapSource ToBitmapSource(Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                // Int32Rect.Empty converts the whole bitmap, and IntPtr.Zero passes no palette.
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                pelretix.Libs.WinApi.Gdi32.DeleteObject(hBitmap);
                bitmap.Dispose();
            }
        }

        #region INotifyPropertyChanged のメンバ

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

    }
}
