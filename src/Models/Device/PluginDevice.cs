namespace BelviLix.Plugins.Models.Device
{
    public class PluginDevice : PluginProduct
    {
        /// <summary>
        /// The device's database file, fetched from the download URI followed by this name.
        /// </summary>
        public string DatabaseFileName { get; set; }
    }
}
