/*
 * Concrete plugin applications for the tests, each fixed to the customer "Maker". The AHU one also
 * exposes protected base helpers as public methods.
 */
using System.Collections.Generic;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.Tests
{
    // Integrations as the host would load them; the abstract commands are not used by the tests.
    public class TestAhuApplication : AhuPluginApplication
    {
        public TestAhuApplication() : base("Test AHU", "log4net.config")
        {
            // Sets the customer data that NewProject hands to CreateAhuProject.
            CustomerData = new CustomerData { Customer = "Maker", ApplicationName = "TestAhu" };
        }

        /// <summary>
        /// Returning null signals that no project was inserted.
        /// </summary>
        public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData) { return null; }
        public override void CommandViewAhu(CustomerData customerData) { }
        public override bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData) { return false; }

        /// <summary>
        /// Public wrapper so tests can call the protected FindPairBySystemType directly.
        /// </summary>
        public PluginAhu FindPair(PluginAhu originalAhu, List<PluginAhu> newAhus) { return FindPairBySystemType(originalAhu, newAhus); }
        public AhuProject NewProject() { return CreateAhuProject(CustomerData); }
    }

    public class TestDeviceApplication : DevicePluginApplication
    {
        public TestDeviceApplication() : base("Test device", "log4net.config")
        {
            // DeviceTests expects this Customer value to appear as the manufacturer in queued
            // inserts.
            CustomerData = new CustomerData { Customer = "Maker", ApplicationName = "TestDevice" };
        }

        public override DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData) { return null; }
    }

    // A derived unit type that an integration hands to ConvertXmlToProject as a known type.
    public class ProductAhu : PluginAhu
    {
    }
}
