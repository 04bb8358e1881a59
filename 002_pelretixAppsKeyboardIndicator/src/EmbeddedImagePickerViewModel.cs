/*
 * Backs a dialog for picking one locked and one unlocked image from the embedded sources listed in
 * TrayConfig.EmbeddedImageConfig. Two lists are built from the same source list, each with its own
 * EmbeddedImageItem instances, so an item selected in one list is never the same object as any
 * item in the other. OK is enabled only once both selections are set; executing it sets the picker
 * window's DialogResult to true and closes it, leaving the chosen items in the two selection
 * properties.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    class EmbeddedImagePickerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bindable properties; each setter raises PropertyChanged only when
        /// the stored reference actually changes.
        /// </summary>
        private ObservableCollection<EmbeddedImageItem> _embeddedLockedImageItemList;
        private EmbeddedImageItem _selectedEmbeddedLockedImageItem;
        private ObservableCollection<EmbeddedImageItem> _embeddedUnlockedImageItemList;
        private EmbeddedImageItem _selectedEmbeddedUnlockedImageItem;

        public EmbeddedImagePickerViewModel()
        {
            // A separate Select per list gives each list its own item objects; each item's images
            // are loaded only when its image properties are read.
            this.EmbeddedLockedImageItemList = new ObservableCollection<EmbeddedImageItem>(TrayConfig.EmbeddedImageConfig.EmbeddedImageSourceList.Select(s => new EmbeddedImageItem { EmbeddedImageSource = s }));
            this.EmbeddedUnlockedImageItemList = new ObservableCollection<EmbeddedImageItem>(TrayConfig.EmbeddedImageConfig.EmbeddedImageSourceList.Select(s => new EmbeddedImageItem { EmbeddedImageSource = s }));

            this.OKCommand = new Command(OKCommand_Execute, OKCommand_CanExecute);
        }

        public ObservableCollection<EmbeddedImageItem> EmbeddedLockedImageItemList
        {
            get { return this._embeddedLockedImageItemList; }
            set
            {
                if (this._embeddedLockedImageItemList != value)
                {
                    this._embeddedLockedImageItemList = value;
                    this.OnPropertyChanged("EmbeddedImageItemList");
                }
            }
        }

        /// <summary>
        /// Null until the user picks an image, and OKCommand_CanExecute returns false while it is
        /// null.
        /// </summary>
        public EmbeddedImageItem SelectedEmbeddedLockedImageItem
        {
            get { return this._selectedEmbeddedLockedImageItem; }
            set
            {
                if (this._selectedEmbeddedLockedImageItem != value)
                {
                    this._selectedEmbeddedLockedImageItem = value;
                    this.OnPropertyChanged("SelectedEmbeddedLockedImageItem");
                }
            }
        }

        public ObservableCollection<EmbeddedImageItem> EmbeddedUnlockedImageItemList
        {
            get { return this._embeddedUnlockedImageItemList; }
            set
            {
                if (this._embeddedUnlockedImageItemList != value)
                {
                    this._embeddedUnlockedImageItemList = value;
                    this.OnPropertyChanged("EmbeddedUnlockedImageItemList");
                }
            }
        }

        public EmbeddedImageItem SelectedEmbeddedUnlockedImageItem
        {
            get { return this._selectedEmbeddedUnlockedImageItem; }
            set
            {
                if (this._selectedEmbeddedUnlockedImageItem != value)
                {
                    this._selectedEmbeddedUnlockedImageItem = value;
                    this.OnPropertyChanged("SelectedEmbeddedUnlockedImageItem");
                }
            }
        }

        /// <summary>
        /// Each label looks up the current display string on every get, so a re-read after
        /// Lang.ChangeDisplayString returns the new language.
        /// </summary>
        public string LangTitle { get { return Lang.CurrentDisplayString.Items["pref_EmbeddedPickerTitle"]; } }
        public string LangSelectLockedImage { get { return Lang.CurrentDisplayString.Items["pref_SelectLockedImage"]; } }
        public string LangSelectUnlockedImage { get { return Lang.CurrentDisplayString.Items["pref_SelectUnlockedImage"]; } }

        #region OK Command

        // 参考: http://msdn.microsoft.com/ja-jp/library/ms752308.aspx#Implementing_an_ICommand_Class
        public ICommand OKCommand { get; private set; }

        /// <summary>
        /// parameter must be the EmbeddedImagePicker window; the as-casts give null for anything
        /// else and the assignment then throws, and setting DialogResult requires the window to
        /// have been opened with ShowDialog.
        /// </summary>
        public void OKCommand_Execute(object parameter)
        {
            (parameter as EmbeddedImagePicker).DialogResult = true;
            (parameter as EmbeddedImagePicker).Close();
        }

        /// <summary>
        /// Example: with a locked image chosen but no unlocked one, the second test fails and this
        /// returns false, keeping OK disabled.
        /// </summary>
        public bool OKCommand_CanExecute(object parameter)
        {
            return (this.SelectedEmbeddedLockedImageItem != null && this.SelectedEmbeddedUnlockedImageItem != null);
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
