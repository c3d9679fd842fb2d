/*
 * Gives device plugins the same import and install flow that AhuPluginApplication gives air
 * handling units. CommandImportDevice lets the user pick a .mde package, extracts its entries into
 * the application temp folder, checking each path with GetEntryExtractionPath, and converts the
 * last .xml entry found into a DeviceProject. InstallProduct records an insert in the statistics
 * after a successful install, and subclasses implement CommandInsertDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using Microsoft.Win32;
using BelviLixPluginStatistics;


namespace BelviLix.Plugins
{ 
    public abstract class DevicePluginApplication : BasePluginApplication
    {
        public abstract DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData);

        public DevicePluginApplication(string pluginName, string loggingConfigurationFile)
            : base(pluginName, loggingConfigurationFile)
        {
        }

        public virtual DeviceProject CommandImportDevice(CustomerData customerData, List<Type> knownTypes)
        {
            DeviceProject project = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BelviLix Device File (*.mde)|*.mde";

            // Cancelling the dialog returns null rather than throwing.
            if (openFileDialog.ShowDialog() == false)
            {
                return null;
            }

            string tempPath = Utils.GetApplicationTempPath(customerData.ApplicationName);
            // This stays empty unless an .xml entry is found. With several, the last one in
            // archive order is converted.
            string xmlFilepath = string.Empty;

            foreach (var packageFile in openFileDialog.FileNames)
            {
                if (File.Exists(packageFile))
                {
                    using (ZipArchive archive = ZipFile.Open(packageFile, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // The path is checked before writing. An entry resolving outside
                            // tempPath throws InvalidDataException and stops the import.
                            string entryPath = GetEntryExtractionPath(tempPath, entry.FullName);
                            // A folder entry has an empty Name; it is created, not extracted as a file.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                Directory.CreateDirectory(entryPath);
                                continue;
                            }
                            if (entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                            {
                                xmlFilepath = entryPath;
                            }
                            // The parent folder is created first because ExtractToFile does not
                            // create missing folders.
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            entry.ExtractToFile(entryPath, true);
                        }
                    }
                }
            }

            project = DeviceProject.ConvertXmlToProject(xmlFilepath, null, knownTypes, customerData);
            // A null project, or one with no devices, becomes an exception instead of a returned
            // empty project.
            if (project == null || project.Devices == null || project.Devices.Count == 0)
            {
                throw new Exception("Selected file didn't contain any device.");
            }
            return project;
        }

        /// <summary>
        /// Uses the same containment rule as the AHU import. The base path gets a trailing
        /// separator, and the resolved entry path must start with it, so "..\x.xml" under
        /// C:\Temp\App resolves to C:\Temp\x.xml and is refused.
        /// </summary>
        private static string GetEntryExtractionPath(string basePath, string entryName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, entryName));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Archive entry is outside of the extraction folder: " + entryName);
            }
            return fullPath;
        }

        public bool InstallProduct(PluginDevice product)
        {
            var success = product.Install();
            if (success)
            {
                // Unlike the AHU version, which chooses by UpdateAction, a successful device
                // install is recorded as an insert in every case, with the product code used as
                // both code and variant code.
                AddStatistics(BelviLixPluginStatistics.Action.ActionInsert,
                                product.ProductCode,
                                product.ProductCode,
                                product.GetPlatform(),
                                product.GetPlatformVersion());
            }
            return success;
        }
    }
}
