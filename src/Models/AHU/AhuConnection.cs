namespace BelviLix.Plugins.Models.AHU
{
    public class AhuConnection
    {
        /// <summary>
        /// The system the connection belongs to.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// "supply", "outdoor", "extract" or "exhaust".
        /// </summary>
        public string SystemType { get; set; }

        /// <summary>
        /// "duct" and others.
        /// </summary>
        public string ConnectionType { get; set; }

        /// <summary>
        /// Airflow in l/s.
        /// </summary>
        public double Qv_ls { get; set; }

        public bool Plug { get; set; }

        /// <summary>
        /// True when the connection is closed with a plug.
        /// </summary>
        public bool IsPlug()
        {
            return Plug;
        }
    }
}
