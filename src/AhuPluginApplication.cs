/*
 * Adds the air handling unit (AHU) commands to the shared plugin base: importing a zipped .mah
 * package, checking airflows and updating units that were inserted earlier. Import extracts every
 * archive entry into the application temp folder, keeps the path of the last .xml entry and
 * converts that file into an AhuProject. Updates compare the original project (projectIn) with the
 * new one (projectOut). CommandUpdateAhuPost rejects projects whose unit counts differ and passes
 * two-unit projects to CommandUpdateAhuPostTwoUnits. Each pair is then either updated in place,
 * when Compare matches, or prepared for replacement and handed to the subclass's OpenUpdateDialog.
 * Subclasses supply the dialogs and MapComponentsToAhu, and statistics are recorded through the
 * base class according to each product's UpdateAction.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Microsoft.Win32;
using BelviLixPluginStatistics;

namespace BelviLix.Plugins
{ 
    public abstract class AhuPluginApplication : BasePluginApplication
    {
        #region Abstract public methods

        /// <summary>
        /// Command BelviLix Plugins AHU Dialog to insert AHU
        /// </summary>
        public abstract AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData);

        /// <summary>
        /// Command BelviLix Plugins AHU Dialog to view AHU 
        /// </summary>
        public abstract void CommandViewAhu(CustomerData customerData);

        /// <summary>
        /// Open update dialog. The Dialog is special for every integration and that's why it's generated here
        /// </summary>
        /// <param name="originalAhus"></param>
        /// <param name="projectOut"></param>
        /// <returns></returns>
        public abstract bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, BelviLix.Plugins.Models.CustomerData customerData);

        #endregion

        public AhuPluginApplication(string pluginName, string loggingConfigurationFile) :
            base(pluginName, loggingConfigurationFile)
        {
        }

        #region Public methods

        /// <summary>
        /// Read AHU from import file.
        /// </summary>
        /// <returns></returns>
        public virtual AhuProject CommandImportAhu(CustomerData customerData, List<Type> knownTypes)
        {
            AhuProject project = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BelviLix Ahu File (*.mah)|*.mah";

            // Cancelling the dialog ends the import with null, so a caller has to treat null as
            // "nothing chosen" rather than as a failed import.
            if (openFileDialog.ShowDialog() == false)
            {
                return null;
            }

            // Every entry is extracted under this folder with overwrite enabled, so files left by
            // an earlier import that have the same relative names are replaced.
            string tempPath = Utils.GetApplicationTempPath(customerData.ApplicationName);
            // This stays empty unless an .xml entry is found. When there are several, the last one
            // in archive order across all selected files is the one converted.
            string xmlFilepath = string.Empty;

            foreach (var packageFile in openFileDialog.FileNames)
            {
                if (File.Exists(packageFile))
                {
                    using (ZipArchive archive = ZipFile.Open(packageFile, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // The path is resolved and checked before anything is written. An
                            // entry that would land outside tempPath throws and stops the import
                            // at that entry.
                            string entryPath = GetEntryExtractionPath(tempPath, entry.FullName);
                            // A folder entry has an empty Name; it is created, not extracted as a file.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                Directory.CreateDirectory(entryPath);
                                continue;
                            }
                            // The comparison ignores case, so an entry named "Project.XML" is also
                            // taken as the project file.
                            if (entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                            {
                                xmlFilepath = entryPath;
                            }
                            // ExtractToFile does not create missing folders, and an archive may
                            // list a file without a separate folder entry, so the parent folder is
                            // created here first.
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            entry.ExtractToFile(entryPath, true);
                        }
                    }
                }
            }

            // Conversion runs once, after all selected files have been extracted. A null result,
            // or one with no units, becomes an exception rather than an empty project being
            // returned.
            project = AhuProject.ConvertXmlToProject(xmlFilepath, null, knownTypes, customerData);
            if (project == null || project.Ahus == null || project.Ahus.Count == 0)
            {
                throw new Exception("Selected file didn't contain any air handling unit.");
            }
            return project;
        }

        /// <summary>
        /// Resolves where an archive entry will be written and refuses any entry whose resolved
        /// path is not inside basePath. An empty basePath falls back to the current directory. For
        /// example, with basePath C:\Temp\App the entry "data\p.xml" resolves to
        /// C:\Temp\App\data\p.xml and is accepted, while "..\p.xml" resolves to C:\Temp\p.xml and
        /// throws InvalidDataException.
        /// </summary>
        private static string GetEntryExtractionPath(string basePath, string entryName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, entryName));
            // Path.GetFullPath has already collapsed any ".." segments, so this prefix test sees
            // where the file will really go. Case is ignored to match Windows paths.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Archive entry is outside of the extraction folder: " + entryName);
            }
            return fullPath;
        }

        /// <summary>
        /// Statistics are recorded only when Install reports success. UpdateStatistics then chooses
        /// insert, replace, delete or update from the product's UpdateAction.
        /// </summary>
        public bool InstallProduct(PluginAhu product)
        {
            var success = product.Install();
            if (success)
            {
                UpdateStatistics(product);
            }
            return success;
        }

        /// <summary>
        /// Update previously inserted AHU with new data.
        /// </summary>
        /// <param name="projectIn"></param>
        /// <param name="projectOut"></param>
        public void CommandUpdateAhuPostTwoUnits(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            // Every child unit in both projects is marked Update before any comparison, so each of
            // the paths below starts from that action for the children.
            foreach (var ahu in projectOut.Ahus)
            {
                ahu.Childs.ForEach(child => { child.UpdateAction = UpdateActions.Update; });
            }

            foreach (var ahu in projectIn.Ahus)
            {
                ahu.Childs.ForEach(child => { child.UpdateAction = UpdateActions.Update; });
            }

            PluginAhu supplyAhu = null, extractAhu = null, newAhuSupply = null, newAhuExtract = null;
            foreach (var originalAhu in projectIn.Ahus)
            {
                // The new unit is paired with the original by the system type of the original's
                // first connection.
                var newAhu = FindPairBySystemType(originalAhu, projectOut.Ahus);
                // A unit counts as the supply side when its first connection is "supply" or
                // "outdoor", and as the extract side otherwise. The code expects one unit of each
                // kind in projectIn.
                if (originalAhu.Connections[0].SystemType == "supply" || originalAhu.Connections[0].SystemType == "outdoor")
                {
                    supplyAhu = originalAhu;
                    newAhuSupply = newAhu;
                }
                else
                {
                    extractAhu = originalAhu;
                    newAhuExtract = newAhu;
                }
            }

            // The dialog receives the originals in supply, extract order.
            var originalAhus = new List<PluginAhu>();
            originalAhus.Add(supplyAhu);
            originalAhus.Add(extractAhu);

            // A mismatch in either pair sends both pairs through the replace path. The two units
            // are never updated separately.
            bool ahuRecreating = false;
            if (!newAhuSupply.Compare(supplyAhu))
                ahuRecreating = true;

            if (!newAhuExtract.Compare(extractAhu))
                ahuRecreating = true;

            if (ahuRecreating)
            {
                newAhuSupply.UpdateStaticData(supplyAhu);
                newAhuExtract.UpdateStaticData(extractAhu);

                // When CopyConnectionSystems returns true, the original is prepared to be replaced
                // by the new unit. Otherwise the new unit keeps the Update action.
                if (newAhuSupply.CopyConnectionSystems(supplyAhu))
                    supplyAhu.PreReplace(newAhuSupply);
                else
                    newAhuSupply.UpdateAction = UpdateActions.Update;

                if (newAhuExtract.CopyConnectionSystems(extractAhu))
                    extractAhu.PreReplace(newAhuExtract);
                else
                    newAhuExtract.UpdateAction = UpdateActions.Update;

                // The new supply and extract units are linked to each other by their related id
                // only when the dialog returns true.
                if (OpenUpdateDialog(originalAhus, projectOut, customerData))
                {
                    newAhuSupply.SetRelatedAhuId(newAhuExtract);
                    newAhuExtract.SetRelatedAhuId(newAhuSupply);
                }
            }
            else
            {
                // Static data moves from the original to the new unit first. The original then
                // takes the new data and components, and finally the connection systems are copied
                // back onto the new unit.
                newAhuSupply.UpdateStaticData(supplyAhu);
                newAhuExtract.UpdateStaticData(extractAhu);

                supplyAhu.UpdateData(newAhuSupply);
                supplyAhu.AutoUpdateComponents(newAhuSupply);
                newAhuSupply.CopyConnectionSystems(supplyAhu);

                extractAhu.UpdateData(newAhuExtract);
                extractAhu.AutoUpdateComponents(newAhuExtract);
                newAhuExtract.CopyConnectionSystems(extractAhu);

                bool systemMissing = MapComponentsToAhu(supplyAhu, newAhuSupply);
                // The two mappings run independently. If either one reports a missing system, the
                // result is true and the update dialog opens instead of the success message.
                systemMissing |= MapComponentsToAhu(extractAhu, newAhuExtract);

                if (systemMissing)
                {
                    OpenUpdateDialog(originalAhus, projectOut, customerData);
                }
                else
                {
                    MessageBox.Show("Update successful for following air handling units: \r\n" + supplyAhu.Name + "\r\n" + extractAhu.Name, customerData.GetApplicationNameVersion());
                }
            }
        }

        /// <summary>
        /// Checks only the first unit of the project. Supply airflow must match outdoor airflow,
        /// and extract airflow must match exhaust airflow, each compared with
        /// IsApproximatelyEqualTo using a second argument of 1. Any mismatch produces a warning
        /// that lists the affected systems, and the method returns false.
        /// </summary>
        public virtual bool ValidateAhu(AhuProject project, CustomerData customerData)
        {
            bool isValid = true;
            PluginAhu ahu = project.Ahus[0];
            double supply = 0;
            double extract = 0;
            double outdoor = 0;
            double exhaust = 0;
            string text = string.Empty;

            // These are unit-level property values. A mismatch is reported per connection below,
            // so the user can see which system's airflow differs.
            supply = ahu.Properties.GetPropertyValue<double>("AirFlowSupply_ls");
            extract = ahu.Properties.GetPropertyValue<double>("AirFlowExtract_ls");
            outdoor = ahu.Properties.GetPropertyValue<double>("AirFlowOutdoor_ls");
            exhaust = ahu.Properties.GetPropertyValue<double>("AirFlowExhaust_ls");

            if (!supply.IsApproximatelyEqualTo(outdoor,1))
            {
                isValid = false;
                text += "The sum of the supply and outdoor system airflows must be the same." + Environment.NewLine;
                text += Environment.NewLine;

                // Only duct connections that are not plugs are listed. The "duct" match ignores
                // case because the type is lowered before comparing.
                foreach (var conn in ahu.GetSupplyAndOutdoorConnections().Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()))
                {
                    text += "System: " + conn.Name + " - Airflow: " + conn.Qv_ls.ToString() + " l/s" + Environment.NewLine;
                }
                text += Environment.NewLine;
            }

            if (!extract.IsApproximatelyEqualTo(exhaust,1))
            {
                isValid = false;
                text += "The sum of the extract and exhaust system airflows must be the same." + Environment.NewLine;
                text += Environment.NewLine;

                foreach (var conn in ahu.GetExhaustAndExtractConnections().Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()))
                {
                    text += "System: " + conn.Name + " - Airflow: " + conn.Qv_ls.ToString() + " l/s" + Environment.NewLine;
                }
                text += Environment.NewLine;
            }
            // This closing sentence is appended whether or not a check failed, but the text is
            // shown only when validation failed.
            text += "The air handling unit can not be updated before the airflows are fixed.";

            if (!isValid)
                MessageBox.Show(text, customerData.GetApplicationNameVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);


            return isValid;
        }

        /// <summary>
        /// Update previously inserted AHU with new data.
        /// </summary>
        /// <param name="projectIn"></param>
        /// <param name="projectOut"></param>
        public void CommandUpdateAhuPost(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            // A single unit cannot be updated from a split supply/extract project, or a split
            // project from a single unit. Both cases stop with a message and change nothing.
            if (projectIn.Ahus.Count < projectOut.Ahus.Count)
            {
                MessageBox.Show("Update operation cancelled. Existing air handling unit can't be updated with unit that has separate extract and supply unit. \r\n Start new insert operation instead.", customerData.GetApplicationNameVersion());
                return;
            }
            else if (projectIn.Ahus.Count > projectOut.Ahus.Count)
            {
                MessageBox.Show("Update operation cancelled. Existing air handling unit can be updated only with air handling unit that has separate extract and supply unit. \r\n Start new insert operation instead.", customerData.GetApplicationNameVersion());
                return;
            }
            else if (projectIn.Ahus.Count == 2)
            {
                CommandUpdateAhuPostTwoUnits(projectIn, projectOut, customerData);
                return;
            }

            // Counts are equal here and not 2, so the first unit on each side is the one updated.
            var originalAhu = projectIn.Ahus[0];
            var newAhu = projectOut.Ahus[0];

            newAhu.Childs.ForEach(child => { child.UpdateAction = UpdateActions.Update; });
            originalAhu.Childs.ForEach(child => { child.UpdateAction = UpdateActions.Update; });

            var originalAhus = new List<PluginAhu>();
            originalAhus.Add(projectIn.Ahus[0]);

            // A matching unit is updated in place. Anything else is prepared for replacement and
            // always goes through the update dialog.
            if (projectOut.Ahus.Count ==1 && newAhu.Compare(originalAhu))
            {
                newAhu.UpdateStaticData(originalAhu);
                originalAhu.UpdateData(newAhu);
                originalAhu.AutoUpdateComponents(newAhu);
                newAhu.CopyConnectionSystems(originalAhu);
                bool systemMissing = MapComponentsToAhu(originalAhu, newAhu);

                if (systemMissing)
                {
                    OpenUpdateDialog(originalAhus, projectOut, customerData);
                }
                else
                {
                    // Statistics are recorded here only, for the unit and each child, and only
                    // when no system is missing. The dialog paths record none in this method.
                    HandleUpdateStatistics(newAhu);
                    MessageBox.Show(originalAhu.Name + " succesfully updated.", customerData.GetApplicationNameVersion());
                }
            }
            else
            {
                newAhu.UpdateStaticData(originalAhu);

                // This is the same replace rule as in the two-unit update. If connection systems
                // were copied, the original is readied for replacement; otherwise the new unit is
                // marked Update.
                if (newAhu.CopyConnectionSystems(originalAhu))
                    originalAhu.PreReplace(newAhu);
                else
                    newAhu.UpdateAction = UpdateActions.Update;

                OpenUpdateDialog(originalAhus, projectOut, customerData);
            }
        }

        /// <summary>
        /// Records the parent first and then each child, each according to its own UpdateAction.
        /// </summary>
        protected void HandleUpdateStatistics(PluginAhu ahu)
        {
            UpdateStatistics(ahu);
            foreach (var child in ahu.Childs)
                UpdateStatistics(child);
        }

        /// <summary>
        /// The product code is passed as both product code and variant code. An UpdateAction
        /// outside these four cases records nothing.
        /// </summary>
        protected void UpdateStatistics(PluginAhu product)
        {
            switch (product.UpdateAction)
            {
                case UpdateActions.Insert:
                    this.AddInsertStats(product.ProductCode, product.ProductCode, product.GetPlatform(), product.GetPlatformVersion());
                    break;
                case UpdateActions.Replace:
                    this.AddUpdateStats(product.ProductCode, product.ProductCode, product.GetPlatform(), product.GetPlatformVersion(), BelviLixPluginStatistics.Action.ActionReplace);
                    break;
                case UpdateActions.Remove:
                    this.AddUpdateStats(product.ProductCode, product.ProductCode, product.GetPlatform(), product.GetPlatformVersion(), BelviLixPluginStatistics.Action.ActionDelete);
                    break;
                case UpdateActions.Update:
                    this.AddUpdateStats(product.ProductCode, product.ProductCode, product.GetPlatform(), product.GetPlatformVersion(), BelviLixPluginStatistics.Action.ActionUpdate);
                    break;
            }
        }

        /// <summary>
        /// The default reports no missing system, so without an override the in-place path ends
        /// with the success message instead of the dialog.
        /// </summary>
        protected virtual bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu)
        {
            return false;
        }

        /// <summary>
        /// Returns the first new unit that has any connection whose SystemType equals the
        /// original's first connection type, compared case-sensitively, or null when none matches.
        /// For example, an original whose first connection is "extract" is paired with the new unit
        /// that owns an "extract" connection.
        /// </summary>
        protected PluginAhu FindPairBySystemType(PluginAhu originalAhu, List<PluginAhu> newAhus)
        {
            AhuConnection conn = null;
            foreach (var ahu in newAhus)
            {
                conn = ahu.Connections.Find(p => p.SystemType == originalAhu.Connections[0].SystemType);
                if (conn != null)
                    return ahu;
            }
            return null;
        }

        /// <summary>
        /// Builds a project holding one empty unit that carries only the customer data.
        /// </summary>
        protected AhuProject CreateAhuProject(CustomerData customerData)
        {
            var project = new AhuProject();
            var ahu = new PluginAhu();
            ahu.CustomerData = customerData;
            project.Ahus.Add(ahu);
            return project;
        }

        #endregion //Public methods
    }
}
