/*
 * Holds one row of the calculation report as five text columns with no logic of its own.
 */
using System;

namespace BelviLix.Plugins.UI
{
    public class CalculationReportItem
    {
        public String ProductCode { get; set; }
        public String UserCode { get; set; }
        public String CalcStatus { get; set; }
        public String OperType { get; set; }
        public String UpdateStatus { get; set; }

        
    }

}
