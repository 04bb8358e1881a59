/*
 * Adapts one tray indicator's settings (a NotifyIconConfig) for WPF binding: its visibility,
 * per-key highlight brushes, two 16x16 preview images, localized menu text, and commands that add,
 * replace or remove a key's image entry. Each command reads a KeyFlags name from its parameter,
 * edits LockableKeyConfigList, then raises PropertyChanged for that key's brushes and both
 * previews. Bindings then read the getters again, which rebuild brushes and bitmaps on every read.
 * Deleting the indicator only raises IndicatorDeleted; subscribers do the removal.
 * NotifyIconConfig must be assigned before any binding reads a property, since every getter and
 * command dereferences it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using pelretix.Libs.WinApi;

using Drawing = System.Drawing;

namespace pelretix.Apps.KeyboardIndicator
{
    class NotifyIconPreference : INotifyPropertyChanged
    {
        /// <summary>
        /// Each command pairs an execute method and a can-execute method of this class, so the
        /// commands exist as soon as the object does, before any config is assigned.
        /// </summary>
        public NotifyIconPreference()
        {
            KeyMenuDisableCommand = new Command(KeyMenuDisableCommand_Execute, KeyMenuDisableCommand_CanExecute);
            KeyMenuEnableFileImageCommand = new Command(KeyMenuEnableFileImageCommand_Execute, KeyMenuEnableFileImageCommand_CanExecute);
            KeyMenuEnableEmbeddedImageCommand = new Command(KeyMenuEnableEmbeddedImageCommand_Execute, KeyMenuEnableEmbeddedImageCommand_CanExecute);
            DeleteIndicatorCommand = new Command(DeleteIndicatorCommand_Execute, DeleteIndicatorCommand_CanExecute);
        }

        /// <summary>
        /// Setting this raises no PropertyChanged, so views already bound keep the values they read
        /// from the previous config.
        /// </summary>
        public NotifyIconConfig NotifyIconConfig { get; set; }

        public bool Visible
        {
            get
            {
                return NotifyIconConfig.Visible;
            }
            set
            {
                // Only a real change is written and announced; assigning the current value does
                // nothing. The notification uses the name NotifyIconConfig, not Visible.
                if (NotifyIconConfig.Visible != value)
                {
                    NotifyIconConfig.Visible = value;
                    OnPropertyChanged("NotifyIconConfig");
                }
            }
        }

        public BitmapSource LockedBitmapSource
        {
            get
            {
                // Nothing is cached: every read composes a new bitmap from the current key list.
                return GetIndicatorIcon(true);
            }
        }

        public BitmapSource UnlockedBitmapSource
        {
            get
            {
                return GetIndicatorIcon(false);
            }
        }

        public Brush NumLockBackground
        {
            get
            {
                // A key with an entry in the list shows inverted (black background, white text); a
                // key without one shows white with black text. These property names are the
                // KeyFlags names plus Background or Foreground, which the commands rebuild with
                // key.ToString() to notify; renaming either side breaks the refresh.
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.NumLock).FirstOrDefault() != null) ? Colors.Black : Colors.White);
            }
        }

        public Brush NumLockForeground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.NumLock).FirstOrDefault() != null) ? Colors.White : Colors.Black);
            }
        }

        public Brush CapsLockBackground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.CapsLock).FirstOrDefault() != null) ? Colors.Black : Colors.White);
            }
        }

        public Brush CapsLockForeground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.CapsLock).FirstOrDefault() != null) ? Colors.White : Colors.Black);
            }
        }

        public Brush ScrollBackground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.Scroll).FirstOrDefault() != null) ? Colors.Black : Colors.White);
            }
        }

        public Brush ScrollForeground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.Scroll).FirstOrDefault() != null) ? Colors.White : Colors.Black);
            }
        }

        public Brush InsertBackground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.Insert).FirstOrDefault() != null) ? Colors.Black : Colors.White);
            }
        }

        public Brush InsertForeground
        {
            get
            {
                return new SolidColorBrush((NotifyIconConfig.LockableKeyConfigList.Where(keyConfig => keyConfig.Key == KeyFlags.Insert).FirstOrDefault() != null) ? Colors.White : Colors.Black);
            }
        }

        public string LangKeyMenuDisable
        {
            get
            {
                // Read from the current display-string table on each access.
                return Lang.CurrentDisplayString.Items["pref_KeyMenuDisableCommand"];
            }
        }

        public string LangKeyMenuEnableSelectFile
        {
            get
            {
                return Lang.CurrentDisplayString.Items["pref_KeyMenuEnableSelectFile"];
            }
        }

        public string LangKeyMenuSelectEmbedded
        {
            get
            {
                return Lang.CurrentDisplayString.Items["pref_KeyMenuEnableSelectEmbedded"];
            }
        }

        private BitmapSource GetIndicatorIcon(bool locked)
        {
            // Every configured key's image is scaled onto the same 16x16 canvas at the origin in
            // list order, so later entries cover earlier ones except where they are transparent.
            // With an empty list the result is a blank transparent bitmap.
            var bmp = new Drawing.Bitmap(16, 16);
            var g = Drawing.Graphics.FromImage(bmp);

            foreach (var keyConfig in NotifyIconConfig.LockableKeyConfigList)
            {
                try
                {
                    // Only Embedded and File sources draw; any other value adds nothing for that
                    // key.
                    switch (keyConfig.ImageSource)
                    {
                        case ImageSourceType.Embedded:
                            using (var image = GetEmbeddedImage(locked ? keyConfig.LockedImagePath : keyConfig.UnlockedImagePath))
                            {
                                g.DrawImage(image, 0, 0, 16, 16);
                            }
                            break;
                        case ImageSourceType.File:
                            using (var image = GetFileImage(locked ? keyConfig.LockedImagePath : keyConfig.UnlockedImagePath))
                            {
                                g.DrawImage(image, 0, 0, 16, 16);
                            }
                            break;
                    }
                }
                catch { }
            }

            // The Graphics is released before conversion; ToBitmapSource then takes ownership of
            // bmp and disposes it.
            g.Dispose();

            return ToBitmapSource(bmp);
        }

        /// <summary>
        /// resourceName is a manifest resource name, stored in the key's LockedImagePath or
        /// UnlockedImagePath when its source is Embedded.
        /// </summary>
        private Drawing.Bitmap GetEmbeddedImage(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (Drawing.Image image = Drawing.Image.FromStream(stream))
            {
                // The image needs its stream, which closes on return, so a copy is returned.
                return new Drawing.Bitmap(image);
            }
        }

        private Drawing.Bitmap GetFileImage(string path)
        {
            // GDI+ keeps the file open while the Bitmap lives; the caller's using block releases
            // it right after drawing.
            return new Drawing.Bitmap(path);
        }

        private BitmapSource ToBitmapSource(Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a GDI object that the Bitmap does not own. The finally block
            // frees it once WPF has built its BitmapSource from it, and disposes the bitmap.
            IntPtr hBitmap = bitmap.GetHbitmap();

            try
            {
                // Int32Rect.Empty converts the whole bitmap.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                Gdi32.DeleteObject(hBitmap);
                bitmap.Dispose();
            }
        }

        public ICommand KeyMenuDisableCommand { get; private set; }

        /// <summary>
        /// parameter must be a string naming a KeyFlags member, such as "CapsLock"; Enum.Parse
        /// throws for anything else. Views are notified only when Remove reports that an entry was
        /// removed.
        /// </summary>
        public void KeyMenuDisableCommand_Execute(object parameter)
        {
            var key = (KeyFlags)Enum.Parse(typeof(KeyFlags), (string)parameter);

            var keyConfig = NotifyIconConfig.LockableKeyConfigList.Where(c => c.Key == key).FirstOrDefault();

            if (NotifyIconConfig.LockableKeyConfigList.Remove(keyConfig))
            {
                // For CapsLock this raises CapsLockBackground and CapsLockForeground, the
                // properties that read presence in the list.
                OnPropertyChanged(key.ToString() + "Background");
                OnPropertyChanged(key.ToString() + "Foreground");

                OnPropertyChanged("LockedBitmapSource");
                OnPropertyChanged("UnlockedBitmapSource");
            }
        }

        /// <summary>
        /// Disabling is offered only for a key that currently has an entry.
        /// </summary>
        public bool KeyMenuDisableCommand_CanExecute(object parameter)
        {
            var key = (KeyFlags)Enum.Parse(typeof(KeyFlags), (string)parameter);

            var keyConfig = NotifyIconConfig.LockableKeyConfigList.Where(c => c.Key == key).FirstOrDefault();

            return keyConfig != null;
        }

        public ICommand KeyMenuEnableFileImageCommand { get; private set; }

        /// <summary>
        /// Two dialogs run in turn, first for the locked image and then for the unlocked one;
        /// cancelling either leaves the config unchanged. The same dialog object is reused, so its
        /// filter carries over.
        /// </summary>
        public void KeyMenuEnableFileImageCommand_Execute(object parameter)
        {
            // select image file

            var ofd = new OpenFileDialog();

            ofd.Title = Lang.CurrentDisplayString.Items["pref_KeyMenuOpenImageFileTitleLocked"];
            ofd.FilterIndex = 1;
            ofd.Filter = Lang.CurrentDisplayString.Items["pref_KeyMenuOpenImageFileFilter"];

            var result = ofd.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit OK proceeds.
            if (result.HasValue && (bool)result == true)
            {
                var lockedImageFilePath = ofd.FileName;

                ofd.Title = Lang.CurrentDisplayString.Items["pref_KeyMenuOpenImageFileTitleUnlocked"];
                ofd.FilterIndex = 1;

                result = ofd.ShowDialog();
                if (result.HasValue && (bool)result == true)
                {
                    var unlockedImageFilePath = ofd.FileName;

                    var key = (KeyFlags)Enum.Parse(typeof(KeyFlags), (string)parameter);

                    var keyConfig = NotifyIconConfig.LockableKeyConfigList.Where(c => c.Key == key).FirstOrDefault();

                    // An existing entry is overwritten in place and keeps its drawing position; a
                    // new one is appended, so it draws on top of the others.
                    if (keyConfig == null)
                    {
                        keyConfig = new LockableKeyConfig();
                        keyConfig.Key = key;
                        NotifyIconConfig.LockableKeyConfigList.Add(keyConfig);
                    }

                    keyConfig.ImageSource = ImageSourceType.File;
                    keyConfig.LockedImagePath = lockedImageFilePath;
                    keyConfig.UnlockedImagePath = unlockedImageFilePath;

                    OnPropertyChanged(key.ToString() + "Background");
                    OnPropertyChanged(key.ToString() + "Foreground");

                    OnPropertyChanged("LockedBitmapSource");
                    OnPropertyChanged("UnlockedBitmapSource");
                }
            }
        }

        public bool KeyMenuEnableFileImageCommand_CanExecute(object parameter)
        {
            return true;
        }

        public ICommand KeyMenuEnableEmbeddedImageCommand { get; private set; }

        public void KeyMenuEnableEmbeddedImageCommand_Execute(object parameter)
        {
            // This needs an open PreferenceWindow, which is dereferenced below to place the
            // picker. The picker's corner sits a third of the way into that window: with Left 100
            // and Width 600 it opens at Left 300.
            var preferenceWindow = Application.Current.Windows.OfType<PreferenceWindow>().FirstOrDefault();

            var vm = new EmbeddedImagePickerViewModel();

            var selectImageWindow = new EmbeddedImagePicker
            {
                DataContext = vm,
                Top = preferenceWindow.Top + preferenceWindow.Height / 3,
                Left = preferenceWindow.Left + preferenceWindow.Width / 3
            };

            var result = selectImageWindow.ShowDialog();

            // Only a confirmed picker changes the config; cancelling leaves the key as it was.
            if (result.HasValue && (bool)result == true)
            {
                var key = (KeyFlags)Enum.Parse(typeof(KeyFlags), (string)parameter);

                var keyConfig = NotifyIconConfig.LockableKeyConfigList.Where(c => c.Key == key).FirstOrDefault();

                if (keyConfig == null)
                {
                    keyConfig = new LockableKeyConfig();
                    keyConfig.Key = key;
                    NotifyIconConfig.LockableKeyConfigList.Add(keyConfig);
                }

                keyConfig.ImageSource = ImageSourceType.Embedded;
                // The locked path comes from the locked selection and the unlocked path from the
                // unlocked selection, so the two halves may come from different items. These
                // strings are resource names, later loaded by GetEmbeddedImage.
                keyConfig.LockedImagePath = vm.SelectedEmbeddedLockedImageItem.EmbeddedImageSource.LockedImage;
                keyConfig.UnlockedImagePath = vm.SelectedEmbeddedUnlockedImageItem.EmbeddedImageSource.UnlockedImage;

                OnPropertyChanged(key.ToString() + "Background");
                OnPropertyChanged(key.ToString() + "Foreground");

                OnPropertyChanged("LockedBitmapSource");
                OnPropertyChanged("UnlockedBitmapSource");
            }
        }

        public bool KeyMenuEnableEmbeddedImageCommand_CanExecute(object parameter)
        {
            return true;
        }

        public ICommand DeleteIndicatorCommand { get; private set; }

        /// <summary>
        /// Only the event is raised, with this as sender and null arguments; removing the indicator
        /// is left to whoever subscribes.
        /// </summary>
        public void DeleteIndicatorCommand_Execute(object parameter)
        {
            if (_indicatorDeleted != null)
            {
                _indicatorDeleted(this, null);
            }
        }

        public bool DeleteIndicatorCommand_CanExecute(object parameter)
        {
            return true;
        }


        /// <summary>
        /// Private backing delegate; the public event's accessors forward to it.
        /// </summary>
        event EventHandler _indicatorDeleted;

        public event EventHandler IndicatorDeleted
        {
            add
            {
                _indicatorDeleted += value;
            }
            remove
            {
                _indicatorDeleted -= value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overridable entry point for callers that already have event arguments.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Every notification in this class goes through here; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
