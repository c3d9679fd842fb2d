using System;
using System.Collections.Generic;

namespace BelviLix.Plugins.Models.AHU
{
    public class AhuProject
    {
        public List<PluginAhu> Ahus { get; set; } = new List<PluginAhu>();

        /// <summary>
        /// Reads the project from the XML of a .mah package: from the xml text, or from the file when
        /// the text is null. Every unit and component gets the customer data. Null when there is
        /// nothing to read.
        /// </summary>
        public static AhuProject ConvertXmlToProject(string xmlFilePath, string xml, List<Type> knownTypes, CustomerData customerData)
        {
            var project = Utils.ReadProject<AhuProject>(xmlFilePath, xml, knownTypes);
            if (project != null)
            {
                foreach (var ahu in project.Ahus)
                {
                    ahu.CustomerData = customerData;
                    ahu.Childs.ForEach(child => { child.CustomerData = customerData; });
                }
            }
            return project;
        }
    }
}
