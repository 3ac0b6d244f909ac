/*
 * Names the injection choices. Each Get call builds a new list from the current field values, so
 * changing a returned list affects neither the fields nor other callers. GetSingleInjections
 * leaves out AllInjections.
 */
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Constants
{
    public static class InjectionSelections
    {
        public static string Injection1 = "Injection 1";
        public static string Injection2 = "Injection 2";
        public static string AllInjections = "All Injections";

        public static List<string> GetAllSelections()
        {
            return new List<string>
            {
                Injection1,
                Injection2,
                AllInjections
            };
        }

        public static List<string> GetSingleInjections()
        {
            return new List<string>
            {
                Injection1,
                Injection2
            };
        }
    }
}
