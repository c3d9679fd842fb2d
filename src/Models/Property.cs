using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public class Property
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    public class PropertyCollection : List<Property>
    {
        /// <summary>
        /// The named property's value as T, or T's default when the unit has no such property.
        /// </summary>
        public T GetPropertyValue<T>(string name)
        {
            var property = Find(p => p.Name == name);
            if (property == null)
            {
                return default(T);
            }
            return (T)System.Convert.ChangeType(property.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
