/*
 * Tests the device plugin's main paths with xUnit: reading a device project from XML, queuing
 * plugin statistics when a product is installed, and downloading each device's database file over
 * HTTP. The download test uses Serve, a throwaway loopback HTTP server that maps request paths to
 * fixed bodies, and writes into a fresh temp folder. Each test builds its own files, application
 * and project, so no state is shared between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.ViewModels;
using Xunit;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Plugins.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ConvertXmlToProjectReadsADeviceProjectFile()
        {
            var customer = new CustomerData { ApplicationName = "TestDevice" };
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<DeviceProject><Devices><PluginDevice><ProductCode>VAV-100</ProductCode>"
                + "<DatabaseFileName>vav100.db</DatabaseFileName></PluginDevice><PluginDevice><ProductCode>GRILLE</ProductCode>"
                + "</PluginDevice></Devices></DeviceProject>");

            // Only the file path and customer are supplied; the two middle arguments are null.
            var project = DeviceProject.ConvertXmlToProject(file, null, null, customer);
            File.Delete(file);

            Assert.Equal(2, project.Devices.Count);
            Assert.Equal(new[] { "VAV-100", "vav100.db" }, new[] { project.Devices[0].ProductCode, project.Devices[0].DatabaseFileName });
            // A device with no DatabaseFileName element leaves the property null rather than
            // empty.
            Assert.Null(project.Devices[1].DatabaseFileName);
            // The same customer instance passed in is set on the device, not a copy.
            Assert.Same(customer, project.Devices[1].CustomerData);
            // The file was deleted just above, so converting a missing path returns null instead
            // of throwing.
            Assert.Null(DeviceProject.ConvertXmlToProject(file, null, null, customer));
        }

        [Fact]
        public void InstallProductRecordsAnInsertOnlyWhenTheDeviceIsPlaced()
        {
            var app = new TestDeviceApplication();
            var device = new PluginDevice { ProductCode = "VAV-100" };

            Assert.True(app.InstallProduct(device));
            Assert.False(app.InstallProduct(new PluginDevice { ProductCode = "VAV-200", Id = "not placed", UpdateAction = UpdateActions.Update }));

            var insert = Assert.Single(app.DBPluginStats.InsertQueue);
            Assert.Equal(Action.ActionInsert, insert.Action);
            // Variant code takes the product code, and the manufacturer matches the Customer that
            // TestDeviceApplication sets.
            Assert.Equal(new[] { "VAV-100", "VAV-100", "Maker" }, new[] { insert.ProductCode, insert.VariantCode, insert.ManufacturerName });
            Assert.Equal(device.GetPlatformVersion(), insert.PlatformVersion);
            Assert.Empty(app.DBPluginStats.UpdateQueue);
        }

        [Fact]
        public void RunDownloadFetchesEachDevicesDatabaseFile()
        {
            // The trailing separator lets file names be appended directly, as in folder + "a.db".
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            var project = new DeviceProject();
            project.Devices.Add(new PluginDevice { DatabaseFileName = "a.db" });
            // This device has no database file, and the successful run below still yields exactly
            // two files, so it is skipped.
            project.Devices.Add(new PluginDevice());
            project.Devices.Add(new PluginDevice { DatabaseFileName = "b.db" });

            // Each of these three calls leaves one of path, URI or project unset; each returns
            // false and none writes a file.
            Assert.False(new DownLoadingAssistantForDeviceProject { DownloadPath = folder, Project = project }.RunDownload());
            // Loopback port 1 is used only as an address that serves nothing.
            Assert.False(new DownLoadingAssistantForDeviceProject { DownloadUri = "http://127.0.0.1:1/", Project = project }.RunDownload());
            Assert.False(new DownLoadingAssistantForDeviceProject { DownloadUri = "http://127.0.0.1:1/", DownloadPath = folder }.RunDownload());
            Assert.Empty(Directory.GetFiles(folder));

            var files = new Dictionary<string, string> { { "/db/a.db", "first" }, { "/db/b.db", "second" } };
            using (var server = Serve(files, out var uri))
            {
                // The URI ends in "db/", so a.db resolves to the "/db/a.db" path the server knows.
                var assistant = new DownLoadingAssistantForDeviceProject { DownloadUri = uri + "db/", DownloadPath = folder, Project = project };
                Assert.True(assistant.RunDownload());
                Assert.Equal("first", File.ReadAllText(folder + "a.db"));
                Assert.Equal("second", File.ReadAllText(folder + "b.db"));
                Assert.Equal(2, Directory.GetFiles(folder).Length);

                project.Devices.Add(new PluginDevice { DatabaseFileName = "missing.db" });
                // The server answers 404 for missing.db, and RunDownload surfaces that as a plain
                // Exception naming the file.
                var error = Assert.Throws<Exception>(() => assistant.RunDownload());
                Assert.Equal("Cannot load file: missing.db", error.Message);
            }
            Directory.Delete(folder, true);
        }

        // Serves the files by path on 127.0.0.1 until disposed; any other path answers 404.
        private static HttpListener Serve(Dictionary<string, string> files, out string uri)
        {
            // Binding port 0 lets the OS pick a free port, and the probe is stopped so
            // HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            uri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(uri);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is stopped or disposed, which ends the
                    // background loop.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    string body;
                    // Lookup uses AbsolutePath, so any query string is ignored.
                    var found = files.TryGetValue(context.Request.Url.AbsolutePath, out body);
                    var bytes = Encoding.UTF8.GetBytes(found ? body : "not found");
                    context.Response.StatusCode = found ? 200 : 404;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
