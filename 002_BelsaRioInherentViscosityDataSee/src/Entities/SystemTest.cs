/*
 * One named system test with its pass result, last run time and a count; ToModel copies these five
 * fields unchanged into the core SystemTest model.
 */
using System;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class SystemTest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool HasPassed { get; set; }
        public DateTime LastRan { get; set; }
        public int Count { get; set; }

        public Core.Models.SystemTest ToModel()
        {
            return new Core.Models.SystemTest
            {
                Id = Id,
                Name = Name,
                HasPassed = HasPassed,
                LastRan = LastRan,
                Count = Count
            };
        }
    }
}
