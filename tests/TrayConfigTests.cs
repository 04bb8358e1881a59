/*
 * Checks the embedded TrayConfig.xml defaults and the XML round trip of TrayConfig. The first test
 * checks the four default indicators and that each embedded image they or the picker name loads as
 * a 16x16 bitmap. The second shows Duplicate copies every level of the tree. The third shows
 * hidden indicators and multi-key lists survive XmlSerializer.
 */
namespace pelretix.Tests
{
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using pelretix.Apps.KeyboardIndicator;
    using Xunit;

    public class TrayConfigTests
    {
        [Fact]
        public void DefaultsHoldOneVisibleOneKeyIndicatorPerKeyAndEmbeddedImages()
        {
            var config = Embedded.Read<TrayConfig>();
            var images = Embedded.Read<EmbeddedImageConfig>().EmbeddedImageSourceList;

            Assert.Equal(new[] { KeyFlags.NumLock, KeyFlags.CapsLock, KeyFlags.Scroll, KeyFlags.Insert },
                config.NotifyIconConfigList.Select(c => c.LockableKeyConfigList.Single().Key).ToArray());
            Assert.All(config.NotifyIconConfigList, c => Assert.True(c.Visible));
            Assert.All(config.NotifyIconConfigList, c => Assert.Equal(ImageSourceType.Embedded, c.LockableKeyConfigList[0].ImageSource));
            Assert.NotEmpty(images);

            // Resource names come from both the picker list and the default key configs; Distinct
            // checks each shared image only once.
            var names = images.SelectMany(i => new[] { i.LockedImage, i.UnlockedImage })
                .Concat(config.NotifyIconConfigList.SelectMany(c => c.LockableKeyConfigList).SelectMany(k => new[] { k.LockedImagePath, k.UnlockedImagePath }));
            foreach (var name in names.Distinct())
            {
                using (var stream = typeof(TrayConfig).Assembly.GetManifestResourceStream(name))
                using (var bitmap = new Bitmap(stream))
                {
                    Assert.Equal(new Size(16, 16), bitmap.Size);
                }
            }
        }

        [Fact]
        public void DuplicateIsDeep()
        {
            var original = Embedded.Read<TrayConfig>();
            var copy = original.Duplicate();

            // Each mutation targets a different level: a NotifyIconConfig field, a
            // LockableKeyConfig field, an inner list and the outer list. The matching assertion
            // below would fail if Duplicate shared that object.
            copy.NotifyIconConfigList[0].Visible = false;
            copy.NotifyIconConfigList[0].LockableKeyConfigList[0].LockedImagePath = "other.png";
            copy.NotifyIconConfigList[1].LockableKeyConfigList.Clear();
            copy.NotifyIconConfigList.RemoveAt(2);

            Assert.True(original.NotifyIconConfigList[0].Visible);
            Assert.Equal("pelretix.Apps.KeyboardIndicator.Images.Locked.png", original.NotifyIconConfigList[0].LockableKeyConfigList[0].LockedImagePath);
            Assert.Single(original.NotifyIconConfigList[1].LockableKeyConfigList);
            Assert.Equal(4, original.NotifyIconConfigList.Count);
        }

        [Fact]
        public void SavedConfigReadsBackWithItsIndicatorsAndKeys()
        {
            var config = Embedded.Read<TrayConfig>();
            // Index 3 is the Insert indicator, so after the Add it holds two keys, Insert then
            // CapsLock. This covers a hidden indicator and a list longer than one.
            config.NotifyIconConfigList[3].Visible = false;
            config.NotifyIconConfigList[3].LockableKeyConfigList.Add(new LockableKeyConfig
            {
                Key = KeyFlags.CapsLock,
                ImageSource = ImageSourceType.File,
                LockedImagePath = "locked.png",
                UnlockedImagePath = "unlocked.png",
            });
            var serializer = new XmlSerializer(typeof(TrayConfig));
            var stream = new MemoryStream();

            serializer.Serialize(stream, config);
            // The stream must be rewound after writing, or Deserialize would start at its end.
            stream.Position = 0;
            var read = (TrayConfig)serializer.Deserialize(stream);

            Assert.Equal(config.NotifyIconConfigList.Select(c => c.Visible), read.NotifyIconConfigList.Select(c => c.Visible));
            var keys = read.NotifyIconConfigList[3].LockableKeyConfigList;
            Assert.Equal(new[] { KeyFlags.Insert, KeyFlags.CapsLock }, keys.Select(k => k.Key).ToArray());
            Assert.Equal(ImageSourceType.File, keys[1].ImageSource);
            Assert.Equal("unlocked.png", keys[1].UnlockedImagePath);
        }
    }
}
