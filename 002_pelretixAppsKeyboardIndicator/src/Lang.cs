/*
 * Holds the application's display strings as a process-wide singleton. Load must run before any
 * other member, because each one dereferences the static instance. It reads the embedded default
 * language, then every *.xml file in a Languages folder beside the entry assembly, and selects the
 * set for the empty locale. ChangeDisplayString swaps the current set and raises
 * DisplayStringChanged, whose handler list is stored on the singleton.
 */
namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.IO;
    using System.Reflection;
    using pelretix.Libs.Language;

    class Lang
    {
        private DisplayStringGroup _dsGroup;
        private DisplayString _ds;

        private static Lang _Lang;
        private Lang() { }

        public static void Load()
        {
            var group = new DisplayStringGroup("2E995669-C7C8-454F-B8C3-F9489024DE0D");
            group.LoadDisplayStringFromEmbeddedResource("pelretix.Apps.KeyboardIndicator.Languages.default.xml");
            // Only the top level of the folder is searched, and a missing Languages folder makes
            // EnumerateFiles throw, so Load fails before the singleton is assigned.
            foreach (var i in Directory.EnumerateFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Languages"), "*.xml", SearchOption.TopDirectoryOnly))
            {
                group.LoadDisplayStringFromFile(i);
            }
            // The instance is created only after every file has loaded, so a load that throws
            // leaves any earlier instance in place.
            _Lang = new Lang();
            _Lang._ds = group.GetDisplayString("");
            _Lang._dsGroup = group;
        }

        public static DisplayString CurrentDisplayString
        {
            get { return _Lang._ds; }
        }

        public static DisplayString[] DisplayStringList
        {
            get { return _Lang._dsGroup.DisplayStringList; }
        }

        public static void ChangeDisplayString(string locale)
        {
            _Lang._ds = _Lang._dsGroup.GetDisplayString(locale);
            if (_Lang._displayStringChanged != null)
            {
                // Handlers receive a null sender and null event arguments.
                _Lang._displayStringChanged(null, null);
            }
        }

        private EventHandler<EventArgs> _displayStringChanged;
        /// <summary>
        /// Subscribing before Load throws, because the handler list lives on the instance.
        /// </summary>
        public static event EventHandler<EventArgs> DisplayStringChanged
        {
            add { _Lang._displayStringChanged += value; }
            remove { _Lang._displayStringChanged -= value; }
        }
    }
}
