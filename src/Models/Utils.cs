using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public static class Utils
    {
        /// <summary>
        /// The application's own temp folder, created when missing.
        /// </summary>
        public static string GetApplicationTempPath(string applicationName)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), applicationName)).FullName;
        }

        /// <summary>
        /// True when the two values differ by no more than the tolerance.
        /// </summary>
        public static bool IsApproximatelyEqualTo(this double value, double other, double tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        /// <summary>
        /// Reads the project from the xml text, or from the file when the text is null; null when
        /// there is neither. The known types are the caller's own derived types.
        /// </summary>
        internal static T ReadProject<T>(string xmlFilePath, string xml, List<Type> knownTypes) where T : class
        {
            if (xml == null)
            {
                if (string.IsNullOrEmpty(xmlFilePath) || !File.Exists(xmlFilePath))
                {
                    return null;
                }
                xml = File.ReadAllText(xmlFilePath);
            }
            var serializer = new XmlSerializer(typeof(T), knownTypes == null ? new Type[0] : knownTypes.ToArray());
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
