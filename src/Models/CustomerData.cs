namespace BelviLix.Plugins.Models
{
    public class CustomerData
    {
        /// <summary>
        /// The manufacturer, sent with the statistics as ManufacturerName.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// The plug-in's name in the statistics and the name of its temp folder.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The caption of the message boxes: the application name and version.
        /// </summary>
        public string GetApplicationNameVersion()
        {
            return ApplicationName + " " + InstallationInfo.GetInstance().GetApplicationVersion();
        }
    }
}
