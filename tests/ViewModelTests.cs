/*
 * Exercises the preference and picker view models against fresh copies of the embedded defaults.
 * The tests cover adding and deleting indicators while keeping the preference list aligned with
 * the config, restoring defaults as an independent copy, disabling a key, and enabling the
 * picker's OK only once both images are chosen.
 */
namespace pelretix.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using pelretix.Apps.KeyboardIndicator;
    using Xunit;

    /// <summary>
    /// The view models read TrayConfig's static defaults, which Tray fills from the embedded
    /// TrayConfig.xml; the tests of this class run one after another.
    /// </summary>
    public class ViewModelTests
    {
        public ViewModelTests()
        {
            // xUnit builds a new instance for each test, so these statics are reloaded before
            // every test and a mutation in one test cannot leak into the next.
            TrayConfig.DefaultTrayConfig = Embedded.Read<TrayConfig>();
            TrayConfig.EmbeddedImageConfig = Embedded.Read<EmbeddedImageConfig>();
        }

        [Fact]
        public void PreferenceListMirrorsTheConfigThroughAddAndDelete()
        {
            var config = TrayConfig.DefaultTrayConfig.Duplicate();
            var viewModel = new PreferenceWindowViewModel { TrayConfig = config };
            // Each preference wraps the very NotifyIconConfig object from the config, in the same
            // order.
            Assert.Equal(config.NotifyIconConfigList, viewModel.NotifyIconPreferenceList.Select(p => p.NotifyIconConfig));

            viewModel.AddIndicatorCommand.Execute(null);
            var added = config.NotifyIconConfigList.Last();
            // The four defaults plus the new one; it starts hidden with no keys.
            Assert.Equal(5, config.NotifyIconConfigList.Count);
            Assert.False(added.Visible);
            Assert.Empty(added.LockableKeyConfigList);

            var first = config.NotifyIconConfigList[0];
            // The delete runs through the preference's own command, yet the config list and the
            // preference list both change and stay aligned.
            viewModel.NotifyIconPreferenceList[0].DeleteIndicatorCommand.Execute(null);
            Assert.DoesNotContain(first, config.NotifyIconConfigList);
            Assert.Equal(config.NotifyIconConfigList, viewModel.NotifyIconPreferenceList.Select(p => p.NotifyIconConfig));
        }

        [Fact]
        public void SetDefaultPutsACopyOfTheDefaultsInPlace()
        {
            // Starting from an empty list lets the checks tell that the defaults were put in
            // place.
            var viewModel = new PreferenceWindowViewModel { TrayConfig = new TrayConfig { NotifyIconConfigList = new List<NotifyIconConfig>() } };

            viewModel.SetDefaultCommand.Execute(null);
            // Changing the copy proves it is not the same object as DefaultTrayConfig.
            viewModel.TrayConfig.NotifyIconConfigList[0].Visible = false;

            Assert.NotSame(TrayConfig.DefaultTrayConfig, viewModel.TrayConfig);
            Assert.True(TrayConfig.DefaultTrayConfig.NotifyIconConfigList[0].Visible);
            Assert.Equal(viewModel.TrayConfig.NotifyIconConfigList, viewModel.NotifyIconPreferenceList.Select(p => p.NotifyIconConfig));
        }

        [Fact]
        public void DisablingAKeyRemovesItsEntryAndRaisesItsProperties()
        {
            // Index 2 is the Scroll indicator in the default order NumLock, CapsLock, Scroll,
            // Insert.
            var config = TrayConfig.DefaultTrayConfig.Duplicate().NotifyIconConfigList[2];
            var preference = new NotifyIconPreference { NotifyIconConfig = config };
            var raised = new List<string>();
            preference.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            // The command parameter is the key's name; CanExecute is false for a key this
            // indicator does not hold.
            Assert.False(preference.KeyMenuDisableCommand.CanExecute("NumLock"));
            Assert.True(preference.KeyMenuDisableCommand.CanExecute("Scroll"));

            preference.KeyMenuDisableCommand.Execute("Scroll");

            Assert.Empty(config.LockableKeyConfigList);
            // The order matters: both Scroll colour properties are raised before the two bitmap
            // sources.
            Assert.Equal(new[] { "ScrollBackground", "ScrollForeground", "LockedBitmapSource", "UnlockedBitmapSource" }, raised);
            Assert.False(preference.KeyMenuDisableCommand.CanExecute("Scroll"));
        }

        [Fact]
        public void PickerListsSeparateItemsAndNeedsBothImagesForOK()
        {
            var viewModel = new EmbeddedImagePickerViewModel();
            var sources = TrayConfig.EmbeddedImageConfig.EmbeddedImageSourceList;
            Assert.Equal(sources, viewModel.EmbeddedLockedImageItemList.Select(i => i.EmbeddedImageSource));
            Assert.Equal(sources, viewModel.EmbeddedUnlockedImageItemList.Select(i => i.EmbeddedImageSource));
            // Each list holds its own item objects, so selecting in one list does not mark the
            // other.
            Assert.NotSame(viewModel.EmbeddedLockedImageItemList[0], viewModel.EmbeddedUnlockedImageItemList[0]);

            // OK stays disabled until both a locked and an unlocked image are selected.
            Assert.False(viewModel.OKCommand.CanExecute(null));
            viewModel.SelectedEmbeddedLockedImageItem = viewModel.EmbeddedLockedImageItemList[0];
            Assert.False(viewModel.OKCommand.CanExecute(null));
            viewModel.SelectedEmbeddedUnlockedImageItem = viewModel.EmbeddedUnlockedImageItemList[0];
            Assert.True(viewModel.OKCommand.CanExecute(null));
        }
    }
}
