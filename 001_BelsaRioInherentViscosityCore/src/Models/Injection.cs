/*
 * One injection of a sample, with its injection number, time, user and the pressure measurements
 * it recorded, in a list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class Injection : BaseModel
    {
        public int SampleId { get; set; }
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
        public string User { get; set; }
        public int InjectionNumber { get; set; }
        public List<Measurement> Measurements { get; set; } = new List<Measurement>();
    }
}
