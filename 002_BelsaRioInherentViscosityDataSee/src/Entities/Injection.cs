/*
 * The stored form of an injection and its measurements. ToModel builds the core injection, which
 * is where the core measurement list gets its order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class Injection
    {
        public int Id { get; set; }
        public int SampleId { get; set; }
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
        public string User { get; set; }
        public int InjectionNumber { get; set; }
        public virtual ICollection<Measurement> Measurements { get; set; }

        /// <summary>
        /// Measurements are sorted by Order, not by Id, so the model's list follows sampling order.
        /// A null or unloaded collection gives an empty list.
        /// </summary>
        public Core.Models.Injection ToModel()
        {
            return new Core.Models.Injection
            {
                Id = Id,
                SampleId = SampleId,
                Name = Name,
                DateTime = DateTime,
                User = User,
                InjectionNumber = InjectionNumber,
                Measurements = (Measurements ?? new List<Measurement>()).OrderBy(x => x.Order).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
