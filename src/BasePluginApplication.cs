/*
 * Holds what every plugin application shares: its name, the log4net configuration file name, the
 * customer data and a statistics client created in the constructor. Initialize configures logging
 * and starts the statistics client, and Close flushes the client's queue. InitializeStatsDB and
 * CloseStatsDB do only the statistics half of those steps. The Add*Stats methods build a
 * PluginStats record from CustomerData, the installed application version and the given product
 * and platform values, then queue it as an insert or an update. The constructor does not set
 * CustomerData, so it has to be assigned before any statistics are recorded.
 */
using System;
using log4net;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using BelviLix.Plugins.Models;
using BelviLixPluginStatistics;

namespace BelviLix.Plugins
{
    public abstract class BasePluginApplication
    {
        /// <summary>
        /// Only stores the names and creates the statistics client. Neither logging nor the
        /// statistics connection is set up until Initialize or InitializeStatsDB runs.
        /// </summary>
        public BasePluginApplication(string pluginName, string loggingConfigurationFile)
        {
            PluginName = pluginName;
            LoggingConfigurationFileName = loggingConfigurationFile;
            DBPluginStats = new BelviLixPluginStatistics.BelviLixPluginStatistics();
        }

        public string LoggingConfigurationFileName { get; set; }
        public string PluginName { get; set; }
        public CustomerData CustomerData { get; set; }
        public BelviLixPluginStatistics.BelviLixPluginStatistics DBPluginStats { get; set; }

        #region Public Methods
        /// <summary>
        /// Logs the message, source and stack trace at error level, but shows the user only the
        /// message, titled with the given application name and version.
        /// </summary>
        public void ShowException(Exception ex, string applicationNameVersion)
        {
            var logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            logger.ErrorFormat("Exception: {0} {1} {2}", ex.Message, ex.Source, ex.StackTrace);
            MessageBox.Show(ex.Message, applicationNameVersion);
        }

        #region Common Initialize/Close

        /// <summary>
        /// Initializes Common Log4Net Logging component and BelviLix Statistics.
        /// </summary>
        public virtual void Initialize()
        {
            // Initialize Common logging component.
            if (!string.IsNullOrEmpty(LoggingConfigurationFileName))
            {
                // The configuration path is the installation directory plus a backslash and the
                // file name. With no file name set, logging is left unconfigured while statistics
                // still start.
                log4net.Config.XmlConfigurator.Configure(new Uri(InstallationInfo.GetInstance().GetInstallationDirectory() + "\\" + LoggingConfigurationFileName));
            }

            // Initialize Database Statistics component.
            DBPluginStats.Initialize(TelemetryServer.ProductionServer);
        }

        /// <summary>
        /// Closes Database Statistics.
        /// </summary>
        public virtual void Close()
        {
            // Flush queue.
            DBPluginStats.FlushQueue();
        }

        /// <summary>
        /// Starts statistics only and leaves logging as it is.
        /// </summary>
        public void InitializeStatsDB()
        {
            // Initialize Database Statistics component.
            DBPluginStats.Initialize(TelemetryServer.ProductionServer);
        }

        /// <summary>
        /// Flushes the same way as Close, but it is not virtual, so an override of Close does not
        /// change it.
        /// </summary>
        public void CloseStatsDB()
        {
            // Flush queue.
            DBPluginStats.FlushQueue();
        }
        #endregion

        #region Database Statistics
        /// <summary>
        /// Creates new PluginStats object for Database statistics.
        /// </summary>
        /// <param name="productCode">Product code</param>
        /// <param name="productVariantCode">Product variant code</param>
        /// <param name="platform">Platform type</param>
        /// <param name="platformVersion">Platform version</param>
        private PluginStats CreateStatistics(BelviLixPluginStatistics.Action action, string platform, string platformVersion, string productCode, string productVariantCode)
        {
            // The parameter order differs from the public methods: action and platform come first
            // and the product codes last. Within this class only AddStatistics calls it.
            return new PluginStats()
            {
                Action = action,
                ManufacturerName = CustomerData.Customer,
                Platform = platform,
                PlatformVersion = platformVersion,
                PluginName = CustomerData.ApplicationName,
                PluginVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString(),
                ProductCode = productCode,
                VariantCode = productVariantCode
            };
        }

        /// <summary>
        /// Routes by action. An insert goes to the insert queue; update, delete and replace all go
        /// to the update queue. Any other action builds a record but queues nothing.
        /// </summary>
        public void AddStatistics(BelviLixPluginStatistics.Action action, string productCode, string productVariantCode, string platform, string platformVersion)
        {
            PluginStats stats = CreateStatistics(action, platform, platformVersion, productCode, productVariantCode);

            switch (action)
            {
                case BelviLixPluginStatistics.Action.ActionInsert: DBPluginStats.AddInsertStats(stats); break;
                case BelviLixPluginStatistics.Action.ActionUpdate: DBPluginStats.AddUpdateStats(stats); break;
                case BelviLixPluginStatistics.Action.ActionDelete: DBPluginStats.AddUpdateStats(stats); break;
                case BelviLixPluginStatistics.Action.ActionReplace: DBPluginStats.AddUpdateStats(stats); break;
                default: break;
            }
        }

        /// <summary>
        /// Builds the same record as CreateStatistics, field by field, with the action fixed to
        /// insert.
        /// </summary>
        public void AddInsertStats(string productCode, string productVariantCode, string platform, string platformVersion)
        {
            PluginStats stats = new PluginStats();
            stats.ManufacturerName = CustomerData.Customer;
            stats.Platform = platform;
            stats.PlatformVersion = platformVersion;
            stats.PluginName = CustomerData.ApplicationName;
            stats.PluginVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString();
            stats.ProductCode = productCode;
            stats.VariantCode = productVariantCode;
            stats.Action = BelviLixPluginStatistics.Action.ActionInsert;

            DBPluginStats.AddInsertStats(stats);
        }

        /// <summary>
        /// The action comes from the caller, and the record goes to the update queue whatever that
        /// action is.
        /// </summary>
        public void AddUpdateStats(string productCode, string productVariantCode, string platform, string platformVersion, BelviLixPluginStatistics.Action action)
        {
            PluginStats stats = new PluginStats();
            stats.ManufacturerName = CustomerData.Customer;
            stats.Platform = platform;
            stats.PlatformVersion = platformVersion;
            stats.PluginName = CustomerData.ApplicationName;
            stats.PluginVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString();
            stats.ProductCode = productCode;
            stats.VariantCode = productVariantCode;
            stats.Action = action;

            DBPluginStats.AddUpdateStats(stats);
        }

        #endregion //Database Statistics
        #endregion
    }
}
