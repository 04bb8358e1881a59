/*
 * Starts and stops the tray app and exposes its version and login-startup switch. On startup it
 * takes a named system mutex without waiting. If another process holds that mutex, this instance
 * shuts down at once. Otherwise it loads the language strings, applies the saved language, builds
 * the Tray and calls Do to show the icons. On exit it disposes the tray and releases the mutex.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using pelretix.Apps.KeyboardIndicator.Properties;
using System.Threading;
using Microsoft.Win32;

namespace pelretix.Apps.KeyboardIndicator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// バージョン文字列
        /// </summary>
        public static string Version
        {
            get
            {
                return "3.0.0";
            }
        }

        /// <summary>
        /// ログイン時に自動実行するかどうか
        /// </summary>
        public static bool StartupAtLogin
        {
            get
            {
                try
                {
                    using (var regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false))
                    {
                        // Looks for the app's value among the current user's Run entries. If the
                        // key cannot be opened, regKey is null and the exception that follows is
                        // reported as false, the same as any other failure.
                        return regKey
                            .GetValueNames()
                            .Where(v => v == "Lanvotro Keyboard Indicator")
                            .FirstOrDefault() != null;
                    }
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (value == true) //ONにする場合
                    {
                        // Stores the full path of the running executable as the command that runs
                        // at login.
                        regKey.SetValue("Lanvotro Keyboard Indicator", System.Windows.Forms.Application.ExecutablePath, RegistryValueKind.String);
                    }
                    else //OFFにする場合
                    {
                        // Passing false for throwOnMissingValue makes switching off a no-op when
                        // the value is already absent.
                        regKey.DeleteValue("Lanvotro Keyboard Indicator",false);
                    }
                }
            }
        }

        /// <summary>
        /// トレイアイコン
        /// </summary>
        private Tray _tray;


        /// <summary>
        /// 多重起動防止のためのミューテックス
        /// </summary>
        private Mutex _mutex;


        //アプリケーション開始
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                //多重起動防止用ミューテックスを生成する
                _mutex = new Mutex(false, "09467537-76B4-46EB-8DBE-862EDF92361D");

                //ミューテックスを獲得できなかった場合は終了
                if (_mutex.WaitOne(0, false) == false)
                {
                    // WaitOne(0) tests the mutex without blocking, so false means another instance
                    // owns it. The field is cleared so that the Exit handler, raised by this
                    // Shutdown, does not release a mutex this process never acquired.
                    _mutex.Dispose();
                    _mutex = null;
                    this.Shutdown();
                    return;
                }

                //初期化する
                Initialize();
            }
            catch
            {
                //終了
                this.Shutdown();
            }
        }


        //アプリケーション終了
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //トレイアイコンの後片付け
            if (_tray != null)
            {
                _tray.Dispose();
                _tray = null;
            }


            //ミューテックスの後片付け
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex = null;
            }
        }


        //初期化
        private void Initialize()
        {
            //多国語リソースの読み込み
            Lang.Load();

            //表示言語を切り替える
            Lang.ChangeDisplayString(Settings.Default.Language);

            //トレイアイコンの初期化
            _tray = new Tray();
            // Lang is loaded before the Tray is built because the Tray's constructor reads menu
            // labels from it. Icons appear only once Do runs.
            _tray.Do();
        }
    }
}
