using System.Xml.Serialization;
using Progman;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// What AHUs and devices share: the product, its id in the drawing and how installing it changes
    /// the drawing.
    /// </summary>
    public abstract class PluginProduct
    {
        public string Id { get; set; }
        public string ProductCode { get; set; }
        public UpdateActions UpdateAction { get; set; }

        [XmlIgnore]
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// Carries out UpdateAction in the drawing; true when the host took it.
        /// </summary>
        public bool Install()
        {
            switch (UpdateAction)
            {
                case UpdateActions.Insert:
                    Id = Drawing.Insert(this);
                    return true;
                case UpdateActions.Update:
                    return Drawing.Update(Id, this);
                case UpdateActions.Replace:
                    var id = Drawing.Replace(Id, this);
                    if (id == null)
                    {
                        return false;
                    }
                    Id = id;
                    return true;
                case UpdateActions.Remove:
                    return Drawing.Remove(Id);
                default:
                    return false;
            }
        }

        public string GetPlatform()
        {
            return Drawing.HostName;
        }

        public string GetPlatformVersion()
        {
            return Drawing.HostVersion;
        }
    }
}
