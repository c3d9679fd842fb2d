using System;
using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Device
{
    public class DeviceProject
    {
        public List<PluginDevice> Devices { get; set; } = new List<PluginDevice>();

        /// <summary>
        /// Reads the project from the XML of a .mde package, as AhuProject.ConvertXmlToProject does.
        /// </summary>
        public static DeviceProject ConvertXmlToProject(string xmlFilePath, string xml, List<Type> knownTypes, CustomerData customerData)
        {
            var project = Utils.ReadProject<DeviceProject>(xmlFilePath, xml, knownTypes);
            if (project != null)
            {
                project.Devices.ForEach(device => { device.CustomerData = customerData; });
            }
            return project;
        }
    }
}
