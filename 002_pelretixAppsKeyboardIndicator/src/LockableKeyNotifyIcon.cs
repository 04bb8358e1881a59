/*
 * Shows one tray icon whose image reflects the state of lock keys. Callers register a locked and
 * unlocked bitmap pair per key with AddKeyIndicator, then call Show. A timer polls
 * LockableKeyConfig.CurrentLockedKeys at the configured interval; when the locked set differs from
 * the previous poll, it raises KeyStateChanged and redraws the icon by layering each key's bitmap
 * onto a 16x16 image. The timer handler, event subscription and Dispose all lock on this object,
 * and Dispose releases the timer, the icon and every registered bitmap.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Timers;
    using System.Windows.Forms;

    public class LockableKeyNotifyIcon : IDisposable
    {
        private System.Timers.Timer _timerKeyWatch;
        private NotifyIcon _notifyIcon;
        private Dictionary<KeyFlags, KeyIndicatorBitmaps> _indicatorBitmaps = new Dictionary<KeyFlags, KeyIndicatorBitmaps>();
        /// <summary>
        /// Null means no poll has recorded a state yet, so the first tick after construction or
        /// Show only records it, with no event and no redraw.
        /// </summary>
        private KeyFlags? _lastLockedKeys;

        public LockableKeyNotifyIcon()
        {
            this._notifyIcon = new NotifyIcon();
            this._notifyIcon.MouseClick += new MouseEventHandler(this.NotifyIcon_MouseClick);

            // The timer runs from construction onward, and with no SynchronizingObject set its
            // ticks arrive on thread-pool threads, not the UI thread.
            this._timerKeyWatch = new System.Timers.Timer(Properties.Settings.Default.KeyWatchTimerInterval);
            this._timerKeyWatch.AutoReset = true;
            this._timerKeyWatch.Enabled = true;
            this._timerKeyWatch.Elapsed += new ElapsedEventHandler(this.TimerKeyWatch_Elapsed);
        }

        /// <summary>
        /// Taking the same lock as the tick handler lets a tick in progress finish first; a later
        /// tick sees a null _notifyIcon and skips the redraw. A second call finds everything
        /// already nulled or cleared.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (this._timerKeyWatch != null)
                {
                    this._timerKeyWatch.Enabled = false;
                    this._timerKeyWatch.Dispose();
                    this._timerKeyWatch = null;
                }

                if (this._notifyIcon != null)
                {
                    if (this._notifyIcon.Icon != null)
                    {
                        this._notifyIcon.Icon.Dispose();
                    }
                    this._notifyIcon.Dispose();
                    this._notifyIcon = null;
                }

                foreach (var i in this._indicatorBitmaps.Values)
                {
                    i.Dispose();
                }
                this._indicatorBitmaps.Clear();
            }
        }

        /// <summary>
        /// ORs all registered keys together, e.g. CapsLock and NumLock give CapsLock | NumLock;
        /// Aggregate without a seed throws when no indicator is registered.
        /// </summary>
        public KeyFlags WatchKeys
        {
            get { return this._indicatorBitmaps.Keys.Aggregate((i, next) => i | next); }
        }

        public int WatchKeysCount
        {
            get { return this._indicatorBitmaps.Count(); }
        }

        /// <summary>
        /// Dictionary.Add throws if the key is already registered; the bitmaps are disposed by this
        /// object's Dispose.
        /// </summary>
        public void AddKeyIndicator(KeyFlags key, Bitmap lockedBitmap, Bitmap unlockedBitmap)
        {
            this._indicatorBitmaps.Add(key, new KeyIndicatorBitmaps { LockedBitmap = lockedBitmap, UnlockedBitmap = unlockedBitmap });
        }

        public void Show()
        {
            this._lastLockedKeys = null; // for update when re-show the icon
            // Builds a fresh icon from the current key states, so the icon is correct even before
            // the first tick.
            this._notifyIcon.Icon = this.CurrentIcon;
            this._notifyIcon.Visible = true;
        }

        public void Hide()
        {
            this._notifyIcon.Visible = false;
        }

        public void ShowTooltips(string tooltipText)
        {
            // 500 is the balloon timeout in milliseconds, and the balloon has no title.
            this._notifyIcon.ShowBalloonTip(500, null, tooltipText, ToolTipIcon.Info);
        }

        public string Text
        {
            set { this._notifyIcon.Text = value; }
        }

        public ContextMenuStrip ContextMenu
        {
            set { this._notifyIcon.ContextMenuStrip = value; }
        }

        /// <summary>
        /// Draws each registered key's bitmap over the full 16x16 area in dictionary order,
        /// choosing locked or unlocked by testing that key's flag, so later keys paint over earlier
        /// ones. A key registered as a combination of flags matches no case and draws nothing.
        /// Example: CapsLock locked and NumLock unlocked draws CapsLock's locked bitmap, then
        /// NumLock's unlocked bitmap on top.
        /// </summary>
        private Icon CurrentIcon
        {
            get
            {
                var bitmap = new Bitmap(16, 16);
                var graphics = Graphics.FromImage(bitmap);
                var lockedKeys = LockableKeyConfig.CurrentLockedKeys;
                foreach (var key in this._indicatorBitmaps.Keys)
                {
                    switch (key)
                    {
                        case KeyFlags.CapsLock:
                            graphics.DrawImage((lockedKeys & KeyFlags.CapsLock) == KeyFlags.CapsLock ? this._indicatorBitmaps[key].LockedBitmap : this._indicatorBitmaps[key].UnlockedBitmap, 0, 0, 16, 16);
                            break;

                        case KeyFlags.Insert:
                            graphics.DrawImage((lockedKeys & KeyFlags.Insert) == KeyFlags.Insert ? this._indicatorBitmaps[key].LockedBitmap : this._indicatorBitmaps[key].UnlockedBitmap, 0, 0, 16, 16);
                            break;

                        case KeyFlags.NumLock:
                            graphics.DrawImage((lockedKeys & KeyFlags.NumLock) == KeyFlags.NumLock ? this._indicatorBitmaps[key].LockedBitmap : this._indicatorBitmaps[key].UnlockedBitmap, 0, 0, 16, 16);
                            break;

                        case KeyFlags.Scroll:
                            graphics.DrawImage((lockedKeys & KeyFlags.Scroll) == KeyFlags.Scroll ? this._indicatorBitmaps[key].LockedBitmap : this._indicatorBitmaps[key].UnlockedBitmap, 0, 0, 16, 16);
                            break;

                        default:
                            break;
                    }
                }
                graphics.Dispose();
                // Icon.FromHandle does not own the HICON from GetHicon, so the icon returned is an
                // owned copy and the HICON is destroyed here; the caller must dispose the icon it
                // gets. The bitmap can go since the icon is a copy.
                var hIcon = bitmap.GetHicon();
                var icon = (Icon)Icon.FromHandle(hIcon).Clone();
                pelretix.Libs.WinApi.User32.DestroyIcon(hIcon);
                bitmap.Dispose();

                return icon;
            }
        }

        /// <summary>
        /// The add and remove accessors lock like the tick handler, so a subscription change cannot
        /// interleave with a tick that reads and invokes the list.
        /// </summary>
        private EventHandler<LockableKeyEventArgs> _keyStateChanged;
        public event EventHandler<LockableKeyEventArgs> KeyStateChanged
        {
            add
            {
                lock (this)
                {
                    this._keyStateChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this._keyStateChanged -= value;
                }
            }
        }

        private void TimerKeyWatch_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                var lockedKeys = LockableKeyConfig.CurrentLockedKeys;
                // Fires only on a real change after an earlier poll. Example: previous CapsLock,
                // now CapsLock | NumLock raises the event with both values, then redraws.
                if (lockedKeys != this._lastLockedKeys && this._lastLockedKeys != null)
                {
                    if (this._keyStateChanged != null)
                    {
                        var args = new LockableKeyEventArgs { LockedKeys = lockedKeys, LastLockedKeys = this._lastLockedKeys.Value };
                        this._keyStateChanged(this, args);
                    }

                    if (this._notifyIcon != null) // below icon update code MUST NOT CALLED from _keyStateChanged, because in such situation CapsLock state may not changed yet
                    {
                        if (this._notifyIcon.Icon != null)
                        {
                            // Each CurrentIcon call returns a new icon owned by this object, so
                            // the old one is disposed before it is replaced.
                            this._notifyIcon.Icon.Dispose();
                        }
                        this._notifyIcon.Icon = this.CurrentIcon;
                    }
                }
                // Recorded on every tick, so the next comparison is against this poll.
                this._lastLockedKeys = lockedKeys;
            }
        }

        /// <summary>
        /// Forwards tray clicks with this object as the sender instead of the NotifyIcon.
        /// </summary>
        private event MouseEventHandler _mouseClick;
        public event MouseEventHandler MouseClick
        {
            add { this._mouseClick += value; }
            remove { this._mouseClick -= value; }
        }

        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (this._mouseClick != null)
            {
                this._mouseClick(this, e);
            }
        }

        private class KeyIndicatorBitmaps : IDisposable
        {
            public Bitmap LockedBitmap { get; set; }
            public Bitmap UnlockedBitmap { get; set; }

            /// <summary>
            /// Both bitmaps must be set, since each is dereferenced.
            /// </summary>
            public void Dispose()
            {
                this.LockedBitmap.Dispose();
                this.UnlockedBitmap.Dispose();
            }
        }
    }

    /// <summary>
    /// LockedKeys is the state now and LastLockedKeys the state at the previous poll; their XOR
    /// gives the keys that toggled.
    /// </summary>
    public class LockableKeyEventArgs : EventArgs
    {
        public KeyFlags LockedKeys;
        public KeyFlags LastLockedKeys;
    }
}
