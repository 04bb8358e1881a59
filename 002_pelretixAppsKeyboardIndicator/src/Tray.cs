/*
 * Runs the tray side of the app. It reads the icon layout from a per-user XML file, seeding that
 * file from defaults embedded in the assembly, builds one shared context menu and creates one
 * notify icon per configured entry. The constructor loads the config and the menu, Do creates the
 * icons, and Dispose tears down both. Icon key-state events update the menu checks on the WPF
 * dispatcher and may show a balloon naming the changed key. Menu items and left clicks toggle a
 * key by sending synthetic presses. The preferences dialog edits a copy of the config, and on OK
 * the icons are rebuilt from the accepted copy, which is then saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using System.Windows;
using pelretix.Libs.WinApi;
using pelretix.Apps.KeyboardIndicator.Properties;
using System.Diagnostics;

namespace pelretix.Apps.KeyboardIndicator
{
    /// <summary>
    /// App.Initialize creates one instance and then calls Do. App's Exit handler disposes it.
    /// </summary>
    internal class Tray : IDisposable
    {
        /// <summary>
        /// Holds the current layout. Each NotifyIconConfig in it also carries the live icon built
        /// from it, so the icons are reached and disposed through this object.
        /// </summary>
        private TrayConfig _trayConfig;

        //設定ファイルのパス
        private string _trayConfigPath;
 
        //アイコンのコンテキストメニューストリップ
        private ContextMenuStrip _contextMenu;

        //メニュー項目
        private ToolStripMenuItem _menuItemExit;           //「終了」
        private ToolStripMenuItem _menuItemPref;           //「設定」
        private ToolStripMenuItem _menuItemNumLock;        //「NumLockキー」
        private ToolStripMenuItem _menuItemCapsLock;       //「CapsLockキー」
        private ToolStripMenuItem _menuItemScroll;         //「Scrollキー」
        private ToolStripMenuItem _menuItemInsert;         //「Insertキー」
        private ToolStripMenuItem _menuItemHelp;           //「ヘルプ」
        private ToolStripMenuItem _menuItemAbout;          //「バージョン情報」
       

        //最後の変更キー状態
        private static KeyFlags _lastLockedKeys = LockableKeyConfig.CurrentLockedKeys;

        //コンストラクタ
        public Tray()
        {
            //アセンブリに埋め込んだ規定設定プロパティ等を読み込む
            //TrayConfig
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("pelretix.Apps.KeyboardIndicator.TrayConfig.xml"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TrayConfig));
                // The parsed defaults become shared static state. LoadTrayConfig and the
                // preferences handler copy from it when there is no usable layout.
                TrayConfig.DefaultTrayConfig = (TrayConfig)serializer.Deserialize(stream);
            }

            //EmbeddedImageConfig
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("pelretix.Apps.KeyboardIndicator.TrayConfig.xml"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(EmbeddedImageConfig));
                // The same embedded XML is read again, this time as EmbeddedImageConfig. Both
                // types share the same root element name, so each one picks up its own list from
                // the one file.
                TrayConfig.EmbeddedImageConfig = (EmbeddedImageConfig)serializer.Deserialize(stream);
            }

            //ローカルアプリケーションデータの設定ファイルの場所を確保する
            string localApplicationData = Path.GetDirectoryName(
                ConfigurationManager.OpenExeConfiguration(
                ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
            // This is the folder of the user's config file from ConfigurationManager.
            // CreateDirectory does nothing if the folder exists, and the folder must exist before
            // SaveTrayConfig creates a file there.
            Directory.CreateDirectory(localApplicationData);
            // With the default setting, the path ends in TrayConfig.xml inside that folder.
            _trayConfigPath = Path.Combine(localApplicationData , Settings.Default.TrayConfigFileName);

            //トレイの設定を読み込む
            LoadTrayConfig();

            //コンテキストメニューを初期化する
            InitializeContextMenu();
        }

        //破棄
        public void Dispose()
        {
            // The menu goes first. Icons are disposed through the config entries that hold them,
            // and the null check there skips entries whose icon was never built.
            DisposeContextMenu();
            DisposeNotifyIcons();
        }

        //処理
        public void Do()
        {
            // Icons are created here rather than in the constructor, so they appear only after App
            // has finished building the tray.
            InitializeNotifyIcons();
        }


        //トレイの設定を読み込む
        private void LoadTrayConfig()
        {
            //ローカルにトレイの設定ファイルが存在しない場合は規定値を設定
            if (!File.Exists(_trayConfigPath))
            {
                // A first run has no per-user file, so the embedded defaults are copied. Later
                // changes, such as attaching live icons, then never touch DefaultTrayConfig. The
                // copy is written out at once so the next start reads the file.
                _trayConfig = TrayConfig.DefaultTrayConfig.Duplicate();
                SaveTrayConfig();
                return;
            }

            //トレイの設定ファイルを読み込む
            using (var fs = new FileStream(_trayConfigPath, FileMode.Open,FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TrayConfig));
                // An existing file is used as it stands. A file that fails to parse throws here,
                // out of the constructor, and App's startup handler then shuts the app down.
                _trayConfig = (TrayConfig)serializer.Deserialize(fs);
            }
        }


        //トレイの設定を保存する
        private void SaveTrayConfig()
        {
            // FileMode.Create truncates an existing file, so the saved XML fully replaces the
            // previous layout.
            using (var fs = new FileStream(_trayConfigPath, FileMode.Create, FileAccess.ReadWrite))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TrayConfig));
                serializer.Serialize(fs, _trayConfig);
            }
        }


        //コンテキストメニューを初期化する
        private void InitializeContextMenu()
        {
            //すべてのメニュー項目を作成を作成する
            _menuItemAbout = new ToolStripMenuItem();
            // Handlers are attached once here. The items live as long as the tray, and every
            // notify icon shares them through the one menu.
            _menuItemAbout.Click += MenuItemAbout_Click;

            _menuItemHelp = new ToolStripMenuItem();
            _menuItemHelp.Click += MenuItemHelp_Click;

            _menuItemPref = new ToolStripMenuItem();
            _menuItemPref.Click += MenuItemPref_Click;

            _menuItemExit = new ToolStripMenuItem();
            _menuItemExit.Click += MenuItemExit_Click;

            _menuItemNumLock = new ToolStripMenuItem();
            _menuItemNumLock.Click += MenuItemNumLock_Click;

            _menuItemCapsLock = new ToolStripMenuItem();
            _menuItemCapsLock.Click += MenuItemCapsLock_Click;

            _menuItemScroll = new ToolStripMenuItem();
            _menuItemScroll.Click += MenuItemScroll_Click;

            _menuItemInsert = new ToolStripMenuItem();
            _menuItemInsert.Click += MenuItemInsert_Click;

            //コンテキストメニューを作成する
            _contextMenu = new ContextMenuStrip();

            //メニューに項目を入れる
            _contextMenu.Items.Add(_menuItemAbout);
            _contextMenu.Items.Add(_menuItemHelp);
            // ContextMenuStrip turns a "-" string item into a separator.
            _contextMenu.Items.Add("-");
            _contextMenu.Items.Add(_menuItemNumLock);
            _contextMenu.Items.Add(_menuItemCapsLock);
            _contextMenu.Items.Add(_menuItemScroll);
            _contextMenu.Items.Add(_menuItemInsert);
            _contextMenu.Items.Add("-");
            _contextMenu.Items.Add(_menuItemPref);
            _contextMenu.Items.Add("-");
            _contextMenu.Items.Add(_menuItemExit);

            //表示文字列を設定する
            SetMenuString();

            //メニューのチェック状態を設定する 
            SetMenuKeysState(LockableKeyConfig.CurrentLockedKeys);

        }

        //コンテキストメニューを破棄する
        private void DisposeContextMenu()
        {
            _contextMenu.Dispose();
        }


        //通知アイコンを初期化する
        private void InitializeNotifyIcons()
        {
            // Each configured entry yields at most one icon. All icons get the same text, menu and
            // handlers, and only entries marked Visible are shown.
            foreach (NotifyIconConfig cfg in _trayConfig.NotifyIconConfigList)
            {
                // The icon is created before its images are loaded so that the catch below can
                // dispose it on failure.
                LockableKeyNotifyIcon theNotifyIcon = new LockableKeyNotifyIcon();

                try
                {
                    //キー設定を追加する
                    foreach (LockableKeyConfig keyConfig in cfg.LockableKeyConfigList)
                    {
                        System.Drawing.Bitmap lockedIcon = null;
                        System.Drawing.Bitmap unlockedIcon = null;

                        //イメージ画像の読み込み元が未対応なら
                        if (keyConfig.ImageSource != ImageSourceType.Embedded && keyConfig.ImageSource != ImageSourceType.File)
                        {
                            // A key whose image source is neither Embedded nor File is logged and
                            // left out. The icon is still built from that entry's other keys.
                            System.Diagnostics.Debug.WriteLine("未対応のイメージ画像読み込み元タイプを受信しました。");
                            continue;
                        }

                        //ロック画像
                        if (keyConfig.ImageSource == ImageSourceType.Embedded)
                        {
                            // For Embedded, the paths are manifest resource names in this
                            // assembly. For File, they go straight to the Bitmap constructor.
                            lockedIcon = GetEmbeddedImage(keyConfig.LockedImagePath);
                        }
                        else
                        {
                            lockedIcon = new System.Drawing.Bitmap(keyConfig.LockedImagePath);
                        }


                        //アンロック画像
                        if (keyConfig.ImageSource == ImageSourceType.Embedded)
                        {
                            //埋め込み画像
                            unlockedIcon = GetEmbeddedImage(keyConfig.UnlockedImagePath);
                        }
                        else
                        {
                            unlockedIcon = new System.Drawing.Bitmap(keyConfig.UnlockedImagePath);
                        }


                        //追加
                        theNotifyIcon.AddKeyIndicator(keyConfig.Key, lockedIcon, unlockedIcon);
                    }
                }
                catch (Exception)
                {
                    // Any failure while loading images or adding keys drops the whole entry. Its
                    // icon is disposed and cfg.NotifyIcon stays unset, which is why the dispose
                    // path tolerates null.
                    theNotifyIcon.Dispose();
                    continue;
                }

                //アイコンの説明文
                theNotifyIcon.Text = $"Keyboard Indicator\n{App.Version}";

                //コンテキストメニュー
                theNotifyIcon.ContextMenu = _contextMenu;

                //イベント
                theNotifyIcon.MouseClick += NotifyIcon_MouseClick;
                // Every icon reports key-state changes to the same handler, which compares them
                // against state shared by all icons.
                theNotifyIcon.KeyStateChanged += NotifyIcon_KeyStateChanged;

                //データに入れる
                cfg.NotifyIcon = theNotifyIcon;

                //表示する
                if (cfg.Visible)
                {
                    // Hidden entries still get a fully wired icon that is never shown.
                    cfg.NotifyIcon.Show();
                }
            }
        }


        //通知アイコンを破棄する
        private void DisposeNotifyIcons()
        {
            foreach (NotifyIconConfig cfg in _trayConfig.NotifyIconConfigList)
            {
                // Clearing the reference lets InitializeNotifyIcons rebuild from the same config,
                // as the preferences handler does.
                cfg.NotifyIcon?.Dispose();
                cfg.NotifyIcon = null;
            }
        }

        //埋め込みリソースからイメージ画像を取得する
        private System.Drawing.Bitmap GetEmbeddedImage(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
            {
                // GDI+ needs its source stream to stay open for the life of the image. This stream
                // is closed on return, so a copy that needs no stream is returned.
                return new System.Drawing.Bitmap(image);
            }
        }


        //メニューの表示文字列を設定する
        private void SetMenuString()
        {
            // Only the four action labels come from the loaded language table; the key items keep
            // fixed names. This runs at construction and again after the language changes in
            // preferences.
            _menuItemExit.Text = Lang.CurrentDisplayString.Items["trayMenu_Exit"];
            _menuItemPref.Text = Lang.CurrentDisplayString.Items["trayMenu_Preferences"];
            _menuItemHelp.Text = Lang.CurrentDisplayString.Items["trayMenu_Help"];
            _menuItemAbout.Text = Lang.CurrentDisplayString.Items["trayMenu_About"];
            _menuItemNumLock.Text = "NumLock";
            _menuItemCapsLock.Text = "CapsLock";
            _menuItemScroll.Text = "Scroll";
            _menuItemInsert.Text = "Insert";
        }


        //「キーの状態」メニューのチェック状態を設定する
        private void SetMenuKeysState(KeyFlags lockedKeys)
        {
            // Each item is checked when its bit is set. For lockedKeys 5 (NumLock 1 | Scroll 4),
            // NumLock and Scroll are checked and CapsLock and Insert are cleared.
            _menuItemNumLock.Checked = ((lockedKeys & KeyFlags.NumLock) == KeyFlags.NumLock);
            _menuItemCapsLock.Checked = ((lockedKeys & KeyFlags.CapsLock) == KeyFlags.CapsLock);
            _menuItemScroll.Checked = ((lockedKeys & KeyFlags.Scroll) == KeyFlags.Scroll);
            _menuItemInsert.Checked = ((lockedKeys & KeyFlags.Insert) == KeyFlags.Insert);
        }


        //キーのロック状態をトグルする
        private void ToggleLockableKey(KeyFlags key)
        {
            // Each case sends one press and then one release of the key, so the system flips its
            // toggle state once. Values other than the four single flags, such as None or All,
            // send nothing.
            switch (key)
            {
                case KeyFlags.NumLock:
                    User32.keybd_event((byte)Keys.NumLock, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY), 0);
                    User32.keybd_event((byte)Keys.NumLock, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY | User32.KEYEVENTF.KEYUP), 0);
                    break;
                case KeyFlags.CapsLock:
                    User32.keybd_event((byte)Keys.CapsLock, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY), 0);
                    User32.keybd_event((byte)Keys.CapsLock, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY | User32.KEYEVENTF.KEYUP), 0);
                    break;
                case KeyFlags.Scroll:
                    User32.keybd_event((byte)Keys.Scroll, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY), 0);
                    User32.keybd_event((byte)Keys.Scroll, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY | User32.KEYEVENTF.KEYUP), 0);
                    break;
                case KeyFlags.Insert:
                    User32.keybd_event((byte)Keys.Insert, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY), 0);
                    User32.keybd_event((byte)Keys.Insert, 0x45, (UInt32)(User32.KEYEVENTF.EXTENDEDKEY | User32.KEYEVENTF.KEYUP), 0);
                    break;
            }
        }

        private void MenuItemInsert_Click(object sender, EventArgs e)
        {
            ToggleLockableKey(KeyFlags.Insert);
        }

        private void MenuItemScroll_Click(object sender, EventArgs e)
        {
            ToggleLockableKey(KeyFlags.Scroll);
        }

        private void MenuItemCapsLock_Click(object sender, EventArgs e)
        {
            ToggleLockableKey(KeyFlags.CapsLock);
        }

        private void MenuItemNumLock_Click(object sender, EventArgs e)
        {
            ToggleLockableKey(KeyFlags.NumLock);
        }

        private void MenuItemExit_Click(object sender, EventArgs e)
        {
            // Shutting down the WPF application raises App's Exit handler, which disposes this
            // tray and releases the single-instance mutex.
            System.Windows.Application.Current.Shutdown();
        }

        //「設定」メニュー項目のクリックイベント
        private void MenuItemPref_Click(object sender, EventArgs e)
        {
            // Only one preferences window exists at a time; an open one is brought forward
            // instead.
            var prefWin = System.Windows.Application.Current.Windows.OfType<PreferenceWindow>().FirstOrDefault();

            //表示されていないならば
            if (prefWin == null)
            {
                //設定画面を表示する
                prefWin = new PreferenceWindow();
                // The dialog works on a copy of the layout and on the current setting values, so
                // Cancel leaves the running tray untouched.
                prefWin.DataContext = new PreferenceWindowViewModel
                {
                    TrayConfig = _trayConfig.Duplicate(),
                    IsCheckedStartupAtLogin = App.StartupAtLogin,
                    IsTooltipNotify = Settings.Default.Tooltip,
                    Locale = Settings.Default.Language,
                };
                // ShowDialog blocks until the window closes, so everything below runs afterwards.
                prefWin.ShowDialog();

                //キャンセルされたならば
                if (prefWin.DialogResult != true)
                {
                    return;
                }

                // The old icons are disposed next, while _trayConfig still refers to the layout
                // that holds them. Replacing _trayConfig first would leave those icons alive with
                // nothing left to dispose them.
                var viewModel = prefWin.DataContext as PreferenceWindowViewModel;

                //通知アイコンの設定を片付ける
                DisposeNotifyIcons();

                //設定を保存する
                if (viewModel.TrayConfig.NotifyIconConfigList.Count() == 0)
                {
                    // A layout with no icon entries is replaced by a fresh copy of the embedded
                    // defaults.
                    _trayConfig = TrayConfig.DefaultTrayConfig.Duplicate();
                }
                else
                {
                    _trayConfig = viewModel.TrayConfig;
                }
                
                //表示状態のトレイアイコンがなければ NotifyIconConfigList[0] の状態を true にしておく
                if (_trayConfig.NotifyIconConfigList.Where(c => c.Visible).FirstOrDefault() == null)
                {
                    // If no entry is visible, the first one is made visible so the tray is not
                    // left without a shown icon.
                    _trayConfig.NotifyIconConfigList[0].Visible = true;
                }

                //通知アイコンを初期化する
                InitializeNotifyIcons();

                //トレイの設定を保存する
                SaveTrayConfig();

                //スタートアップの状態を変更する
                App.StartupAtLogin = viewModel.IsCheckedStartupAtLogin;

                //ツールチップとランゲージの状態を変更する
                Settings.Default.Tooltip = viewModel.IsTooltipNotify;
                // Tooltip and Language are user-scoped settings, and they persist only once Save
                // is called.
                Settings.Default.Language = viewModel.Locale;
                Settings.Default.Save();

                //表示文字列を切り替える
                Lang.ChangeDisplayString(viewModel.Locale);
                // The language switch updates the shared display strings, and the menu labels are
                // then re-read from them. The check states of the key items are not touched here.
                SetMenuString();
            }
            else
            {
                prefWin.Activate();
            }
        }

        //「ヘルプ」メニュー項目のクリックイベント
        private void MenuItemHelp_Click(object sender, EventArgs e)
        {
            // The configured help address is passed straight to Process.Start.
            Process.Start(Settings.Default.HelpUrl);
        }


        //「バージョン情報」メニュー項目のクリックイベント
        private void MenuItemAbout_Click(object sender, EventArgs e)
        {
            // The same single-window rule applies as for preferences, but the about window is
            // shown modelessly.
            var aboutWin = System.Windows.Application.Current.Windows.OfType<AboutWindow>().FirstOrDefault();

            //表示されていないならば
            if (aboutWin == null)
            {
                //バージョン情報ウィンドウを表示する
                aboutWin = new AboutWindow();
                aboutWin.Show();
            }
            else
            {
                aboutWin.Activate();
            }
        }


        //トレイアイコンのイベントハンドラ
        //キーロックのトグル担当
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a left click toggles, and only when the icon watches exactly one key. WatchKeys
            // is then a single flag that ToggleLockableKey handles, so icons showing several keys
            // ignore clicks.
            if (e.Button == MouseButtons.Left)
            {
                var theNotifyIcon = sender as LockableKeyNotifyIcon;

                if (theNotifyIcon.WatchKeysCount == 1)
                {
                    ToggleLockableKey(theNotifyIcon.WatchKeys);
                }
            }
        }


        //トレイアイコンのイベントハンドラ
        //ロック状態の変化担当
        private void NotifyIcon_KeyStateChanged(object sender, LockableKeyEventArgs e)
        {
            // _lastLockedKeys is static and shared by every icon's events, and the lock serializes
            // comparing and updating it. Only a real change from the stored value updates the
            // menu, may show a balloon and becomes the new stored value.
            lock (this)
            {
                var theNotifyIcon = sender as LockableKeyNotifyIcon;

                //状態が変化したならば
                if (e.LockedKeys != _lastLockedKeys)
                {
                    //メニューのチェック状態を設定する 
                    //ダイアログが開いているときにメニューがクラッシュしないように
                    //メニューのアップデートはメインスレッドで行うように
                    App.Current.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {
                            SetMenuKeysState(e.LockedKeys);
                        })
                    );

                    //ツールチップ表示する、かつロック状態が変化しているならば
                    if (Settings.Default.Tooltip)
                    {
                        // Each changed key overwrites msg, so when several keys change in one
                        // event only the last one checked is shown. If NumLock and CapsLock change
                        // together, only the CapsLock line appears.
                        string msg = null;

                        if ((e.LockedKeys & KeyFlags.NumLock)
                            != (_lastLockedKeys & KeyFlags.NumLock))
                        {
                            msg = $"NumLock : {((e.LockedKeys & KeyFlags.NumLock) == KeyFlags.NumLock ? "ON" : "OFF")}";
                        }

                        if ((e.LockedKeys & KeyFlags.CapsLock)
                            != (_lastLockedKeys & KeyFlags.CapsLock))
                        {
                            msg = $"CapsLock : {((e.LockedKeys & KeyFlags.CapsLock) == KeyFlags.CapsLock ? "ON" : "OFF")}";
                        }

                        if ((e.LockedKeys & KeyFlags.Scroll)
                            != (_lastLockedKeys & KeyFlags.Scroll))
                        {
                            msg = $"Scroll : {((e.LockedKeys & KeyFlags.Scroll) == KeyFlags.Scroll ? "ON" : "OFF")}";
                        }

                        if ((e.LockedKeys & KeyFlags.Insert)
                            != (_lastLockedKeys & KeyFlags.Insert))
                        {
                            msg = $"Insert : {((e.LockedKeys & KeyFlags.Insert) == KeyFlags.Insert ? "ON" : "OFF")}";
                        }

                        //表示する
                        if (!string.IsNullOrEmpty(msg))
                        {
                            theNotifyIcon.ShowTooltips(msg);
                        }
                    }

                    //最後の状態を保存する
                    _lastLockedKeys = e.LockedKeys;
                }
            }
        }
    }
}
