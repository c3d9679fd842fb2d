/*
 * Runs an example device integration from the command line. It reads a device project from an XML
 * file, installs each device in the drawing and prints whether the host took it, and downloads the
 * devices' database files into a folder. It then closes the application and prints the statistics
 * records that the installs queued. Initialize comes before any install, and the queued records
 * are copied before Close.
 */
using System;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.Example
{
    /// <summary>
    /// An integration as the host would load it.
    /// </summary>
    public class ExampleDeviceApplication : DevicePluginApplication
    {
        public ExampleDeviceApplication() : base("Example devices", "log4net.config")
        {
            // Customer and ApplicationName are the manufacturer and plug-in names that the
            // statistics records carry.
            CustomerData = new CustomerData { Customer = "Example maker", ApplicationName = "ExampleDevices" };
        }

        // The insert dialog is an integration's own WPF window; the example has none.
        public override DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData)
        {
            throw new NotSupportedException();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: BelviLix.Plugins.Example.exe <device project xml> <download uri> <download folder>");
                return 2;
            }
            var app = new ExampleDeviceApplication();
            app.Initialize();

            // With null xml the project is read from the file path, and null known types add no
            // derived types; every device gets the application's customer data.
            var project = DeviceProject.ConvertXmlToProject(args[0], null, null, app.CustomerData);
            if (project == null)
            {
                Console.Error.WriteLine("No device project: " + args[0]);
                return 1;
            }
            foreach (var device in project.Devices)
            {
                Console.WriteLine(device.ProductCode + ": " + (app.InstallProduct(device) ? "installed" : "refused"));
            }

            Directory.CreateDirectory(args[2]);
            new DownLoadingAssistantForDeviceProject { DownloadUri = args[1], DownloadPath = args[2], Project = project }.RunDownload();
            foreach (var device in project.Devices.Where(d => !string.IsNullOrEmpty(d.DatabaseFileName)))
            {
                // The path joins folder and name with no separator added: "out\" and "a.db" give
                // "out\a.db".
                Console.WriteLine("fetched: " + args[2] + device.DatabaseFileName + " (" + new FileInfo(args[2] + device.DatabaseFileName).Length + " bytes)");
            }

            // Copied first because Close sends the queued records on and empties both queues.
            var sent = app.DBPluginStats.InsertQueue.Concat(app.DBPluginStats.UpdateQueue).ToList();
            app.Close();
            foreach (var stats in sent)
            {
                Console.WriteLine("statistics sent: " + stats.Action + " " + stats.ProductCode + " to " + app.DBPluginStats.ServerFile);
            }
            return 0;
        }
    }
}
