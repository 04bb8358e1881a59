/*
 * Checks DisplayStringGroup against the program's real language files, loaded the way the program
 * loads them. The tests check that the group lists en-US then ja-JP, that it falls back to the
 * first entry for an empty or unknown locale, that it ignores a file with another group id, and
 * that every locale has non-empty text for each key in a fixed list. Each test builds its own
 * group, so the tests share no state.
 */
namespace pelretix.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using pelretix.Apps.KeyboardIndicator;
    using pelretix.Libs.Language;
    using Xunit;

    public class LanguageTests
    {
        /// <summary>
        /// This must equal the groupId attribute of the language files, because Add drops any root
        /// whose attribute differs; a mismatch would leave the group empty.
        /// </summary>
        private const string GroupId = "2E995669-C7C8-454F-B8C3-F9489024DE0D";

        /// <summary>
        /// Loads the group as Lang.Load does: the embedded default, then each *.xml in the
        /// Languages folder beside the built exe.
        /// </summary>
        private static DisplayStringGroup LoadAsLangDoes()
        {
            var group = new DisplayStringGroup(GroupId);
            // The embedded file is read before the folder, so it becomes list[0], the entry
            // GetDisplayString falls back to.
            group.LoadDisplayStringFromEmbeddedResource("pelretix.Apps.KeyboardIndicator.Languages.default.xml");
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
            foreach (var file in Directory.EnumerateFiles(folder, "*.xml", SearchOption.TopDirectoryOnly))
            {
                group.LoadDisplayStringFromFile(file);
            }
            return group;
        }

        [Fact]
        public void ListsBothLocalesAndFallsBackToTheDefault()
        {
            var group = LoadAsLangDoes();
            var list = group.DisplayStringList;

            // The expected order is the load order: the embedded default first, then the file
            // found in the Languages folder.
            Assert.Equal(new[] { "en-US", "ja-JP" }, list.Select(i => i.Locale));
            Assert.Equal(new[] { "English", "日本語" }, list.Select(i => i.Name));
            Assert.Same(list[1], group.GetDisplayString("ja-JP"));
            Assert.Same(list[0], group.GetDisplayString("en-US"));
            // Neither "" nor "fr-FR" matches any Locale, so the first FirstOrDefault gives null
            // and the ?? branch returns list[0].
            Assert.Same(list[0], group.GetDisplayString(""));
            Assert.Same(list[0], group.GetDisplayString("fr-FR"));
        }

        [Fact]
        public void SkipsAFileOfAnotherGroup()
        {
            var file = Path.GetTempFileName();
            // The groupId "another" differs from GroupId, so Add skips this root even though the
            // XML is well formed.
            File.WriteAllText(file, "<DisplayString groupId=\"another\" locale=\"de-DE\" name=\"Deutsch\"><Item key=\"OK\">OK</Item></DisplayString>");
            var group = LoadAsLangDoes();

            group.LoadDisplayStringFromFile(file);

            Assert.DoesNotContain("de-DE", group.DisplayStringList.Select(i => i.Locale));
            File.Delete(file);
        }

        [Fact]
        public void EveryLanguageHoldsEveryKeyTheProgramReads()
        {
            var keys = new[]
            {
                "trayMenu_Exit", "trayMenu_Preferences", "trayMenu_Help", "trayMenu_About", "pref_Title",
                "pref_TabGeneral", "pref_TabIndicators", "pref_Tooltip", "pref_CheckTooltipNotify", "pref_Startup",
                "pref_CheckStartAtLogon", "pref_Language", "pref_ButtonAddIndicator", "pref_ButtonSetDefault", "OK",
                "Cancel", "pref_KeyMenuDisableCommand", "pref_KeyMenuEnableSelectFile",
                "pref_KeyMenuEnableSelectEmbedded", "pref_KeyMenuOpenImageFileTitleLocked",
                "pref_KeyMenuOpenImageFileTitleUnlocked", "pref_KeyMenuOpenImageFileFilter",
                "pref_EmbeddedPickerTitle", "pref_SelectLockedImage", "pref_SelectUnlockedImage",
            };

            foreach (var displayString in LoadAsLangDoes().DisplayStringList)
            {
                // A key that is missing or maps to "" fails with a message naming both the locale
                // and the key.
                Assert.All(keys, key => Assert.True(displayString.Items.TryGetValue(key, out var text) && text != "", displayString.Locale + ": " + key));
            }
        }
    }
}
