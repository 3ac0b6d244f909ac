/*
 * Newtonsoft.Json serializes only Command, Parameters and NotifyWhenDone. Id and the immediate and
 * priority flags are marked JsonIgnore, so they never appear in the JSON.
 */
using Newtonsoft.Json;
using System;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class EmbeddedCommandPacket
    {
        [JsonIgnore]
        public Guid Id { get; set; }
        public short Command { get; set; }
        public object[] Parameters { get; set; }
        public bool NotifyWhenDone { get; set; }

        [JsonIgnore]
        public bool IsImmediateCmd { get; set; }

        [JsonIgnore]
        public bool IsPriorityCmd { get; set; }
    }
}
