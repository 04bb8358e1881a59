namespace pelretix.Tests
{
    using System.Xml.Serialization;
    using pelretix.Apps.KeyboardIndicator;

    static class Embedded
    {
        public const string TrayConfigResource = "pelretix.Apps.KeyboardIndicator.TrayConfig.xml";

        /// <summary>
        /// Reads the program's embedded TrayConfig.xml as T, as the Tray constructor does.
        /// </summary>
        public static T Read<T>()
        {
            using (var stream = typeof(TrayConfig).Assembly.GetManifestResourceStream(TrayConfigResource))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
