/*
 * Named system test record; HasPassed and LastRan stay null until set, alongside an integer Count.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class SystemTest : BaseModel
    {
        public string Name { get; set; }
        public bool? HasPassed { get; set; }
        public DateTime? LastRan { get; set; }
        public int Count { get; set; }
    }
}
