/*
 * Supplies the about window's binding data: a read-only Version that reads App.Version each time
 * it is fetched, plus the standard property-change notification members.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.ComponentModel;

    class AboutWindowViewModel : INotifyPropertyChanged
    {
        public string Version
        {
            get
            {
                return App.Version;
            }
        }

        #region INotifyPropertyChanged のメンバ

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null check skips raising the event when no handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
