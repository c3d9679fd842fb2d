using System.Collections.Generic;
using BelviLix.Plugins.UI;

namespace BelviLix.Plugins
{
    public static class ShuntApplication
    {
        /// <summary>
        /// Updates the drawing and returns the refreshed calculation report rows.
        /// </summary>
        public delegate List<CalculationReportItem> DrawingUpdater();
    }
}
