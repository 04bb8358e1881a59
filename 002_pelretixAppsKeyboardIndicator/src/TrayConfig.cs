/*
 * Defines the XML-serialized tray layout. A TrayConfig holds NotifyIconConfig entries, and each
 * entry holds LockableKeyConfig items naming a key flag, an image source and locked and unlocked
 * image paths. Duplicate at each level builds new lists of new objects, so a copy can be edited
 * without touching its source. Static properties hold the defaults parsed from the embedded
 * resource. CurrentLockedKeys reads the live keyboard toggle state into a KeyFlags bit set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace pelretix.Apps.KeyboardIndicator
{
    /// <summary>
    /// 画像のファイル読み込み元タイプ
    /// </summary>
    public enum ImageSourceType
    {
        Embedded,         //アプリケーションに埋め込まれたイメージ画像を使用する
        File,  //ファイルからイメージ画像を読み込む
    }


    /// <summary>
    /// キーのフラグ
    /// </summary>
    public enum KeyFlags : uint
    {
        /// <summary>
        /// Each key has its own bit so keys combine with |. All is 15, with every key bit set.
        /// </summary>
        None = 0,
        NumLock = 1,
        CapsLock = 2,
        Scroll = 4,
        Insert = 8,
        All = 15,
    }


    /// <summary>
    /// トレイ設定
    /// </summary>
    [XmlRoot("mu.Apps.KeyboardIndicator")]
    public class TrayConfig
    {

        /// <summary>
        /// バージョン
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }


        /// <summary>
        /// 通知アイコンの設定
        /// </summary>
        [XmlArray("NotifyIcons")]
        [XmlArrayItem("NotifyIcon")]
        public List<NotifyIconConfig> NotifyIconConfigList { get; set; }


        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製したトレイ設定</returns>
        public TrayConfig Duplicate()
        {
            // Each icon entry is copied through its own Duplicate. The copy's live NotifyIcon is
            // left unset, so rebuilding from a copy never disposes or reuses the original's icons.
            var ret = new TrayConfig()
            {
                Version = Version,
                NotifyIconConfigList = new List<NotifyIconConfig>(),
            };
            ret.NotifyIconConfigList.AddRange(NotifyIconConfigList.Select(c => c.Duplicate()));

            return ret;
        }

        public static TrayConfig DefaultTrayConfig { get; set; }
        /// <summary>
        /// TrayConfig and EmbeddedImageConfig share the same root element name, so one embedded XML
        /// file can be deserialized into both of these.
        /// </summary>
        public static EmbeddedImageConfig EmbeddedImageConfig { get; set; }
    }


    /// <summary>
    /// 通知アイコンの設定
    /// </summary>
    [Serializable]
    public class NotifyIconConfig
    {
        /// <summary>
        /// 名前
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }


        /// <summary>
        /// 表示するかどうか
        /// </summary>
        [XmlAttribute("visible")]
        public bool Visible { get; set; }


        /// <summary>
        /// ロック可能なキー設定のリスト
        /// </summary>
        [XmlArray("LockableKeys")]
        [XmlArrayItem("LockableKey")]
        public List<LockableKeyConfig> LockableKeyConfigList { get; set; }


        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製した通知アイコン設定</returns>
        public NotifyIconConfig Duplicate()
        {
            var ret = new NotifyIconConfig()
            {
                Name = Name,
                Visible = Visible,
                LockableKeyConfigList = new List<LockableKeyConfig>(),
            };

            ret.LockableKeyConfigList.AddRange(LockableKeyConfigList.Select(c => c.Duplicate()));

            return ret;
        }


        /// <summary>
        /// 通知アイコンのインスタンスそのもの
        /// </summary>
        public LockableKeyNotifyIcon NotifyIcon { get; set; }
    }


    /// <summary>
    /// ロック可能なキー設定
    /// </summary>
    [Serializable]
    public class LockableKeyConfig
    {
        /// <summary>
        /// キー
        /// </summary>
        [XmlAttribute("key")]
        public KeyFlags Key { get; set; }


        /// <summary>
        /// イメージ画像の読み込み元
        /// </summary>
        [XmlAttribute("imageSource")]
        public ImageSourceType ImageSource { get; set; }


        /// <summary>
        /// ロック時のアイコンのパス
        /// </summary>
        [XmlAttribute("lockedImage")]
        public string LockedImagePath { get; set; }


        /// <summary>
        /// アンロック時のアイコンのパス
        /// </summary>
        [XmlAttribute("unlockedImage")]
        public string UnlockedImagePath { get; set; }


        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製したロック可能なキー設定</returns>
        public LockableKeyConfig Duplicate()
        {
            // All four members are strings or enums, so this copy shares nothing mutable with the
            // original.
            return new LockableKeyConfig
            {
                Key = Key,
                ImageSource = ImageSource,
                LockedImagePath = LockedImagePath,
                UnlockedImagePath = UnlockedImagePath,
            };
        }


        /// <summary>
        /// 現在のロック中キーを取得
        /// </summary>
        /// <returns>現在のロック中キー</returns>
        public static KeyFlags CurrentLockedKeys
        {
            get
            {
                KeyFlags keys = KeyFlags.None;

                // Each toggled key adds its bit. With CapsLock and NumLock on, the result is 2 | 1
                // = 3.
                if (Control.IsKeyLocked(Keys.Capital)) keys |= KeyFlags.CapsLock;
                if (Control.IsKeyLocked(Keys.Insert)) keys |= KeyFlags.Insert;
                if (Control.IsKeyLocked(Keys.NumLock)) keys |= KeyFlags.NumLock;
                if (Control.IsKeyLocked(Keys.Scroll)) keys |= KeyFlags.Scroll;

                return keys;
            }
        }
    }


    /// <summary>
    /// 埋め込む用のイメージ画像
    /// </summary>
    [XmlRoot("mu.Apps.KeyboardIndicator")]
    public class EmbeddedImageConfig
    {
        /// <summary>
        /// 埋め込むキーのイメージ画像リスト
        /// </summary>
        [XmlArray("EmbeddedImages")]
        [XmlArrayItem("EmbeddedImage")]
        public List<EmbeddedImageSource> EmbeddedImageSourceList { get; set; }
    }


    /// <summary>
    /// 埋め込むキーのイメージ画像
    /// </summary>
    [Serializable]
    public class EmbeddedImageSource
    {
        /// <summary>
        /// 名前
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }


        /// <summary>
        /// ロック時のアイコンのパス
        /// </summary>
        [XmlAttribute("lockedImage")]
        public string LockedImage { get; set; }


        /// <summary>
        /// アンロック時のアイコンのパス
        /// </summary>
        [XmlAttribute("unlockedImage")]
        public string UnlockedImage { get; set; }
    }
}
