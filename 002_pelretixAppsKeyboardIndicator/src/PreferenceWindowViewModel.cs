/*
 * Backs the preferences window: tooltip and startup checkboxes, a language chooser and an editable
 * list of tray indicators. Setting TrayConfig wraps each NotifyIconConfig in a
 * NotifyIconPreference whose IndicatorDeleted event removes it from both the config and the bound
 * list, and AddIndicator adds to both in the same way, so the two stay in step. Edits go directly
 * into the assigned TrayConfig object; OK only closes the window with DialogResult true. The
 * language is held as an index into Lang.DisplayStringList and converted to and from a locale
 * string through Locale.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using pelretix.Apps.KeyboardIndicator.Properties;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    class PreferenceWindowViewModel : INotifyPropertyChanged
    {
        private bool _isTooltipNotify;
        private bool _isCheckedStartupAtLogin;
        /// <summary>
        /// Index into Lang.DisplayStringList, the list that both LocaleNameList and Locale map
        /// through.
        /// </summary>
        private int _localeNameIndex;
        private TrayConfig _trayConfig;
        private ObservableCollection<NotifyIconPreference> _notifyIconPreferenceList;

        public PreferenceWindowViewModel()
        {
            this.OKCommand = new Command(OKCommand_Execute, OKCommand_CanExecute);
            this.AddIndicatorCommand = new Command(AddIndicatorCommand_Execute, AddIndicatorCommand_CanExecute);
            this.SetDefaultCommand = new Command(SetDefaultCommand_Execute, SetDefaultCommand_CanExecute);
        }

        public bool IsTooltipNotify
        {
            get { return this._isTooltipNotify; }
            set
            {
                if (this._isTooltipNotify != value)
                {
                    this._isTooltipNotify = value;
                    this.OnPropertyChanged("IsTooltipNotify");
                }
            }
        }

        public bool IsCheckedStartupAtLogin
        {
            get { return this._isCheckedStartupAtLogin; }
            set
            {
                if (this._isCheckedStartupAtLogin != value)
                {
                    this._isCheckedStartupAtLogin = value;
                    this.OnPropertyChanged("IsCheckedStartupAtLogin");
                }
            }
        }

        public ObservableCollection<string> LocaleNameList
        {
            // Builds a new collection on each read, in the same order as the Locale lookup, so an
            // index into it names the same entry.
            get { return new ObservableCollection<string>(Lang.DisplayStringList.Select(i => i.Name)); }
        }

        public int LocaleNameIndex
        {
            get { return this._localeNameIndex; }
            set
            {
                if (this._localeNameIndex != value)
                {
                    this._localeNameIndex = value;
                    this.OnPropertyChanged("LocaleNameIndex");
                }
            }
        }

        /// <summary>
        /// Example: assigning the locale of the third entry sets LocaleNameIndex to 2, and the
        /// getter then returns that locale again.
        /// </summary>
        public string Locale
        {
            // Throws when the index is out of range.
            get { return Lang.DisplayStringList.Select(i => i.Locale).ToArray()[this._localeNameIndex]; }
            // An unknown locale selects the first entry, the one Lang falls back to for it.
            set { this.LocaleNameIndex = Math.Max(0, Lang.DisplayStringList.Select(i => i.Locale).ToList().IndexOf(value)); }
        }

        /// <summary>
        /// The setter rebuilds the preference list before storing the config and raises a change
        /// only for NotifyIconPreferenceList; assigning null throws before anything changes.
        /// </summary>
        public TrayConfig TrayConfig
        {
            get { return this._trayConfig; }
            set
            {
                this.NotifyIconPreferenceList = new ObservableCollection<NotifyIconPreference>(value.NotifyIconConfigList.Select(config =>
                    {
                        var preference = new NotifyIconPreference { NotifyIconConfig = config };
                        preference.IndicatorDeleted += new EventHandler(this.NotifyIconPreference_IndicatorDeleted);
                        return preference;
                    }));
                this._trayConfig = value;
            }
        }

        /// <summary>
        /// sender must be a NotifyIconPreference; the config is removed from the model and its
        /// wrapper from the bound list so the two keep matching.
        /// </summary>
        private void NotifyIconPreference_IndicatorDeleted(object sender, EventArgs e)
        {
            var preference = sender as NotifyIconPreference;
            this.TrayConfig.NotifyIconConfigList.Remove(preference.NotifyIconConfig);
            this.NotifyIconPreferenceList.Remove(preference);
        }

        public ObservableCollection<NotifyIconPreference> NotifyIconPreferenceList
        {
            get { return this._notifyIconPreferenceList; }
            set
            {
                if (this._notifyIconPreferenceList != value)
                {
                    this._notifyIconPreferenceList = value;
                    this.OnPropertyChanged("NotifyIconPreferenceList");
                }
            }
        }

        /// <summary>
        /// Each label reads the current display string on each get.
        /// </summary>
        public string LangTitle { get { return Lang.CurrentDisplayString.Items["pref_Title"]; } }
        public string LangTabGeneral { get { return Lang.CurrentDisplayString.Items["pref_TabGeneral"]; } }
        public string LangTabIndicators { get { return Lang.CurrentDisplayString.Items["pref_TabIndicators"]; } }
        public string LangTooltip { get { return Lang.CurrentDisplayString.Items["pref_Tooltip"]; } }
        public string LangCheckTooltipNotify { get { return Lang.CurrentDisplayString.Items["pref_CheckTooltipNotify"]; } }
        public string LangStartup { get { return Lang.CurrentDisplayString.Items["pref_Startup"]; } }
        public string LangCheckStartAtLogon { get { return Lang.CurrentDisplayString.Items["pref_CheckStartAtLogon"]; } }
        public string LangLanguage { get { return Lang.CurrentDisplayString.Items["pref_Language"]; } }
        public string LangButtonAddIndicator { get { return Lang.CurrentDisplayString.Items["pref_ButtonAddIndicator"]; } }
        public string LangButtonSetDefault { get { return Lang.CurrentDisplayString.Items["pref_ButtonSetDefault"]; } }
        public string LangOK { get { return Lang.CurrentDisplayString.Items["OK"]; } }
        public string LangCancel { get { return Lang.CurrentDisplayString.Items["Cancel"]; } }

        #region OK Command

        // 参考: http://msdn.microsoft.com/ja-jp/library/ms752308.aspx#Implementing_an_ICommand_Class
        public ICommand OKCommand { get; private set; }

        /// <summary>
        /// parameter must be the PreferenceWindow itself; DialogResult true marks the dialog as
        /// accepted.
        /// </summary>
        public void OKCommand_Execute(object parameter)
        {
            (parameter as PreferenceWindow).DialogResult = true;
            (parameter as PreferenceWindow).Close();
        }

        public bool OKCommand_CanExecute(object parameter)
        {
            return true;
        }

        #endregion

        #region AddIndicator Command

        public ICommand AddIndicatorCommand { get; private set; }

        public void AddIndicatorCommand_Execute(object parameter)
        {
            // A new indicator starts with Visible false and an empty key list.
            var config = new NotifyIconConfig();
            config.Visible = false;
            config.LockableKeyConfigList = new List<LockableKeyConfig>();
            // Added to the config and, wrapped and wired for deletion, to the bound list, as the
            // TrayConfig setter does for existing entries.
            this.TrayConfig.NotifyIconConfigList.Add(config);
            var preference = new NotifyIconPreference { NotifyIconConfig = config };
            preference.IndicatorDeleted += new EventHandler(this.NotifyIconPreference_IndicatorDeleted);
            this.NotifyIconPreferenceList.Add(preference);
        }

        public bool AddIndicatorCommand_CanExecute(object parameter)
        {
            return true;
        }

        #endregion

        #region SetDefaultButton Command

        public ICommand SetDefaultCommand { get; private set; }

        public void SetDefaultCommand_Execute(object parameter)
        {
            // Going through the TrayConfig setter rebuilds the indicator list from the new config
            // and rewires its deletion handlers.
            this.TrayConfig = TrayConfig.DefaultTrayConfig.Duplicate();
        }

        public bool SetDefaultCommand_CanExecute(object parameter)
        {
            return true;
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
