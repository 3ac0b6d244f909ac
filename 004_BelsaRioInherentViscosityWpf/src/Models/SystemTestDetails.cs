/*
 * Extends SystemTest for display with a status indicator and formatted last-run text; the copy
 * constructor copies Name, HasPassed, LastRan and Count, leaving StatusIndicator null.
 */
using BelsaRio.InherentViscosity.Core.Models;
using Prism.Mvvm;

namespace BelsaRio.InherentViscosity.Wpf.Models
{
    public class SystemTestDetails: SystemTest
    {
        public string StatusIndicator { get; set; }

        public string LastRanFormatted
        {
            get
            {
                // Null when LastRan is null, else month/day/year with a 12-hour clock and AM/PM
                // designator.
                return LastRan?.ToString("MM/dd/yyyy hh:mm:ss tt");
            }
        }

        public SystemTestDetails() { }

        public SystemTestDetails(SystemTest systemTest)
        {
            Name = systemTest.Name;
            HasPassed = systemTest.HasPassed;
            LastRan = systemTest.LastRan;
            Count = systemTest.Count;
        }
    }
}
