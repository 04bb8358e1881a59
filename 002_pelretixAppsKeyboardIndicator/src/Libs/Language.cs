namespace pelretix.Libs.Language
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    /// <summary>
    /// The display strings of one locale, read from a language file of this form:
    /// &lt;DisplayString groupId="..." locale="en-US" name="English"&gt;&lt;Item key="..."&gt;text&lt;/Item&gt;...&lt;/DisplayString&gt;
    /// </summary>
    public class DisplayString
    {
        public string Name { get; private set; }

        public string Locale { get; private set; }

        public Dictionary<string, string> Items { get; private set; }

        internal DisplayString(XElement root)
        {
            this.Name = (string)root.Attribute("name");
            this.Locale = (string)root.Attribute("locale");
            this.Items = root.Elements("Item").ToDictionary(i => (string)i.Attribute("key"), i => i.Value);
        }
    }

    /// <summary>
    /// The display strings of one program, one entry per locale. Only files carrying this group's
    /// id are added; the first entry loaded is the default.
    /// </summary>
    public class DisplayStringGroup
    {
        private readonly string _groupId;
        private readonly List<DisplayString> _displayStrings = new List<DisplayString>();

        public DisplayStringGroup(string groupId)
        {
            this._groupId = groupId;
        }

        public DisplayString[] DisplayStringList
        {
            get { return this._displayStrings.ToArray(); }
        }

        /// <summary>
        /// Reads a language file embedded in the program's assembly.
        /// </summary>
        public void LoadDisplayStringFromEmbeddedResource(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                this.Add(XDocument.Load(stream).Root);
            }
        }

        public void LoadDisplayStringFromFile(string path)
        {
            this.Add(XDocument.Load(path).Root);
        }

        /// <summary>
        /// Gives the entry of the locale, or the default one for "" and for a locale nothing loaded.
        /// </summary>
        public DisplayString GetDisplayString(string locale)
        {
            return this._displayStrings.FirstOrDefault(i => i.Locale == locale) ?? this._displayStrings.FirstOrDefault();
        }

        private void Add(XElement root)
        {
            if ((string)root.Attribute("groupId") == this._groupId)
            {
                this._displayStrings.Add(new DisplayString(root));
            }
        }
    }
}
